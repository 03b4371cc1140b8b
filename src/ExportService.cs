/*
 * Turns the clipboard's text into either an Excel workbook or a CSV file, and returns an error
 * message that is empty on success. CreateExcelFromClipboard starts Excel through COM, pastes the
 * clipboard into a new sheet, formats it with ApplyBorder and saves it. Before any of that work,
 * GetApplicationProcessId records Excel's process id, so that ForceExcelClose can kill that
 * process when a COM call fails. CreateCsvFromClipboard quotes fields that contain commas, rejoins
 * the split parts with GetClipboardText and then turns tabs into commas. Both methods read the
 * clipboard when called, so the caller must fill it first, as ExportHelper does by copying a data
 * grid.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using ElleLix.Diagnostics;
using Microsoft.Office.Interop.Excel;
using Application = Microsoft.Office.Interop.Excel.Application;
using Constants = Microsoft.Office.Interop.Excel.Constants;
using Process = System.Diagnostics.Process;
using Range = Microsoft.Office.Interop.Excel.Range;


namespace LicenseManagerViewModel
{
    #region NameSpaces

    #endregion

    /// <summary>
    /// Class that talks to MS office to export the work on to the work books.
    /// </summary>
    public static class ExportService
    {
        #region Public Methods

        /// <summary>
        /// Creates the excel work book from the clipboard data with the
        /// worksheet name as worksheetName
        /// </summary>
        /// <param name="worksheetName">Name of the worksheet.</param>
        /// <param name="fullFilePath">The fullpath of the file.</param>
        /// <param name="toOpen">Whether excel is shown after the export.</param>
        public static string CreateExcelFromClipboard(string worksheetName, string fullFilePath, bool toOpen)
        {
            // The error message is also the result: it stays empty unless a check fails or a
            // caught exception sets it.
            string exportErrorMessage = string.Empty;
            // This check comes before argument validation, so a missing Excel is reported even
            // when the arguments are empty too.
            if (!ExportHelper.IsExcelInstalled())
            {
                exportErrorMessage = "Excel is not installed";
                return exportErrorMessage;
            }
            if (string.IsNullOrEmpty(worksheetName)
                || string.IsNullOrEmpty(fullFilePath))
            {
                exportErrorMessage = "Input argument is numm or empty";
                return exportErrorMessage;
            }

            // Excel is created by its COM class id. This sits outside the try, so a failure here
            // reaches the caller as an exception, not as a returned message.
            Guid excelGuid = new Guid("00024500-0000-0000-C000-000000000046");
            Application excelApp = (Application)Activator.CreateInstance(Type.GetTypeFromCLSID(excelGuid));

            // The id is taken before any COM work so a later failure can target this instance. It
            // stays -1 when no process window handle matches.
            int excelPid = GetApplicationProcessId(excelApp);
            try
            {
                LicenseManagerLogger2.LogInfo("Export data to Excel operation is started.");

                Workbook workBook = excelApp.Workbooks.Add(XlWBATemplate.xlWBATWorksheet);
                Worksheet excelWorkSheet = (Worksheet)workBook.Worksheets.Add(Type.Missing, Type.Missing, Type.Missing, Type.Missing);
                // The default is overwritten in both branches. Names longer than 31 characters are
                // cut, so a 40-character name keeps only its first 31.
                string sheetName = "LicenseManager"; // To make it compatible with all version of Excel.
                if (worksheetName.Length > 31)
                {
                    sheetName = worksheetName.Substring(0, 31);
                }
                else
                {
                    sheetName = worksheetName;
                }

                excelWorkSheet.Name = sheetName;
                // DisplayAlerts off stops Excel prompts, such as the overwrite confirmation during
                // SaveAs, from blocking the automation.
                excelApp.SheetsInNewWorkbook = 1;
                excelApp.DisplayAlerts = false;
                excelWorkSheet.Activate();
                // Without clipboard text the sheet stays empty; formatting and saving still run on
                // the minimal used range.
                if(Clipboard.ContainsText())
                {
                    excelWorkSheet.Paste(Type.Missing, Type.Missing);
                }
                
                ApplyBorder(excelWorkSheet.UsedRange);
                Range usedRange = excelWorkSheet.UsedRange;
                usedRange.Font.Name = "Arial";
                usedRange.Font.Size = 9;


                // Row 1 of the used range is the header row; ExportHelper copies the grid with
                // headers included.
                Range headerRow = usedRange.Rows[1, System.Reflection.Missing.Value];

                headerRow.EntireRow.Font.Bold = true;
                headerRow.EntireRow.HorizontalAlignment = XlHAlign.xlHAlignCenter;
                
                
                // Wrapping is turned off first so that AutoFit sizes each column to single-line
                // text.
                usedRange.WrapText = false;

                
                // Resize all columns to size of text
                usedRange.Columns.AutoFit();

                //Set the active sheet to be the first sheets
                excelWorkSheet.Activate();
                //Save the work sheet as an xslx 
                workBook.SaveAs(fullFilePath, XlFileFormat.xlOpenXMLWorkbook, Type.Missing, Type.Missing, Type.Missing, Type.Missing, XlSaveAsAccessMode.xlNoChange, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing);

                // When toOpen is set, Excel keeps running and the finally block shows it with the
                // saved workbook. Otherwise Excel quits and its COM reference is released.
                if (!toOpen)
                {
                    excelApp.Quit();
                    Marshal.ReleaseComObject(excelApp);
                }
                LicenseManagerLogger2.LogInfo("Export data to " + fullFilePath + " file is completed.");
            }
            catch (ContextMarshalException contextException)
            {
                // Only context-marshal and COM exceptions are caught. The message is returned and
                // Excel is killed by the id recorded earlier.
                LicenseManagerLogger2.LogTrace("ExportService: CreateExcelFromClipboard()" + contextException.Message + contextException.StackTrace);
                exportErrorMessage = contextException.Message;
                ForceExcelClose(excelPid);
            }
            catch (COMException comException)
            {
                LicenseManagerLogger2.LogTrace("ExportService: CreateExcelFromClipboard()" + comException.Message + comException.StackTrace);
                exportErrorMessage = comException.Message;
                ForceExcelClose(excelPid);
            }
            finally
            {
                // This runs on both success and caught failure.
                if (toOpen)
                {
                    excelApp.Visible = toOpen;
                }
            }
            return exportErrorMessage;
        }

        /// <summary>
        /// Writes the clipboard's tab-separated text to a CSV file.
        /// </summary>
        /// <param name="fullFilePath">The fullpath of the file.</param>
        /// <param name="toOpen">Whether the file is opened after the export.</param>
        /// <returns>The error message; empty when the file is written.</returns>
        public static string CreateCsvFromClipboard(string fullFilePath, bool toOpen)
        {
            string exportErrorMessage = string.Empty;
            StreamWriter streamWriter = null;
            try
            {
                LicenseManagerLogger2.LogInfo("Export data to CSV operation is started.");

                // This StreamWriter constructor overwrites an existing file.
                streamWriter = new StreamWriter(fullFilePath);

                // GetText returns an empty string when the clipboard holds no text, which leaves
                // an empty file.
                string clipboardString = Clipboard.GetText();
                // A field that contains a comma is wrapped in quotes, and its own quotes are
                // doubled. A field ends at a tab or a line break, or at the start or end of the
                // text. The opening quote goes after the field's start before the comma, and the
                // closing quote before the field's end after it. Example: the parts "A\tB" and
                // "C\tD" become "A\t\"B" and "C\"\tD". A part with no tab or line break lies
                // inside the field.
                if (clipboardString.Contains(","))
                {
                    // Example: "Name\tCity\r\nSmith, J\tOslo" splits into "Name\tCity\r\nSmith"
                    // and " J\tOslo". Part 0 becomes "Name\tCity\r\n\"Smith". The last part
                    // becomes " J\"\tOslo". After rejoining and replacing tabs, the output is
                    // Name,City\r\n"Smith, J",Oslo.
                    char[] fieldEnds = { '\t', '\r', '\n' };
                    string[] parts = clipboardString.Split(',');

                    for (int i = 0; i < parts.Length; i++)
                    {


                        if (i == 0)
                        {
                            string part = parts[i];
                            int fieldEnd = part.LastIndexOfAny(fieldEnds);
                            part = part.Substring(0, fieldEnd + 1) + "\"" + part.Substring(fieldEnd + 1).Replace("\"", "\"\"");
                            parts[i] = part;



                        }
                        else
                        {

                            string part = parts[i];
                            // A middle or last part first closes the quoted field carried over
                            // from the previous comma, at its first tab or line break.
                            int fieldEnd = part.IndexOfAny(fieldEnds);
                            if (fieldEnd != -1)
                            {
                                part = part.Substring(0, fieldEnd).Replace("\"", "\"\"") + "\"" + part.Substring(fieldEnd);
                                parts[i] = part;
                            }
                            else
                            {
                                // A part with no separator lies wholly inside the quoted field.
                                // Only the final such part gets the closing quote, because the
                                // text ends there.
                                part = part.Replace("\"", "\"\"") + (i == parts.Length - 1 ? "\"" : string.Empty);
                                parts[i] = part;
                            }

                            // A middle part also opens a new quoted field after its last
                            // separator, since that field runs on to the next comma.
                            fieldEnd = part.LastIndexOfAny(fieldEnds);
                            if ((fieldEnd != -1) && (i < parts.Length - 1))
                            {
                                part = part.Substring(0, fieldEnd + 1) + "\"" + part.Substring(fieldEnd + 1).Replace("\"", "\"\"");
                                parts[i] = part;
                            }

                        }

                    }
                    // Rejoining with commas puts back the commas that now sit inside quoted
                    // fields. The Contains check guarantees at least two parts.
                    clipboardString = GetClipboardText(parts);
                }

                //replacing the tabs with comma
                clipboardString = clipboardString.Replace("\t", ",");
                streamWriter.Write(clipboardString);
                LicenseManagerLogger2.LogInfo("Export data to " + fullFilePath + " file is completed.");

            }
            catch (IOException ioException)
            {
                LicenseManagerLogger2.LogTrace("ExportService: CreateCsvFromClipboard()" + ioException.Message + ioException.StackTrace);
                exportErrorMessage = ioException.Message;
            }
            catch (UnauthorizedAccessException accessException)
            {
                LicenseManagerLogger2.LogTrace("ExportService: CreateCsvFromClipboard()" + accessException.Message + accessException.StackTrace);
                exportErrorMessage = accessException.Message;
            }
            finally
            {
                if (streamWriter != null)
                {
                    // Closing in finally releases the file before Process.Start opens it.
                    streamWriter.Close();
                }
                // Process.Start opens the file with the application registered for its extension,
                // only when the export succeeded.
                if (toOpen && string.IsNullOrEmpty(exportErrorMessage))
                {
                    Process.Start(fullFilePath);
                }
            }
            return exportErrorMessage;
        }


        /// <summary>
        /// Diagonal lines are cleared. Then every XlBordersIndex value is walked, and only the four
        /// outer edges and the inside lines get a thin, continuous, automatic-colour line. A null
        /// range is skipped.
        /// </summary>
        internal static void ApplyBorder(Range usedRange)
        {
            if (usedRange == null)
            {
                return;
            }
            usedRange.Borders[XlBordersIndex.xlDiagonalDown].LineStyle = Constants.xlNone;
            usedRange.Borders[XlBordersIndex.xlDiagonalUp].LineStyle = Constants.xlNone;
            Array borders = Enum.GetValues(typeof(XlBordersIndex));
            foreach (var border in borders)
            {
                switch ((XlBordersIndex)border)
                {
                    case XlBordersIndex.xlEdgeLeft:
                    case XlBordersIndex.xlEdgeTop:
                    case XlBordersIndex.xlEdgeBottom:
                    case XlBordersIndex.xlEdgeRight:
                    case XlBordersIndex.xlInsideVertical:
                    case XlBordersIndex.xlInsideHorizontal:
                        usedRange.Borders[(XlBordersIndex)border].LineStyle = XlLineStyle.xlContinuous;
                        usedRange.Borders[(XlBordersIndex)border].ColorIndex = Constants.xlAutomatic;
                        usedRange.Borders[(XlBordersIndex)border].TintAndShade = 0;
                        usedRange.Borders[(XlBordersIndex)border].Weight = XlBorderWeight.xlThin;
                        break;
                }
            }

        }

        /// <summary>
        /// Joins the parts with commas, keeping their order. An array of one part yields an empty
        /// string, but the caller only passes arrays split from comma-containing text.
        /// </summary>
        private static string GetClipboardText(string[] parts)
        {
            string clipBoardText = String.Empty;
            if (parts.Length > 1)
            {
                int i = 0;
                foreach (string part in parts)
                {
                    if (i == 0)
                    {
                        clipBoardText += part;
                    }
                    else
                    {
                        clipBoardText = clipBoardText + "," + part;
                    }
                    i++;
                }

            }
            return clipBoardText;
        }
        #endregion

        /// <summary>
        /// Matches Excel's top-level window handle against each process's main window handle, both
        /// compared as decimal strings. The first match wins.
        /// </summary>
        private static int GetApplicationProcessId(_Application excelApp)
        {
            int processId = -1;
            Process[] processes = Process.GetProcesses();
            for (int index = 0; index <= processes.GetUpperBound(0); index++)
            {
                if (processes[index].MainWindowHandle.ToString() == excelApp.Hwnd.ToString(CultureInfo.InvariantCulture))
                {
                    processId = processes[index].Id;
                    break;
                }
            }
            return processId;
        }


        /// <summary>
        /// Looks up the recorded id and kills that process only if its name is EXCEL, compared
        /// without regard to case, and it has not already exited. An id of -1 matches nothing, so
        /// nothing is killed.
        /// </summary>
        private static void ForceExcelClose(int excelPid)
        {
            Process[] processes = Process.GetProcesses();
            Process excelProcess = null; 

            for (int index = 0; index <= processes.GetUpperBound(0); index++)
            {
                if (processes[index].Id == excelPid)
                {
                    excelProcess = processes[index];
                    break;
                }
            }

            if (excelProcess != null)
            {
                if (excelProcess.ProcessName.ToUpper(CultureInfo.InvariantCulture) == "EXCEL")
                {
                    if (!excelProcess.HasExited)
                    {
                        excelProcess.Kill();
                    }
                } 
            }
        }
    }
}
