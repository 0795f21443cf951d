/*
 * Generates C# source text for classes that match a sample JSON document. JsonToClassContent picks
 * the sample object, and GetClassFiles walks its properties to build one ClassFile per object
 * shape, recursing into nested objects and into the first element of arrays. AppendFiles and
 * ClassFile.Append merge identical same-named classes and rename differing ones. Nested classes
 * are added before their parent, so the root ends up last, and GetClassFileContent writes the list
 * backwards so the root class comes first.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;

namespace QuasaRio.Utility.Helpers
{
    public class JsonToModel
    {
        /// <summary>
        /// JSON字符串生成强类型实体
        /// </summary>
        /// <param name="name">类名</param>
        /// <param name="namespaceName">命名空间</param>
        /// <param name="json">JSON字符串</param>
        /// <returns></returns>
        public static string JsonToClassContent(string name, string namespaceName, string json)
        {
            var jt = JToken.Parse(json);
            // A root object's "data" member is checked first; a root array, or an object without
            // "data", is used directly in the branches below.
            var data = jt.Type == JTokenType.Object ? jt.Value<JToken>("data") : null;
            JObject jsonObj = null;
            if (data != null)
            {
                // The first element of data.DataList is the sample, and an empty DataList leaves
                // jsonObj null so the method returns null. A data object without DataList reaches
                // the last branch and is itself the sample.
                if (data.Type == JTokenType.Object && data.Value<JToken>("DataList") != null)
                {
                    var item = data.Value<JArray>("DataList").FirstOrDefault();
                    if (item != null)
                    {
                        jsonObj = item as JObject;
                    }
                }
                else if (data.Type == JTokenType.Array)
                {
                    // Here, and for a root array below, only the first element is sampled, and it
                    // must be an object.
                    jsonObj = ((JArray)data).FirstOrDefault() as JObject;
                }
                else
                {
                    //data 为 null、字符串或数字时没有可用的实体，返回 null
                    jsonObj = data as JObject;
                }
            }
            else if (jt.Type == JTokenType.Array)
            {
                jsonObj = ((JArray)jt).FirstOrDefault() as JObject;
            }
            else
            {
                jsonObj = jt as JObject;
            }

            if (jsonObj != null)
            {
                var classFiles = GetClassFiles(name, namespaceName, jsonObj);
                return GetClassFileContent(classFiles);
            }
            else
            {
                return null;
            }
        }
        /// <summary>
        /// Returns nested classes first and this object's class last. A null object gives an empty
        /// list, which is how empty or primitive arrays end up typed List&lt;object&gt;.
        /// </summary>
        private static List<QuasaRio.Utility.Helpers.ClassFile> GetClassFiles(string fileName, string namespaceName, JObject obj)
        {
            var classFiles = new List<QuasaRio.Utility.Helpers.ClassFile>();
            if (obj == null)
            {
                return classFiles;
            }
            var classFile = new QuasaRio.Utility.Helpers.ClassFile();
            classFile.Propertys = new List<ClassProperty>();
            classFile.FileName = fileName;
            classFile.NamespaceName = namespaceName;
            foreach (var property in obj.Properties())
            {
                var classProperty = new ClassProperty();
                classProperty.Type = property.Value.Type;
                classProperty.Name = property.Name;
                if (property.Value.Type == JTokenType.Object)
                {
                    // The nested class is named after the property name itself; a same-named class
                    // with other properties gets a suffix when it is appended.
                    var files = GetClassFiles(classProperty.Name, namespaceName, (JObject)property.Value);
                    if (files != null && files.Count > 0)
                    {
                        AppendFiles(classFiles, files);
                        // Read after AppendFiles, so the property names the nested class by its
                        // final, possibly suffixed, name.
                        classProperty.CustomerType = files.Last().FileName;
                    }
                }
                else if (property.Value.Type == JTokenType.Array)
                {
                    // Arrays are typed by their first element only, so "tags": ["a"] or [] yields
                    // no class.
                    var files = GetClassFiles(classProperty.Name, namespaceName, property.Value.FirstOrDefault() as JObject);
                    if (files != null && files.Count > 0)
                    {
                        AppendFiles(classFiles, files);
                        classProperty.CustomerType = files.Last().FileName;
                    }
                }
                else if (property.Value.Type == JTokenType.Integer && !int.TryParse(property.Value.ToString(), out _))
                {
                    //超出int范围的整数（如毫秒时间戳）生成long
                    classProperty.CustomerType = "long";
                }
                classFile.Propertys.Add(classProperty);
            }

            // Added after all nested classes, which keeps the root last. If an identical class of
            // the same name is already present, nothing is added.
            classFile.Append(classFiles);
            return classFiles;
        }

        /// <summary>
        /// 把嵌套类逐个并入列表，同名不同属性的类改名后，引用它的属性类型随之改名
        /// </summary>
        private static void AppendFiles(List<QuasaRio.Utility.Helpers.ClassFile> classFiles, List<QuasaRio.Utility.Helpers.ClassFile> files)
        {
            foreach (var file in files)
            {
                // The name is captured before Append may rename the file, so references can still
                // be found under the old name.
                var name = file.FileName;
                file.Append(classFiles);
                // Only the batch being appended is updated: a class address renamed to address_0
                // makes any property in the same batch typed address become address_0.
                files.ForEach(f => f.Propertys.FindAll(p => p.CustomerType == name).ForEach(p => p.CustomerType = file.FileName));
            }
        }

        private static string GetClassFileContent(List<QuasaRio.Utility.Helpers.ClassFile> classFiles)
        {
            var content = string.Empty;
            if (classFiles.Count > 0)
            {
                content += "using System;\r\n";
                content += "using System.Collections.Generic;\r\n";
                content += "using System.Linq;\r\n";
                // The namespace is taken from the last class, the root; every class was built with
                // the same namespace.
                content += $"namespace {classFiles[classFiles.Count - 1].NamespaceName}\r\n";
                content += "{\r\n";

                for (int i = classFiles.Count - 1; i >= 0; i--)
                {
                    var classFile = classFiles[i];
                    content += $"    public class {classFile.FileName}\r\n";
                    content += "    {\r\n";
                    foreach (var property in classFile.Propertys)
                    {
                        // Property names are copied unchanged from the JSON keys.
                        content += $"        public {property.TypeString} {property.Name} {{ get; set; }}\r\n";
                    }

                    content += "    }\r\n";
                }

                content += "}\r\n";
            }
            return content;
        }
    }

    public class ClassFile
    {
        public string NamespaceName { get; set; }

        public string FileName { get; set; }

        public List<QuasaRio.Utility.Helpers.ClassProperty> Propertys { get; set; }

        /// <summary>
        /// Adds this class to the list unless a class with the same name and the same properties is
        /// already there. On such a duplicate nothing is added, and the existing class serves both
        /// uses.
        /// </summary>
        public void Append(List<QuasaRio.Utility.Helpers.ClassFile> classFiles)
        {
            if (classFiles == null)
            {
                classFiles = new List<QuasaRio.Utility.Helpers.ClassFile>();
            }
            var classFile = classFiles.FirstOrDefault(p => p.FileName == FileName);
            if (classFile != null)
            {
                // A same-named class whose property count, names or types differ is renamed with
                // the first free suffix (Name_0, Name_1, ...) and added.
                var change = classFile.Propertys.Count != Propertys.Count;
                foreach (var item in Propertys)
                {
                    // Two classes match when their property counts agree and every property here
                    // has a counterpart with the same name, token type and CustomerType; the order
                    // of properties does not matter.
                    if (!classFile.Propertys.Exists(p => p.Name == item.Name && p.Type == item.Type && p.CustomerType == item.CustomerType))
                    {
                        change = true;
                        break;
                    }
                }

                if (change)
                {
                    var name = FileName;
                    // Tries _0 through _99 in turn and stops at the first name that is not yet in
                    // the list.
                    for (int i = 0; i < 100; i++)
                    {
                        FileName = name + "_" + i;
                        if (classFiles.FirstOrDefault(f => f.FileName == FileName) == null)
                        {
                            break;
                        }
                    }

                    classFiles.Add(this);
                }
            }
            else
            {
                classFiles.Add(this);
            }
        }
    }

    public class ClassProperty
    {
        public string Name { get; set; }

        public JTokenType Type { get; set; }

        /// <summary>
        /// Falls back to "string" for every token type without its own case, including String,
        /// Null, Guid and None. Date covers strings that Json.NET parsed as dates, and Float
        /// becomes decimal.
        /// </summary>
        public string TypeString
        {
            get
            {
                string type = "string";
                switch (Type)
                {
                    case JTokenType.None:
                        break;
                    case JTokenType.Object:
                        type = string.IsNullOrEmpty(CustomerType) ? "object" : CustomerType;
                        break;
                    case JTokenType.Array:
                        type = $"List<{(string.IsNullOrEmpty(CustomerType) ? "object" : CustomerType)}>";
                        break;
                    case JTokenType.Guid:
                        break;
                    // Integer maps to int, or to long when the sample value is beyond int range.
                    case JTokenType.Integer:
                        type = string.IsNullOrEmpty(CustomerType) ? "int" : CustomerType;
                        break;
                    case JTokenType.Float:
                        type = "decimal";
                        break;
                    case JTokenType.Boolean:
                        type = "bool";
                        break;
                    case JTokenType.Date:
                        type = "DateTime";
                        break;
                }

                return type;
            }
        }

        /// <summary>
        /// Set by GetClassFiles to a generated class name for objects and arrays, or to "long" for
        /// large integers; TypeString prefers it over the default mapping.
        /// </summary>
        public string CustomerType { get; set; }
    }
}
