using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;

namespace QuasaRio.Utility.Helpers
{
    /// <summary>
    /// Builds C# class source from a sample JSON document, with one class for each nested object.
    /// </summary>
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
            // The sample is taken from "data.DataList[0]", then "data[0]", then "data", then the
            // root array's first item, then the root. Only the first element of any array is
            // looked at.
            var jt = JToken.Parse(json);
            var data = jt.Type == JTokenType.Object ? jt.Value<JToken>("data") : null;
            JObject jsonObj = null;
            if (data != null)
            {
                if (data.Type == JTokenType.Object && data.Value<JToken>("DataList") != null)
                {
                    var item = ((JArray)data.Value<JArray>("DataList")).FirstOrDefault();
                    if (item != null)
                    {
                        jsonObj = (JObject)item;
                    }
                }
                else if (data.Type == JTokenType.Array)
                {
                    jsonObj = (JObject)((JArray)data).FirstOrDefault();
                }
                else
                {
                    jsonObj = (JObject)data;
                }
            }
            else if (jt.Type == JTokenType.Array)
            {
                jsonObj = (JObject)((JArray)jt).FirstOrDefault();
            }
            else
            {
                jsonObj = (JObject)jt;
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
        /// Returns the classes depth-first, with nested classes before the owner, so the class for
        /// obj is always the last item.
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
                    // The nested class is named after the property name itself, so two properties
                    // with the same name at different depths produce duplicate class names.
                    var files = GetClassFiles(classProperty.Name, namespaceName, (JObject)property.Value);
                    if (files != null && files.Count > 0)
                    {
                        classProperty.CustomerType = files.Last().FileName;
                        classFiles.AddRange(files);
                    }
                }
                else if (property.Value.Type == JTokenType.Array)
                {
                    // For an array, only the first element shapes the item type. An empty array or
                    // an array of primitives gives List<object>.
                    var files = GetClassFiles(classProperty.Name, namespaceName, property.Value.FirstOrDefault() as JObject);
                    if (files != null && files.Count > 0)
                    {
                        classProperty.CustomerType = files.Last().FileName;
                        classFiles.AddRange(files);
                    }
                }
                classFile.Propertys.Add(classProperty);
            }

            classFiles.Add(classFile);
            return classFiles;
        }

        /// <summary>
        /// Writes the classes in reverse, so the root class comes first, all inside the namespace
        /// of the last entry, which is the root.
        /// </summary>
        private static string GetClassFileContent(List<QuasaRio.Utility.Helpers.ClassFile> classFiles)
        {
            var content = string.Empty;
            if (classFiles.Count > 0)
            {
                content += "using System;\r\n";
                content += "using System.Collections.Generic;\r\n";
                content += "using System.Linq;\r\n";
                content += $"namespace {classFiles[classFiles.Count - 1].NamespaceName}\r\n";
                content += "{\r\n";

                for (int i = classFiles.Count - 1; i >= 0; i--)
                {
                    var classFile = classFiles[i];
                    content += $"    public class {classFile.FileName}\r\n";
                    content += "    {\r\n";
                    foreach (var property in classFile.Propertys)
                    {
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
        /// Adds this class to the list unless one with the same name and the same property set is
        /// already there. On a clash, a suffix is added to the name.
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
                // A same-named class with a different property count is neither renamed nor added.
                if (classFile.Propertys.Count == Propertys.Count)
                {
                    var change = false;
                    foreach (var item in Propertys)
                    {
                        if (!classFile.Propertys.Exists(p => p.Name == item.Name && p.Type == item.Type))
                        {
                            change = true;
                            for (int i = 0; i < 100; i++)
                            {
                                // The suffix piles up on each try, so the second try gives
                                // Name_0_1 rather than Name_1.
                                FileName = FileName + "_" + i;
                                if (classFiles.FirstOrDefault(f => f.FileName == FileName) == null)
                                {
                                    break;
                                }
                            }

                            break;
                        }
                    }

                    if (change)
                    {
                        classFiles.Add(this);
                    }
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
        /// Maps the JSON token type to a C# type name. Any type not handled, such as Null, Guid or
        /// String, falls back to string.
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
                    // Integer maps to int, so a sample value larger than int range would not fit
                    // the generated property.
                    case JTokenType.Integer:
                        type = "int";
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

        public string CustomerType { get; set; }
    }
}
