/*
 * Converts ADO.NET DataTables to and from other shapes. Rows become lists of ExpandoObject
 * dictionaries, with optional column filtering and enum labels. Arbitrary objects become tables
 * through a Json.NET round trip, typed lists become tables by reflection, and one table can be
 * split into a DataSet of fixed-size chunks. The methods share no state, and each builds new
 * objects from its input without changing the input rows.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Collections.Generic;
using System.Data;
using System.Dynamic;
using System.Linq;
using System.Reflection;

namespace QuasaRio.Utility.Helpers
{
    /// <summary>
    /// 資料表組裝
    /// </summary>
    public static class DataTableHelper
    {
        /// <summary>
        /// Each row becomes an ExpandoObject keyed by column name. With a non-empty FilterField,
        /// reverse true drops the listed columns and reverse false keeps only them; names match
        /// case-sensitively. A null or empty FilterField keeps every column, and database nulls
        /// arrive as DBNull.Value.
        /// </summary>
        static public List<dynamic> ToDynamicList(this DataTable table, bool reverse = true, params string[] FilterField)
        {
            List<dynamic> response = new List<dynamic>();

            foreach (DataRow row in table.Rows)
            {
                dynamic dyn = new ExpandoObject();
                IDictionary<string, object> dic = dyn as IDictionary<string, object>;

                foreach (DataColumn column in table.Columns)
                {
                    if (FilterField != null && FilterField.Length > 0)
                    {

                        if (reverse)
                        {
                            if (!FilterField.Contains(column.ColumnName))
                                dic[column.ColumnName] = row[column];
                        }
                        else
                        {
                            if (FilterField.Contains(column.ColumnName))
                                dic[column.ColumnName] = row[column];
                        }

                    }
                    else
                    {
                        dic[column.ColumnName] = row[column];
                    }
                }
                response.Add(dyn);
            }

            return response;
        }

        /// <summary>
        /// Filters the same way as the other overload, and adds MapEnum, which maps column names to
        /// enum types. A mapped column is copied even if the filter excluded it. It also gains a
        /// key of its column name plus "Text" holding the matching member name, so Status = 2 with
        /// a member Closed = 2 yields StatusText = "Closed".
        /// </summary>
        static public List<dynamic> ToDynamicList(this DataTable table, bool reverse = true, string[] FilterField = null, Dictionary<string, System.Type> MapEnum = null)
        {
            List<dynamic> response = new List<dynamic>();

            foreach (DataRow row in table.Rows)
            {
                dynamic dyn = new ExpandoObject();
                IDictionary<string, object> dic = dyn as IDictionary<string, object>;

                foreach (DataColumn column in table.Columns)
                {
                    if (FilterField != null && FilterField.Length > 0)
                    {
                        if (reverse)
                        {
                            if (!FilterField.Contains(column.ColumnName))
                                dic[column.ColumnName] = row[column];
                        }
                        else
                        {
                            if (FilterField.Contains(column.ColumnName))
                                dic[column.ColumnName] = row[column];
                        }
                    }
                    else
                    {
                        dic[column.ColumnName] = row[column];
                    }

                    if (MapEnum != null)
                    {
                        foreach (var key in MapEnum.Keys)
                        {
                            if (key == column.ColumnName)
                            {
                                // Failures land in the catch and set the "Text" key to "-". This
                                // covers DBNull cells (Convert.ToInt32 throws), a type that is not
                                // an enum, and an enum whose underlying type is not int (the
                                // unboxing cast throws). A number matching no member adds no
                                // "Text" key at all.
                                try
                                {
                                    var value = row[column];
                                    dic[column.ColumnName] = value;
                                    if (MapEnum[key] != null)
                                    {
                                        foreach (var enumvalue in Enum.GetValues(MapEnum[key]))
                                        {
                                            // When several members share the number, the last one
                                            // enumerated supplies the name.
                                            if (value != null && (int)enumvalue == Convert.ToInt32(value))
                                                dic[column.ColumnName + "Text"] = enumvalue.ToString();
                                        }
                                    }
                                }
                                catch (Exception)
                                {
                                    dic[column.ColumnName + "Text"] = "-";
                                }
                            }
                        }
                    }
                }
                response.Add(dyn);
            }

            return response;
        }


        /// <summary>
        /// 將Obj轉為一個DataTable
        /// </summary>
        /// <param name="Obj">Obj</param>
        /// <returns></returns>
        public static DataTable ToDataTable(object Obj)
        {
            // Json.NET's DataTableConverter reads the serialized form, so Obj must serialize to a
            // JSON array of flat objects. Column types come from the JSON values, not from Obj's
            // declared types.
            string strj = JsonConvert.SerializeObject(Obj);
            var table = JsonConvert.DeserializeObject(strj, typeof(DataTable), new DataTableConverter()) as DataTable;
            return table;
        }

        /// <summary>
        /// 將List<T>轉成一個DataTable
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="list"></param>
        /// <returns></returns>
        public static DataTable ListToTable<T>(List<T> list, bool isStoreDB = true)
        {
            // Columns follow the public properties of typeof(T), not the runtime type of each
            // item.
            PropertyInfo[] propertys = typeof(T).GetProperties();
            DataTable dt = new DataTable();
            foreach (PropertyInfo pi in propertys)
            {
                // Nullable properties are unwrapped because DataColumn does not accept Nullable
                // types, and their nulls become DBNull instead.
                dt.Columns.Add(pi.Name, Nullable.GetUnderlyingType(pi.PropertyType) ?? pi.PropertyType);
            }

            foreach (T t in list)
            {
                DataRow dr = dt.NewRow();
                foreach (PropertyInfo pi in propertys)
                {
                    object val = pi.GetValue(t);
                    // A null property is left unset, so its cell stays DBNull.
                    if (val != null)
                    {
                        if (isStoreDB)
                        {
                            // With isStoreDB, a DateTime before 1753-01-01, such as
                            // default(DateTime), is skipped and stays DBNull; continue skips only
                            // this property. The check tests the exact type, so DateTime? values
                            // are copied whatever their date.
                            if (pi.PropertyType == typeof(DateTime) && Convert.ToDateTime(val) < Convert.ToDateTime("1753-01-01"))
                            {
                                continue;
                            }
                        }
                            dr[pi.Name] = val;
                    }
                }
                dt.Rows.Add(dr);
            }
            return dt;
        }

        /// <summary> 
        /// 將DataTable分割成多個DataTable（多個DataTable的集合）。 
        /// </summary> 
        /// <param name="originalTab">原始資料表。</param> 
        /// <param name="rowsNum">原始資料表每個DataTable行數。</param> 
        /// <returns>分割後的DataTable集合。</returns> 
        public static DataSet SplitDataTable(DataTable originalTab, int rowsNum)
        {
            // tabNum is the row count divided by rowsNum, rounded up: 25 rows with rowsNum 10
            // gives 2 remainder 5, so 3 tables. A rowsNum of 0 throws DivideByZeroException. An
            // empty table gives 0, falls to the else branch, and returns an empty DataSet.
            int tabNum = originalTab.Rows.Count / rowsNum;
            int remainingNum = originalTab.Rows.Count % rowsNum;
            if (remainingNum != 0)
                tabNum++;

            DataSet dsNew = new DataSet();

            if (tabNum == 1)
            {
                //已属于其他DataSet的表不能再加入，改加它的副本
                dsNew.Tables.Add(originalTab.DataSet == null ? originalTab : originalTab.Copy());
                return dsNew;
            }
            else
            {
                // Chunk tables copy only column names and types, not keys, constraints or the
                // table name.
                DataTable[] dtsNew = new DataTable[tabNum];
                for (int n = 0; n < tabNum; n++)
                {
                    dtsNew[n] = new DataTable();
                    foreach (DataColumn dc in originalTab.Columns)
                    {
                        dtsNew[n].Columns.Add(dc.ColumnName, dc.DataType);
                    }
                }

                for (int n = 0; n < tabNum; n++)
                {
                    // Every chunk except the last takes rows n*rowsNum through (n+1)*rowsNum - 1,
                    // which for 25 rows and rowsNum 10 means rows 0-9 and 10-19.
                    if (n != tabNum - 1)
                    {
                        for (int i = n * rowsNum; i < (n + 1) * rowsNum; i++)
                        {
                            if (i < originalTab.Rows.Count)
                            {
                                dtsNew[n].ImportRow(originalTab.Rows[i]);
                            }
                        }
                    }
                    else
                    {
                        // The last chunk's upper bound runs past the end, and the i < Count check
                        // stops it there; in the example it takes rows 20-24.
                        for (int i = n * rowsNum; i < (n + 1) * rowsNum + remainingNum; i++)
                        {
                            if (i < originalTab.Rows.Count)
                            {
                                dtsNew[n].ImportRow(originalTab.Rows[i]);
                            }
                        }
                    }
                }

                foreach (DataTable dt in dtsNew)
                {
                    dsNew.Tables.Add(dt);
                }
                return dsNew;
            }
        }
    }
}
