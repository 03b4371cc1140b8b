// Stand-in for the Microsoft.Office.Interop.Excel interop types that ExportService calls.
// Excel is a host program that can't be had here: these are the interop interfaces and enums
// only. Each interface carries the identity of the Excel dispatch interface it stands for, so
// that on Windows a COM Excel instance implements them and the calls, bound by name through
// IDispatch, go through the running Excel.
namespace Microsoft.Office.Interop.Excel
{
    using System.Runtime.InteropServices;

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
    [ComImport, Guid("000208D5-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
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
    [ComImport, Guid("000208D5-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface Application : _Application
    {
    }

    /// <summary>The open workbooks.</summary>
    [ComImport, Guid("000208DB-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface Workbooks
    {
        Workbook Add(object template);
    }

    /// <summary>A workbook.</summary>
    [ComImport, Guid("000208DA-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface Workbook
    {
        Sheets Worksheets { get; }
        void SaveAs(object filename, object fileFormat, object password, object writeResPassword, object readOnlyRecommended, object createBackup, XlSaveAsAccessMode accessMode, object conflictResolution, object addToMru, object textCodepage, object textVisualLayout, object local);
    }

    /// <summary>The sheets of a workbook.</summary>
    [ComImport, Guid("000208D7-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface Sheets
    {
        object Add(object before, object after, object count, object type);
    }

    /// <summary>A worksheet.</summary>
    [ComImport, Guid("000208D8-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface Worksheet
    {
        string Name { get; set; }
        Range UsedRange { get; }
        void Activate();
        void Paste(object destination, object link);
    }

    /// <summary>A range of cells.</summary>
    [ComImport, Guid("00020846-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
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
    [ComImport, Guid("0002084D-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface Font
    {
        object Name { get; set; }
        object Size { get; set; }
        object Bold { get; set; }
    }

    /// <summary>The borders of a range.</summary>
    [ComImport, Guid("00020855-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface Borders
    {
        Border this[XlBordersIndex index] { get; }
    }

    /// <summary>One border of a range.</summary>
    [ComImport, Guid("00020854-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface Border
    {
        object LineStyle { get; set; }
        object ColorIndex { get; set; }
        object TintAndShade { get; set; }
        object Weight { get; set; }
    }
}
