/*
 * Converts between DataTable and other shapes: rows into lists of column-name dictionaries, with
 * optional filtering and enum text; any object into a table through a JSON round trip; typed lists
 * into tables and back, matching property names to column names; and one table into a DataSet of
 * fixed-size chunks. The list and table converters use reflection over the public properties of T,
 * so names are the only link between properties and columns. All methods are static and keep no
 * state between calls.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using QuasaRio.Utility;

namespace QuasaRio.Utility.Extensions
{
    public static class DataTableExtension
    {
        /// <summary>
        /// Each row becomes a dictionary keyed by column name. With a non-empty FilterField,
        /// reverse true makes it an exclusion list and false an inclusion list, matched
        /// case-sensitively. For columns A, B, C and FilterField {"B"}, true gives A and C, and
        /// false gives only B. DBNull cells are copied as DBNull.Value, not as null.
        /// </summary>
        public static List<Dictionary<String, Object>> ToDynamicList(this DataTable table, bool reverse = true, params String[] FilterField)
        {
            List<Dictionary<String, Object>> data = new List<Dictionary<String, Object>>();
            foreach (DataRow row in table.Rows)
            {
                var dyn = new Dictionary<String, Object>();
                foreach (DataColumn column in table.Columns)
                {
                    if (FilterField != null && FilterField.Length > 0)
                    {
                        if (reverse)
                        {
                            if (!FilterField.Contains(column.ColumnName))
                                dyn[column.ColumnName] = row[column];
                        }
                        else
                        {
                            if (FilterField.Contains(column.ColumnName))
                                dyn[column.ColumnName] = row[column];
                        }
                    }
                    else
                    {
                        dyn[column.ColumnName] = row[column];
                    }
                }
                data.Add(dyn);
            }
            return data;
        }
        /// <summary>
        /// Filters columns the same way as the overload above, and can also add enum text for the
        /// columns named as keys in MapEnum.
        /// </summary>
        public static List<Dictionary<String, Object>> ToDynamicList(this DataTable table, bool reverse = true, String[] FilterField = null, Dictionary<String, Type> MapEnum = null)
        {
            List<Dictionary<String, Object>> data = new List<Dictionary<String, Object>>();
            foreach (DataRow row in table.Rows)
            {
                var dyn = new Dictionary<String, Object>();
                foreach (DataColumn column in table.Columns)
                {
                    if (FilterField != null && FilterField.Length > 0)
                    {
                        if (reverse)
                        {
                            if (!FilterField.Contains(column.ColumnName))
                                dyn[column.ColumnName] = row[column];
                        }
                        else
                        {
                            if (FilterField.Contains(column.ColumnName))
                                dyn[column.ColumnName] = row[column];
                        }
                    }
                    else
                    {
                        dyn[column.ColumnName] = row[column];
                    }

                    if (MapEnum != null)
                    {
                        foreach (String key in MapEnum.Keys)
                        {
                            if (key == column.ColumnName)
                            {
                                try
                                {
                                    Object val = row[column];
                                    // Writes the raw value whether or not the filter kept the
                                    // column, so a column named in MapEnum appears even when
                                    // FilterField dropped it.
                                    dyn[column.ColumnName] = val; //保留原有編碼
                                    if (MapEnum[key] != null)
                                    {
                                        foreach (object value in Enum.GetValues(MapEnum[key]))
                                        {
                                            // Adds a column-name-plus-"Text" entry with the name
                                            // of the enum member whose integer value equals the
                                            // cell. For example, Status = 2 and a member Done = 2
                                            // give Status = 2 and StatusText = "Done". If no
                                            // member matches, no Text entry is added.
                                            if (val != null && (int)value == Convert.ToInt32(val))
                                                dyn[column.ColumnName + "Text"] = value.ToString(); //換成文字
                                        }
                                    }

                                }
                                catch (Exception)
                                {
                                    // Reached when the mapped type is not an enum, when its values
                                    // can't be unboxed as int, or when the cell can't convert to
                                    // Int32, as with DBNull.
                                    dyn[column.ColumnName + "Text"] = "-";
                                }
                            }
                        }
                    }


                }
                data.Add(dyn);
            }
            return data;
        }

        /// <summary>
        /// Serializes Obj to JSON and reads it back with DataTableConverter, so Obj must serialize
        /// to an array of flat objects. Column names come from the JSON property names, and column
        /// types come from how the converter reads the values. A null Obj gives null.
        /// </summary>
        public static DataTable ToDataTable(Object Obj) => JsonConvert.DeserializeObject(JsonConvert.SerializeObject(Obj), typeof(DataTable), new DataTableConverter()) as DataTable;

        /// <summary>
        /// Builds one column per public property of T, using the underlying type for
        /// Nullable&lt;&gt; properties because DataColumn does not accept nullable types. Null
        /// property values are left unset, so those cells hold DBNull. An empty list gives a table
        /// with columns and no rows.
        /// </summary>
        public static DataTable ListToTable<T>(List<T> list, bool isStoreDB = true)
        {
            PropertyInfo[] propertyInfos = typeof(T).GetProperties();

            DataTable table = new DataTable();
            foreach (PropertyInfo propInfo in propertyInfos)
            {
                table.Columns.Add(propInfo.Name, Nullable.GetUnderlyingType(propInfo.PropertyType) ?? propInfo.PropertyType);

            }
            DataRow dr;
            foreach (T item in list)
            {
                dr = table.NewRow();
                foreach (PropertyInfo propInfo in propertyInfos)
                {
                    object value = propInfo.GetValue(item);
                    if (value != null)
                    {
                        //值介於1/1/1753 12:00:00 AM 到 12/31/9999 11:59:59 PM 的datetime 資料型別
                        if (isStoreDB && propInfo.PropertyType == typeof(System.DateTime) && Convert.ToDateTime(value) < Convert.ToDateTime("1753-01-01"))
                        {
                            // With isStoreDB, a DateTime before 1753-01-01, such as
                            // default(DateTime), is skipped and its cell stays DBNull. DateTime?
                            // properties are not checked, because their PropertyType is
                            // Nullable<DateTime>.
                            continue;
                        }
                        dr[propInfo.Name] = value;
                    }
                }
                table.Rows.Add(dr);
            }
            return table;
        }

        /// <summary>
        /// DataTable 轉 List
        /// </summary>
        /// <typeparam name="T">List內含欄位</typeparam>
        /// <param name="data">DataTable來源</param>
        /// <param name="prefix">過濾欄位前綴</param>
        /// <param name="ignoreCase">忽略大小寫</param>
        /// <returns></returns>
        public static List<T> TableToList<T>(this DataTable data, string prefix, bool ignoreCase = true)
            where T : new()
        {
            // 定義集合
            List<T> ts = new List<T>();

            int colCount = data.Columns.Count;
            // This renames the columns of the caller's table in place, and the table keeps the
            // upper-case names after the call.
            if (ignoreCase)
            {
                for (int k = 0; k < colCount; k++)
                {
                    data.Columns[k].ColumnName = data.Columns[k].ColumnName.ToUpper(); //忽略大小寫，轉換大寫
                }
            }
            try
            {
                // This instance only supplies the runtime type whose public properties are read;
                // it is never added to the list.
                var t = new T();
                PropertyInfo[] propertyInfo = t.GetType().GetProperties();
                int rowCount = data.Rows.Count;
                for (int i = 0; i < rowCount; i++)
                {
                    // 創建模型對象
                    T tIndex = new T();

                    // 獲取類型的公共屬性
                    foreach (PropertyInfo p in propertyInfo)
                    {
                        // A property Name with prefix "c_" matches column "c_Name", or "C_NAME"
                        // when ignoreCase is set. Properties with no matching column keep the
                        // values new T() gave them.
                        var colName = prefix + p.Name; //找對應欄位
                        if (ignoreCase)
                            colName = colName.ToUpper(); //忽略大小寫，轉換大寫

                        for (int j = 0; j < colCount; j++)
                        {
                            if (data.Columns[j].ColumnName == colName && data.Rows[i][j] != null)
                            {
                                // DBNull and empty-string cells both give an empty string here, so
                                // the property keeps its default and the column search stops.
                                if (String.IsNullOrEmpty(data.Rows[i][j].ToString()))
                                {
                                    break;
                                }
                                try
                                {
                                    // For Nullable<> properties the value is converted to the
                                    // underlying type, because Convert.ChangeType can't target
                                    // Nullable<T>; a decimal cell bound for an int? property is
                                    // converted with typeof(int).
                                    if (p.PropertyType.IsGenericType && p.PropertyType.GetGenericTypeDefinition() == typeof(Nullable<>)) //是否為泛型可Null型態
                                    {
                                        p.SetValue(tIndex, Convert.ChangeType(data.Rows[i][j], p.PropertyType.GetGenericArguments()[0]), null);
                                    }
                                    else
                                    {
                                        p.SetValue(tIndex, Convert.ChangeType(data.Rows[i][j], p.PropertyType), null);
                                    }
                                    break;
                                }
                                catch (Exception err)
                                {
                                    // A failed conversion, such as the text "abc" into an int
                                    // property, leaves the method, and no list is returned.
                                    throw err;
                                }
                            }
                        }
                    }
                    // 對象添加到泛型集合中
                    ts.Add(tIndex);
                }
            }
            catch (Exception err)
            {
                throw err;
            }

            // 返回對象集合
            return ts;
        }

        /// <summary>
        /// 將一個DataTable中的數據均勻分配存放到單表中的多個DataTable中
        /// </summary>
        /// <param name="originalTab">元DataTable</param>
        /// <param name="rowsNum">每個DataTable的最大行數</param>
        /// <returns>返回一個已存放了拆分後DataTable的DataSet</returns>
        public static DataSet SplitDataTable(DataTable originalTab, int rowsNum)
        {
            //得到原始DataTable的行數
            int originalRowsCount = originalTab.Rows.Count;

            //得到拆分後 DataTable 的個數
            int tablesCount = originalRowsCount / rowsNum;
            // Rounds the table count up: 25 rows with rowsNum 10 give 2 full tables and a
            // remainder of 5, so 3 tables. rowsNum 0 throws DivideByZeroException, and an empty
            // source gives 0 tables and an empty DataSet.
            int remainder = originalRowsCount % rowsNum;
            if (remainder != 0)
            {
                tablesCount += 1;
            }

            DataSet ds = new DataSet();
            //如果只需拆分成一個表，就返回只有原表的DataSet

            if (tablesCount == 1)
            {
                // The original table itself goes into the set; a table that already belongs to
                // another DataSet can't be added, so a copy of it goes in instead.
                ds.Tables.Add(originalTab.DataSet == null ? originalTab : originalTab.Copy());
            }
            else
            {
                DataTable[] dtArry = new DataTable[tablesCount];

                //初始化每個要拆分的表格
                for (int m = 0; m < tablesCount; m++)
                {
                    dtArry[m] = new DataTable();
                    foreach (DataColumn col in originalTab.Columns)
                    {
                        // Each chunk copies only the source's column names and types; keys,
                        // constraints and expressions are not carried over.
                        dtArry[m].Columns.Add(col.ColumnName, col.DataType);
                    }
                }

                //均勻的將原表中的數據分配到的新拆分的表格中
                for (int i = 0; i < tablesCount; i++)
                {
                    if (i != tablesCount - 1)
                    {
                        for (int j = i * rowsNum; j < (i + 1) * rowsNum; j++)
                        {
                            if (j < originalTab.Rows.Count)
                            {
                                // ImportRow copies the row's values and row state into the chunk
                                // and leaves the source table unchanged.
                                dtArry[i].ImportRow(originalTab.Rows[j]);
                            }
                        }
                    }
                    else
                    {
                        // The last chunk's bound goes past a full chunk, and the Rows.Count check
                        // stops it at the source's end, so it takes all remaining rows: rows 20 to
                        // 24 in the 25-row example.
                        for (int j = i * rowsNum; j < (i + 1) * rowsNum + remainder; j++)
                        {
                            if (j < originalTab.Rows.Count)
                            {
                                dtArry[i].ImportRow(originalTab.Rows[j]);
                            }
                        }
                    }
                }

                //將拆分後的DataTable添加到DataSet中
                foreach (DataTable dt in dtArry)
                {
                    // Chunks are added in source order, so the first table holds the first rowsNum
                    // rows.
                    ds.Tables.Add(dt);
                }
            }
            return ds;
        }
    }
}
