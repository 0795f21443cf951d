/*
 * Lists enum members as name and number pairs, either from a given enum type or from an enum
 * looked up by name in an assembly whose file name comes from app settings. The string overloads
 * load that DLL from the running assembly's folder, build a full type name from the namespace of
 * the first type the DLL reports, and pass the found type to GetList. EnumToKeyValue adds a
 * Selected flag to each member, and EnumToTemplate fills one text template per member from those
 * objects and joins the results. GetEnumeName returns a member's name.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Reflection;
using QuasaRio.Utility.Configuration;
using QuasaRio.Utility.Filters;

namespace QuasaRio.Utility.Helpers
{
    public static class EnumHelper
    {
        /// <summary>
        /// Plain result row: one enum member's numeric value and its declared name.
        /// </summary>
        public class EnumDataSearchResponseModel
        {
            /// <summary>
            /// 枚举值
            /// </summary>
            public int Value { get; set; }
            /// <summary>
            /// 枚举名称
            /// </summary>
            public string Name { get; set; }
        }

        public static List<EnumDataSearchResponseModel> GetEnumList(string enumtypename)
        {
            // Resolves to the two-argument overload below, because it matches without filling in a
            // default, so the enum is sought directly under the root namespace.
            return GetEnumList(enumtypename, string.Empty);
        }

        public static List<EnumDataSearchResponseModel> GetEnumList(string enumtypename, string filefolder = "")
        {
            if (string.IsNullOrEmpty(enumtypename))
            {
                throw new BusinessException("枚举名称不能为空", 400);
            }

            // The setting AppSettings:EnumAssemblyName holds the DLL file name without ".dll". The
            // file is read from the folder of the executing assembly.
            Assembly ab = Assembly.LoadFile(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "//" + ConfigurationRead.GetAppSettings("AppSettings:EnumAssemblyName") + ".dll");
            // The namespace of this first type is the root for every lookup. For example, root
            // "X.Enums", folder "Order" and name "Status" give "X.Enums.Order.Status". If the DLL
            // has no types, this is null and the namespace read below throws.
            var firstType = ab.GetTypes().FirstOrDefault();
            string newfilestring = string.Empty;
            if (string.IsNullOrEmpty(filefolder))
            {
                newfilestring = firstType.Namespace + "." + enumtypename;
            }
            else
            {
                newfilestring = firstType.Namespace + "." + filefolder + "." + enumtypename;
            }
            // The lookup is case-insensitive and returns null rather than throwing when nothing
            // matches. GetList then rejects the null with its own message.
            return GetList(ab.GetType(newfilestring, false, true));
        }

        /// <summary>
        /// 获取枚举信息
        /// </summary>
        /// <returns></returns>
        public static List<EnumDataSearchResponseModel> GetEnumList(string enumtypename, string EnumAssemblyName = "EnumAssemblyName", string filefolder = "")
        {
            if (string.IsNullOrEmpty(enumtypename))
            {
                throw new BusinessException("枚举名称不能为空", 400);
            }

            // EnumAssemblyName is the suffix of a settings key, not a file name. The default reads
            // the same key as the overload above.
            Assembly ab = Assembly.LoadFile(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "//" + ConfigurationRead.GetAppSettings("AppSettings:" + EnumAssemblyName) + ".dll");
            var firstType = ab.GetTypes().FirstOrDefault();
            string newfilestring = string.Empty;
            if (string.IsNullOrEmpty(filefolder))
            {
                newfilestring = firstType.Namespace + "." + enumtypename;
            }
            else
            {
                newfilestring = firstType.Namespace + "." + filefolder + "." + enumtypename;
            }
            return GetList(ab.GetType(newfilestring, false, true));
        }

        /// <summary>
        /// 列出枚举
        /// </summary>
        /// <typeparam name="EnumType"></typeparam>
        /// <returns></returns>
        public static List<EnumDataSearchResponseModel> GetList<EnumType>()
        {
            return GetList(typeof(EnumType));
        }

  
        /// <summary>
        /// 枚举转KeyValue
        /// </summary>
        /// <param name="t"></param>
        /// <returns></returns>
        public static List<dynamic> EnumToKeyValue(Type t, int? SelectValue = null, string SelectName = null)
        {
            List<dynamic> list = new List<dynamic>();
            foreach (var item in Enum.GetNames(t))
            {
                dynamic json = new ExpandoObject();
                json.Name = item;
                // Convert.ToInt32 takes any underlying type (byte, short, long, ...).
                json.Value = Convert.ToInt32(Enum.Parse(t, item)); ;
                json.Selected = false;
                // Either the value or the name can select an item on its own. Because several
                // names can share a value, more than one item can end up selected.
                if (SelectValue != null && json.Value == SelectValue)
                {
                    json.Selected = true;
                }
                if (SelectName != null && json.Name == SelectName)
                {
                    json.Selected = true;
                }
                list.Add(json);
            }
            return list;
        }

        /// <summary>
        /// 枚举转Template
        /// </summary>
        /// <returns></returns>
        public static string EnumToTemplate(string Template, Type t, int? SelectValue = null, string SelectName = null, string SelectedProperty = "")
        {
            List<string> list = new List<string>();
            foreach (var item in EnumToKeyValue(t, SelectValue, SelectName))
            {
                if (item.Selected)
                {
                    // Each placeholder is replaced wherever it occurs. For example, "<option
                    // value='{Value}' {Selected}>{Name}</option>" with SelectedProperty "selected"
                    // marks only the chosen members.
                    list.Add(Template.Replace("{Name}", item.Name).Replace("{Value}", item.Value.ToString()).Replace("{Selected}", SelectedProperty));
                }
                else
                {
                    list.Add(Template.Replace("{Name}", item.Name).Replace("{Value}", item.Value.ToString()).Replace("{Selected}", ""));
                }
            }
            // The pieces are joined with no separator, so an enum with no members yields an empty
            // string.
            return string.Join("", list);
        }




        /// <summary>
        ///  获取枚举列表
        /// </summary>
        /// <param name="enumType"></param>
        public static List<EnumDataSearchResponseModel> GetList(Type enumType)
        {
            if (null == enumType)
            {
                // Reached when a by-name lookup found no type.
                throw new Exception("无效的枚举类类名");
            }
            if (!enumType.IsEnum)
            {
                throw new Exception("只支持枚举类");
            }
            List<EnumDataSearchResponseModel> list = new List<EnumDataSearchResponseModel>();
            // Every name is listed, also names that share a number with another.
            foreach (var name in Enum.GetNames(enumType))
            {
                // Parsing by name keeps the listed name paired with its own value, even for
                // aliases. Convert.ToInt32 throws if the value does not fit in an int.
                var item = Enum.Parse(enumType, name);
                EnumDataSearchResponseModel model = new EnumDataSearchResponseModel
                {
                    Value = Convert.ToInt32(item),
                    Name = name
                };
                list.Add(model);
            }
            return list;
        }

        /// <summary>
        /// 获取枚举名称
        /// </summary>
        /// <typeparam name="EnumType"></typeparam>
        /// <param name="data"></param>
        /// <returns></returns>
        public static string GetEnumeName<EnumType>(this EnumType data)
        {
            // A boxed enum value is never null, so this check only catches null for nullable or
            // reference type arguments, and those then fail the IsEnum check.
            if (null == data)
            {
                throw new Exception("参数有误");
            }
            if (!typeof(EnumType).IsEnum)
            {
                throw new Exception("只支持枚举类");
            }
            // Returns null when the value matches no declared member, such as an out-of-range
            // cast. When names share a value, only one of them is returned.
            return Enum.GetName(typeof(EnumType), data);
        }


    }
}
