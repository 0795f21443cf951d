/*
 * Lists enum members as name and integer-value pairs, taken either from a type known at compile
 * time or from an enum found by name in an assembly that sits next to the executing assembly and
 * is named in the app settings. The by-name overloads load that assembly and build the enum's full
 * name from the namespace of its first type, an optional sub-namespace and the enum name. They
 * then hand the resolved type to GetList, which checks it. EnumToKeyValue adds a selected flag to
 * each member, EnumToTemplate fills a text template from those items, and GetEnumeName maps one
 * value back to its name.
 */
using System;
using System.IO;
using System.Reflection;
using System.Collections.Generic;
using System.Linq;
using QuasaRio.Utility.Filters;
using QuasaRio.Utility.Configuration;

namespace QuasaRio.Utility.Helpers
{
    /// <summary>
    /// 枚举的扩展类
    /// </summary>
    public static class EnumHelpers
    {
        /// <summary>
        /// 默认返回枚举集合
        /// </summary>
        /// <param name="enumtypename"></param>
        /// <returns></returns>
        public static List<EnumDataSearchResponseModel> GetEnumList(string enumtypename)
        {
            // With two string arguments, C# picks the two-parameter overload over the
            // three-parameter one, because the latter would need its default filled in. So a
            // second positional argument is always read as filefolder. Reaching the assembly-name
            // overload takes a third argument or a named EnumAssemblyName argument.
            return GetEnumList(enumtypename, string.Empty);
        }

        /// <summary>
        /// 返回枚举集合
        /// </summary>
        /// <param name="enumtypename">枚举名字</param>
        /// <param name="filefolder">项目命名空间层级目录</param>
        /// <returns></returns>
        public static List<EnumDataSearchResponseModel> GetEnumList(string enumtypename, string filefolder = "")
        {
            // This is the settings key, not the assembly name. The value read from AppSettings
            // under it is the file name of the assembly, without ".dll".
            var EnumAssemblyName = "EnumAssemblyName";
            if (string.IsNullOrEmpty(enumtypename))
            {
                throw new BusinessException("枚举名称不能为空", 0);
            }
            //配置文件中定义的枚举目录，通过文件流获取配置
            var assembly = Assembly.LoadFile(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "//" + ConfigurationRead.GetAppSettings($"AppSettings:{EnumAssemblyName}") + ".dll");
            //取得第一个类型
            var firstClazz = assembly.GetTypes().FirstOrDefault();
            //拼接枚举类型的全名
            string classPath = string.Empty;

            // The first type's namespace serves as the root for every enum path. For example, if
            // that namespace is "X.Enums", filefolder is "Order" and enumtypename is "Status", the
            // name becomes "X.Enums.Order.Status".
            if (string.IsNullOrEmpty(filefolder))
            {
                classPath = firstClazz.Namespace + "." + enumtypename;
            }
            else
            {
                classPath = firstClazz.Namespace + "." + filefolder + "." + enumtypename;
            }

            // GetType is called so that it ignores case and returns null instead of throwing. A
            // name that matches nothing therefore reaches GetList as null, which throws its own
            // invalid-name exception.
            return EnumHelpers.GetList(assembly.GetType(classPath, false, true));
        }

        /// <summary>
        /// 返回枚举集合
        /// </summary>
        /// <param name="enumtypename">枚举名字</param>
        /// <param name="filefolder">项目命名空间层级目录</param>
        /// <returns></returns>
        public static List<EnumDataSearchResponseModel> GetEnumList(string enumtypename, string EnumAssemblyName = "EnumAssemblyName", string filefolder = "")
        {
            // Same lookup as the overload above, except the caller chooses which settings key
            // names the assembly to load.
            if (string.IsNullOrEmpty(enumtypename))
            {
                throw new BusinessException("枚举名称不能为空", 0);
            }
            //配置文件中定义的枚举目录，通过文件流获取配置
            var assembly = Assembly.LoadFile(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "//" + ConfigurationRead.GetAppSettings($"AppSettings:{EnumAssemblyName}") + ".dll");
            //取得第一个类型
            var firstClazz = assembly.GetTypes().FirstOrDefault();
            //拼接枚举类型的全名
            string classPath = string.Empty;

            if (string.IsNullOrEmpty(filefolder))
            {
                classPath = firstClazz.Namespace + "." + enumtypename;
            }
            else
            {
                classPath = firstClazz.Namespace + "." + filefolder + "." + enumtypename;
            }

            return EnumHelpers.GetList(assembly.GetType(classPath, false, true));
        }


