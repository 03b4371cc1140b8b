// Stand-in for the Microsoft.Office.Interop.Excel interop types that ExportService calls.
// Excel is a host program that can't be had here: these are the interop interfaces and enums
// only, so that the export code builds; a COM Excel instance would implement them.
namespace Microsoft.Office.Interop.Excel
{
    /// <summary>Workbook templates.</summary>
    public enum XlWBATemplate { xlWBATWorksheet = -4167 }

    /// <summary>Horizontal alignments.</summary>
    public enum XlHAlign { xlHAlignCenter = -4108 }

    /// <summary>File formats of SaveAs.</summary>
    public enum XlFileFormat { xlOpenXMLWorkbook = 51 }

    /// <summary>Access modes of SaveAs.</summary>
    public enum XlSaveAsAccessMode { xlNoChange = 1 }

    /// <summary>Border positions of a range.</summary>
    public enum XlBordersIndex { xlInsideHorizontal = 12, xlInsideVertical = 11, xlDiagonalDown = 5, xlDiagonalUp = 6, xlEdgeBottom = 9, xlEdgeLeft = 7, xlEdgeRight = 10, xlEdgeTop = 8 }

    /// <summary>Border line styles.</summary>
    public enum XlLineStyle { xlContinuous = 1 }

    /// <summary>Border weights.</summary>
    public enum XlBorderWeight { xlThin = 2 }

    /// <summary>Excel constants.</summary>
    public enum Constants { xlAutomatic = -4105, xlNone = -4142 }

    /// <summary>The Excel application.</summary>
    public interface _Application
    {
        Workbooks Workbooks { get; }
        int SheetsInNewWorkbook { get; set; }
        bool DisplayAlerts { get; set; }
        bool Visible { get; set; }
        int Hwnd { get; }
        void Quit();
    }

    /// <summary>The Excel application coclass.</summary>
    public interface Application : _Application
    {
    }

    /// <summary>The open workbooks.</summary>
    public interface Workbooks
    {
        Workbook Add(object template);
    }

    /// <summary>A workbook.</summary>
    public interface Workbook
    {
        Sheets Worksheets { get; }
        void SaveAs(object filename, object fileFormat, object password, object writeResPassword, object readOnlyRecommended, object createBackup, XlSaveAsAccessMode accessMode, object conflictResolution, object addToMru, object textCodepage, object textVisualLayout, object local);
    }

    /// <summary>The sheets of a workbook.</summary>
    public interface Sheets
    {
        object Add(object before, object after, object count, object type);
    }

    /// <summary>A worksheet.</summary>
    public interface Worksheet
    {
        string Name { get; set; }
        Range UsedRange { get; }
        void Activate();
        void Paste(object destination, object link);
    }

    /// <summary>A range of cells.</summary>
    public interface Range
    {
        Font Font { get; }
        Range Rows { get; }
        Range Columns { get; }
        Range EntireRow { get; }
        Borders Borders { get; }
        object HorizontalAlignment { get; set; }
        object WrapText { get; set; }
        Range this[object rowIndex, object columnIndex] { get; }
        object AutoFit();
    }

    /// <summary>The font of a range.</summary>
    public interface Font
    {
        object Name { get; set; }
        object Size { get; set; }
        object Bold { get; set; }
    }

    /// <summary>The borders of a range.</summary>
    public interface Borders
    {
        Border this[XlBordersIndex index] { get; }
    }

    /// <summary>One border of a range.</summary>
    public interface Border
    {
        object LineStyle { get; set; }
        object ColorIndex { get; set; }
        object TintAndShade { get; set; }
        object Weight { get; set; }
    }
}
