/*
 * Converts between Excel workbooks, read and written with EPPlus, and ADO.NET tables. Read turns
 * the first worksheet of a stream into a DataTable, and LoadExcel turns every worksheet into a
 * table of a DataSet. The LoadExcel overload with a delegate also passes each picture anchored at
 * a cell to that delegate and stores the returned strings in the cell as a JSON array. In every
 * reader, row 1 supplies the column names and later rows supply the data, while OutFile writes a
 * header row followed by each data row as text.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using OfficeOpenXml;
using OfficeOpenXml.Drawing;

namespace QuasaRio.Utility.Helpers
{
    public static class ExcelHelper
    {
        public static DataTable Read(MemoryStream FileMemoryStream)
        {
            // EPPlus will not create a package until the license context is set, so this has to
            // run before the ExcelPackage below is constructed.
            ExcelPackage.LicenseContext = LicenseContext.Commercial;
            DataTable dt = new DataTable();
            // Rewinds the caller's stream so Load reads the whole workbook even if the stream was
            // just written; the stream is not disposed here and stays with the caller.
            FileMemoryStream.Position = 0;
            using (ExcelPackage package = new ExcelPackage())
            {
                package.Load(FileMemoryStream);

                // An empty sheet has a null Dimension and gives an empty table, as in LoadExcel.
                ExcelWorksheet worksheet = package.Workbook.Worksheets[0];
                dt.TableName = worksheet.Name;
                if (worksheet.Dimension == null)
                {
                    return dt;
                }

                //添加表头
                for (int i = 1; i <= worksheet.Dimension.Columns; i++)
                {
                    // A blank or repeated header cell makes Columns.Add throw; that column then gets
                    // a generated name (Column1, ...), so later values stay on their own columns.
                    try
                    {
                        dt.Columns.Add(worksheet.Cells[1, i].Value.ToString());
                    }
                    catch (Exception)
                    {
                        dt.Columns.Add();
                    }
                }

                //添加内容
                for (int r = 1; r <= worksheet.Dimension.Rows; r++)
                {
                    // Row 1 is walked too, but the row it fills is dropped at the r > 1 check, so
                    // sheet row r becomes table row r - 2; a sheet with 3 used rows yields 2 data
                    // rows. Cells are addressed from A1, one table column per sheet column.
                    DataRow dr = dt.NewRow();
                    for (int j = 1; j <= worksheet.Dimension.Columns; j++)
                    {
                        try
                        {
                            // A value the column cannot take throws and leaves that cell empty.
                            dr[j - 1] = worksheet.Cells[r, j].Value;
                        }
                        catch (Exception)
                        {
                        }
                    }
                    if (r > 1)
                    {
                        dt.Rows.Add(dr);
                    }
                }
            }

            return dt;
        }

        /// <summary>
        /// The header row takes the column names, and table row r goes to sheet row r + 2, so table
        /// row 0 lands directly under the header. The returned stream is rewound and left open for
        /// the caller to dispose.
        /// </summary>
        public static MemoryStream OutFile(DataTable Table)
        {
            // Worksheets.Add needs a sheet name, so an empty name is replaced on the caller's own
            // table, which keeps the new name after the call.
            if (string.IsNullOrEmpty(Table.TableName))
            {
                Table.TableName = "表格";
            }
            ExcelPackage.LicenseContext = LicenseContext.Commercial;

            MemoryStream FileMemoryStream = new MemoryStream();
            using (ExcelPackage package = new ExcelPackage())
            {
                //创建sheet
                ExcelWorksheet worksheet = package.Workbook.Worksheets.Add(Table.TableName);

                //添加表头
                for (int i = 0; i < Table.Columns.Count; i++)
                {
                    worksheet.Cells[1, i + 1].Value = Table.Columns[i].ColumnName;
                }

                //添加内容
                for (int r = 0; r < Table.Rows.Count; r++)
                {
                    for (int j = 0; j < Table.Columns.Count; j++)
                    {
                        // Every value is written through ToString, so numbers and dates arrive in
                        // the sheet as text and a DBNull value becomes an empty string. Only data
                        // cells are auto-fitted; header cells are not.
                        worksheet.Cells[r + 2, j + 1].Value = Table.Rows[r][j].ToString();
                        worksheet.Cells[r + 2, j + 1].AutoFitColumns();
                    }
                }
                package.SaveAs(FileMemoryStream);
            }

            FileMemoryStream.Position = 0;
            return FileMemoryStream;
        }

        /// <summary>
        /// Each worksheet becomes one table named after the sheet, added in workbook order. A sheet
        /// with no used cells still adds an empty table, so table positions match sheet positions.
        /// Headers and rows follow the same rules as Read.
        /// </summary>
        public static DataSet LoadExcel(MemoryStream fileMemoryStream)
        {
            DataSet ds = new DataSet("dataSet");
            ExcelPackage.LicenseContext = LicenseContext.Commercial;
            fileMemoryStream.Position = 0;
            using (ExcelPackage package = new ExcelPackage())
            {
                package.Load(fileMemoryStream);

                foreach (ExcelWorksheet worksheet in package.Workbook.Worksheets)
                {
                    DataTable dt = new DataTable();
                    dt.TableName = worksheet.Name;

                    if (worksheet.Dimension != null)
                    {
                        //添加表头
                        for (int i = 1; i <= worksheet.Dimension.Columns; i++)
                        {
                            try
                            {
                                dt.Columns.Add(worksheet.Cells[1, i].Value.ToString());
                            }
                            catch (Exception)
                            {
                                //表头为空或重复时用默认列名，后面的列不错位
                                dt.Columns.Add();
                            }
                        }

                        //添加内容
                        for (int r = 1; r <= worksheet.Dimension.Rows; r++)
                        {
                            DataRow dr = dt.NewRow();
                            for (int j = 1; j <= worksheet.Dimension.Columns; j++)
                            {
                                try
                                {
                                    dr[j - 1] = worksheet.Cells[r, j].Value;
                                }
                                catch (Exception)
                                {
                                }
                            }
                            if (r > 1)
                            {
                                dt.Rows.Add(dr);
                            }
                        }
                    }

                    ds.Tables.Add(dt);
                }
            }

            return ds;
        }

        /// <summary>
        /// Works like the other LoadExcel but also handles pictures: upload receives each picture's
        /// bytes and an extension from GetFileExtension, and the strings it returns are collected
        /// for the cell. The body awaits nothing, so all the work, uploads included, is done before
        /// the task is returned. The stream must allow setting Position.
        /// </summary>
        public static async Task<DataSet> LoadExcel(Stream fileMemoryStream, Func<byte[], string, string> upload)
        {
            DataSet ds = new DataSet("dataSet");
            ExcelPackage.LicenseContext = LicenseContext.Commercial;
            fileMemoryStream.Position = 0;
            using (ExcelPackage package = new ExcelPackage())
            {
                package.Load(fileMemoryStream);

                foreach (ExcelWorksheet worksheet in package.Workbook.Worksheets)
                {
                    DataTable dt = new DataTable();
                    dt.TableName = worksheet.Name;
                    if (worksheet.Dimension != null)
                    {
                        //添加表头
                        for (int i = 1; i <= worksheet.Dimension.Columns; i++)
                        {
                            try
                            {
                                dt.Columns.Add(worksheet.Cells[1, i].Value.ToString());
                            }
                            catch (Exception)
                            {
                                //表头为空或重复时用默认列名，后面的列不错位
                                dt.Columns.Add();
                            }
                        }

                        //添加内容
                        for (int r = 1; r <= worksheet.Dimension.Rows; r++)
                        {
                            DataRow dr = dt.NewRow();
                            for (int j = 1; j <= worksheet.Dimension.Columns; j++)
                            {
                                try
                                {
                                    // Drawing anchors are 0-based while the loops are 1-based,
                                    // hence r - 1 and j - 1. A picture whose top-left corner sits
                                    // in B3 has From.Row 2 and From.Column 1 and is matched at r =
                                    // 3, j = 2. Only the top-left anchor is compared.
                                    var images = worksheet.Drawings.Where(p => p.From.Row == r - 1 && p.From.Column == j - 1);
                                    if (images != null && images.Count() > 0)
                                    {
                                        var imageUrl = new List<string>();
                                        foreach (var image in images)
                                        {
                                            // Drawings that are not pictures, or that have no
                                            // image, are skipped but still send the cell down this
                                            // branch, so a cell holding only a shape gets "[]" in
                                            // place of its own value.
                                            if (image is ExcelPicture pic && pic.Image != null)
                                            {
                                                var imageData = pic.Image.ImageBytes;
                                                var fileExtension = GetFileExtension(imageData);
                                                // If upload throws, the error reaches the caller
                                                // (see the catch below).
                                                var url = upload(imageData, fileExtension);
                                                imageUrl.Add(url);
                                            }
                                        }
                                        // Stored as a JSON array string, such as ["a","b"] for two
                                        // uploads, in the order the drawings are enumerated.
                                        dr[j - 1] = JsonConvert.SerializeObject(imageUrl);
                                    }
                                    else
                                    {
                                        dr[j - 1] = worksheet.Cells[r, j].Value;
                                    }
                                }
                                //有图片的单元格出错（如上传失败）时抛出，不静默丢掉图片
                                catch (Exception) when (!worksheet.Drawings.Any(p => p.From.Row == r - 1 && p.From.Column == j - 1))
                                {
                                }
                            }
                            if (r > 1)
                            {
                                dt.Rows.Add(dr);
                            }
                        }
                    }

                    ds.Tables.Add(dt);
                }
            }

            return ds;
        }

        /// <summary>
        /// Chooses an extension from the leading bytes of the image. Each check tests the length
        /// first, so a short or empty array falls through to ".unknown" without indexing past its
        /// end. For example, bytes starting FF D8 FF E0 return ".jpg".
        /// </summary>
        private static string GetFileExtension(byte[] imageData)
        {
            // 根据文件头判断文件类型
            // PNG: 89 50 4E 47
            if (imageData.Length >= 4 && imageData[0] == 0x89 && imageData[1] == 0x50 && imageData[2] == 0x4E && imageData[3] == 0x47)
                return ".png";

            // JPEG: FF D8 FF
            if (imageData.Length >= 3 && imageData[0] == 0xFF && imageData[1] == 0xD8 && imageData[2] == 0xFF)
                return ".jpg";

            // GIF: 47 49 46
            if (imageData.Length >= 3 && imageData[0] == 0x47 && imageData[1] == 0x49 && imageData[2] == 0x46)
                return ".gif";

            // BMP: 42 4D
            if (imageData.Length >= 2 && imageData[0] == 0x42 && imageData[1] == 0x4D)
                return ".bmp";

            // 默认返回 .unknown
            return ".unknown";
        }
    }
}
