/*
 * Round-trip tests for ExcelHelper. A DataTable written with OutFile is read back with Read and
 * the synchronous LoadExcel. Workbooks built with ClosedXML go through the asynchronous LoadExcel,
 * which hands each embedded picture to an upload callback. Sheets with blank or repeated headers
 * are checked too. Each test reuses one MemoryStream across several readers, so every helper must
 * read correctly whatever position an earlier read left the stream at.
 */
using System.Data;
using ClosedXML.Excel;
using QuasaRio.Utility.Helpers;
using Xunit;

namespace QuasaRio.Utility.Tests
{
    public class ExcelTests
    {
        // 1x1 PNG
        static readonly byte[] Png = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNk+M9QDwADhgGAWjR9awAAAABJRU5ErkJggg==");

        [Fact]
        public void OutFile_ThenRead_RoundTripsTable()
        {
            var table = new DataTable("人员");
            table.Columns.Add("Name");
            table.Columns.Add("Age", typeof(int));
            table.Rows.Add("张三", 30);
            table.Rows.Add("李四", 41);

            using var ms = ExcelHelper.OutFile(table);
            var read = ExcelHelper.Read(ms);

            Assert.Equal("人员", read.TableName);
            Assert.Equal(new[] { "Name", "Age" }, read.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
            // The int column comes back as the string "41", so Read yields text cells whatever the
            // source column type.
            Assert.Equal(new object[] { "李四", "41" }, read.Rows[1].ItemArray);
            Assert.Equal(2, ExcelHelper.LoadExcel(ms).Tables[0].Rows.Count);
        }

        [Fact]
        public async Task LoadExcel_ReadsEverySheet_AndUploadsCellPictures()
        {
            using var ms = new MemoryStream();
            using (var book = new XLWorkbook())
            {
                book.AddWorksheet("空表");
                var sheet = book.AddWorksheet("商品");
                sheet.Cell(1, 1).Value = "Name";
                sheet.Cell(1, 2).Value = "Image";
                sheet.Cell(2, 1).Value = "车";
                // The picture is anchored at the second column of the data row, so its URL must
                // land in that row's Image cell.
                sheet.AddPicture(new MemoryStream(Png)).MoveTo(sheet.Cell(2, 2));
                book.SaveAs(ms);
            }
            var uploaded = new List<string>();

            // The callback receives the picture bytes and an extension with its leading dot, and
            // the URL it returns is stored in the cell as a JSON array string.
            var ds = await ExcelHelper.LoadExcel(ms, (bytes, ext) => { uploaded.Add(ext); Assert.Equal(Png, bytes); return "http://img/1" + ext; });

            Assert.Equal(new[] { "空表", "商品" }, ds.Tables.Cast<DataTable>().Select(t => t.TableName));
            // An empty worksheet still yields a table, with zero rows, and keeps its place in the
            // DataSet order.
            Assert.Equal(0, ds.Tables[0].Rows.Count);
            Assert.Equal(new[] { ".png" }, uploaded);
            Assert.Equal("车", ds.Tables[1].Rows[0]["Name"]);
            Assert.Equal("[\"http://img/1.png\"]", ds.Tables[1].Rows[0]["Image"]);
            // A failing upload callback is not swallowed: its exception surfaces from LoadExcel
            // unchanged.
            await Assert.ThrowsAsync<IOException>(() => ExcelHelper.LoadExcel(ms, (bytes, ext) => throw new IOException("upload failed")));
        }

        [Fact]
        public async Task BlankOrRepeatedHeader_KeepsLaterValuesOnTheirColumns()
        {
            using var ms = new MemoryStream();
            using (var book = new XLWorkbook())
            {
                var sheet = book.AddWorksheet("表");
                sheet.Cell(1, 1).Value = "Name";
                // Column B has no header and column C repeats "Name"; all three readers must keep
                // four positional columns so v2 and v3 are not dropped or merged.
                sheet.Cell(1, 3).Value = "Name";
                sheet.Cell(1, 4).Value = "Age";
                for (var c = 1; c <= 4; c++) sheet.Cell(2, c).Value = "v" + c;
                book.SaveAs(ms);
            }
            var expected = new object[] { "v1", "v2", "v3", "v4" };

            Assert.Equal(expected, ExcelHelper.Read(ms).Rows[0].ItemArray);
            Assert.Equal(expected, ExcelHelper.LoadExcel(ms).Tables[0].Rows[0].ItemArray);
            Assert.Equal(expected, (await ExcelHelper.LoadExcel(ms, (bytes, ext) => "")).Tables[0].Rows[0].ItemArray);
        }
    }
}