        /// <summary>
        /// 返回value和name
        /// </summary>
        /// <typeparam name="EnumType"></typeparam>
        /// <returns></returns>
        public static List<EnumDataSearchResponseModel> GetList<EnumType>()
        {
            // EnumType has no enum constraint, so a non-enum type argument is rejected only at run
            // time, inside GetList.
            return GetList(typeof(EnumType));
        }

        /// <summary>
        /// 枚举转换为KeyValue模型
        /// </summary>
        /// <param name="t"></param>
        /// <returns></returns>
        public static List<dynamic> EnumToKeyValue(Type t, int? SelectValue = null, string SelectName = null)
        {
            List<dynamic> result = new List<dynamic>();
            var names = System.Enum.GetNames(t);

            foreach (var item in names)
            {
                dynamic data = new System.Dynamic.ExpandoObject();
                data.Name = item;
                // Each name is parsed back to its value, whatever the enum's underlying type.
                data.Value = Convert.ToInt32(System.Enum.Parse(t, item));
                data.Selected = false;

                //SelectValue 默认选中
                if (SelectValue != null && data.Value == SelectValue) { data.Selected = true; }
                //SelectName 默认选中
                if (SelectName != null && data.Name == SelectName) { data.Selected = true; }

                result.Add(data);
            }
            return result;
        }

        /// <summary>
        /// 枚举转换为模板
        /// </summary>
        /// <param name="Template">转换模板（1. {Name} 2.{Value} 3.{Selected}）</param>
        /// <param name="t"></param>
        /// <param name="SelectValue"></param>
        /// <param name="SelectName"></param>
        /// <param name="SelectedProperty">设置选中状态的属性</param>
        /// <returns></returns>
        public static string EnumToTemplate(string Template, Type t, int? SelectValue = null, string SelectName = null, string SelectedProperty = "")
        {
            List<string> strlist = new List<string>();
            foreach (var item in EnumHelpers.EnumToKeyValue(t, SelectValue, SelectName))
            {
                if (item.Selected)
                {
                    // For example, take the template "<option value='{Value}'
                    // {Selected}>{Name}</option>", SelectedProperty "selected", and Red=1, Blue=2
                    // with SelectValue 2. The output is "<option value='1' >Red</option><option
                    // value='2' selected>Blue</option>".
                    strlist.Add(Template.Replace("{Name}", item.Name).Replace("{Value}", item.Value.ToString()).Replace("{Selected}", SelectedProperty));
                }
                else
                {
                    strlist.Add(Template.Replace("{Name}", item.Name).Replace("{Value}", item.Value.ToString()).Replace("{Selected}", ""));
                }
            }
            // Items are concatenated with no separator, so an enum with no members yields an empty
            // string.
            return string.Join("", strlist);
        }


        /// <summary>
        /// 提取枚举模型
        /// </summary>
        /// <param name="enumType">枚举类型</param>
        /// <returns></returns>
        public static List<EnumDataSearchResponseModel> GetList(Type enumType)
        {
            // The by-name lookups reach this check when no type matched the built name.
            if (null == enumType) { throw new Exception("无效的枚举类类名"); }
            if (!enumType.IsEnum) { throw new Exception("只支持枚举类"); }

            List<EnumDataSearchResponseModel> datalist = new List<EnumDataSearchResponseModel>();
            // The names come back sorted by their value's unsigned magnitude, not in declaration
            // order. Names that share a value are each listed.
            var eNames = Enum.GetNames(enumType);
            foreach (var name in eNames)
            {
                // Parse returns the boxed enum value. Convert.ToInt32 then turns it into an int
                // and throws for a value outside the int range.
                var item = Enum.Parse(enumType, name);
                var m = new EnumDataSearchResponseModel()
                {
                    Value = Convert.ToInt32(item),
                    Name = name
                };
                datalist.Add(m);
            }
            return datalist;
        }


        /// <summary> 
        /// 根据枚举值，获取枚举名称。如果不存在，返回string.Empty. 
        /// </summary> 
        /// <typeparam name="EnumType">枚举类型</typeparam> 
        /// <param name="data">枚举值</param> 
        /// <returns>枚举名称</returns> 
        public static string GetEnumeName<EnumType>(this EnumType data)
        {
            if (data == null) { throw new Exception("参数有误"); }
            // Enum.GetName returns null when no member has this exact value, for example a
            // combination of flag bits. A nullable enum type argument fails this IsEnum check and
            // throws.
            if (!typeof(EnumType).IsEnum) { throw new Exception("只支持枚举类"); }
            return Enum.GetName(typeof(EnumType), data);
        }


        /// <summary>
        /// GetList builds one instance per member name.
        /// </summary>
        public class EnumDataSearchResponseModel
        {
            public int Value { get; set; }
            public string Name { get; set; }
        }
    }
}
