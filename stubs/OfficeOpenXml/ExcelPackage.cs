// 替身（stand-in）：OfficeOpenXml 的最小实现，只含 ExcelHelper 调用的成员，读写工作交给 ClosedXML。
using System.Collections;
using ClosedXML.Excel;
using OfficeOpenXml.Drawing;

namespace OfficeOpenXml
{
    /// <summary>
    /// 许可类型
    /// </summary>
    public enum LicenseContext
    {
        NonCommercial,
        Commercial
    }

    /// <summary>
    /// 工作簿包
    /// </summary>
    public class ExcelPackage : IDisposable
    {
        /// <summary>
        /// 许可类型，未设置时不能创建包
        /// </summary>
        public static LicenseContext? LicenseContext { get; set; }

        public ExcelWorkbook Workbook { get; private set; }

        public ExcelPackage()
        {
            if (LicenseContext == null)
            {
                // Here a missing license gives InvalidOperationException, while EPPlus throws its
                // own LicenseException.
                throw new InvalidOperationException("请先设置 ExcelPackage.LicenseContext");
            }
            Workbook = new ExcelWorkbook(new XLWorkbook());
        }

        public void Load(Stream stream)
        {
            Workbook.Book.Dispose();
            Workbook = new ExcelWorkbook(new XLWorkbook(stream));
        }

        public void SaveAs(Stream stream)
        {
            Workbook.Book.SaveAs(stream);
        }

        public void Dispose()
        {
            Workbook.Book.Dispose();
        }
    }

    public class ExcelWorkbook
    {
        internal XLWorkbook Book { get; }

        public ExcelWorksheets Worksheets { get; }

        internal ExcelWorkbook(XLWorkbook book)
        {
            Book = book;
            Worksheets = new ExcelWorksheets(book);
        }
    }

    /// <summary>
    /// 工作表集合，下标从0开始
    /// </summary>
    public class ExcelWorksheets : IEnumerable<ExcelWorksheet>
    {
        private readonly XLWorkbook book;

        internal ExcelWorksheets(XLWorkbook book)
        {
            this.book = book;
        }

        public ExcelWorksheet this[int index] => new ExcelWorksheet(book.Worksheet(index + 1));

        public ExcelWorksheet Add(string name) => new ExcelWorksheet(book.Worksheets.Add(name));

        public IEnumerator<ExcelWorksheet> GetEnumerator() => book.Worksheets.Select(p => new ExcelWorksheet(p)).GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class ExcelWorksheet
    {
        private readonly IXLWorksheet sheet;

        internal ExcelWorksheet(IXLWorksheet sheet)
        {
            this.sheet = sheet;
            Cells = new ExcelRange(sheet);
        }

        public string Name => sheet.Name;

        public ExcelRange Cells { get; }

        /// <summary>
        /// 从A1起算的已用范围，空表为null
        /// </summary>
        public ExcelAddressBase Dimension
        {
            get
            {
                var used = sheet.RangeUsed();
                // Rows and Columns are counted from A1 to the last used cell, whereas EPPlus
                // counts only from the first used cell.
                return used == null ? null : new ExcelAddressBase(used.RangeAddress.LastAddress.RowNumber, used.RangeAddress.LastAddress.ColumnNumber);
            }
        }

        /// <summary>
        /// Only pictures are listed, whereas EPPlus also lists shapes and charts.
        /// </summary>
        public IEnumerable<ExcelDrawing> Drawings => sheet.Pictures.Select(p => new ExcelPicture(p)).ToList();
    }

    public class ExcelAddressBase
    {
        public int Rows { get; }

        public int Columns { get; }

        internal ExcelAddressBase(int rows, int columns)
        {
            Rows = rows;
            Columns = columns;
        }
    }

    /// <summary>
    /// 单元格，下标从1开始
    /// </summary>
    public class ExcelRange
    {
        private readonly IXLWorksheet sheet;
        private readonly IXLCell cell;

        internal ExcelRange(IXLWorksheet sheet, IXLCell cell = null)
        {
            this.sheet = sheet;
            this.cell = cell;
        }

        public ExcelRange this[int row, int column] => new ExcelRange(sheet, sheet.Cell(row, column));

        public object Value
        {
            get
            {
                var value = cell.Value;
                return value.Type switch
                {
                    XLDataType.Blank => null,
                    XLDataType.Boolean => value.GetBoolean(),
                    XLDataType.Number => value.GetNumber(),
                    XLDataType.DateTime => value.GetDateTime(),
                    XLDataType.TimeSpan => value.GetTimeSpan(),
                    _ => value.ToString()
                };
            }
            set
            {
                cell.Value = XLCellValue.FromObject(value);
            }
        }

        public void AutoFitColumns()
        {
            // Fits only this cell's column, whereas EPPlus fits every column the range covers.
            cell.WorksheetColumn().AdjustToContents();
        }
    }
}
