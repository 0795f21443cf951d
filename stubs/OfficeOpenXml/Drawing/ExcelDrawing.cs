// 替身（stand-in）：OfficeOpenXml.Drawing 的最小实现，只含 ExcelHelper 读取图片所需的成员，交给 ClosedXML。
using ClosedXML.Excel.Drawings;

namespace OfficeOpenXml.Drawing
{
    public class ExcelDrawing
    {
        /// <summary>
        /// 左上角所在单元格，下标从0开始
        /// </summary>
        public ExcelPosition From { get; protected set; }
    }

    public class ExcelPosition
    {
        public int Row { get; internal set; }

        public int Column { get; internal set; }
    }

    public class ExcelPicture : ExcelDrawing
    {
        public ExcelImage Image { get; }

        internal ExcelPicture(IXLPicture picture)
        {
            From = new ExcelPosition
            {
                Row = picture.TopLeftCell.Address.RowNumber - 1,
                Column = picture.TopLeftCell.Address.ColumnNumber - 1
            };
            Image = new ExcelImage { ImageBytes = picture.ImageStream.ToArray() };
        }
    }

    public class ExcelImage
    {
        public byte[] ImageBytes { get; internal set; }
    }
}
