/*
 * Appends enum value descriptions to Swagger schema descriptions. Every enum type in the given
 * assemblies is collected. Each schema that lists enum values, and whose key equals an enum type's
 * simple name, gets its values converted and joined onto its description.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.OpenApi.Models;
using Swashbuckle.AspNetCore.SwaggerGen;

namespace QuasaRio.Utility.Swagger
{
    public partial class SwaggerEnumFilter : IDocumentFilter//SwaggerEnumFilter:用于扩展enum类型的解释
    {
        private List<Assembly> AssemblyList = new List<Assembly>();//存储枚举类型映射

        public SwaggerEnumFilter(IEnumerable<Assembly> assemblies)
        {
            if (assemblies != null)
            {
                AssemblyList.AddRange(assemblies);
            }
        }

        public void Apply(OpenApiDocument swaggerDoc, DocumentFilterContext context)
        {
            if (AssemblyList.Count > 0)
            {
                List<Type> enumList = new List<Type>();
                AssemblyList.ForEach(a =>
                {
                    enumList.AddRange(a.GetTypes().Where(p => p.IsEnum).ToList());
                });

                foreach (var item in swaggerDoc.Components.Schemas)
                {
                    if (item.Value.Enum != null && item.Value.Enum.Count > 0)//过滤出来具有枚举类型的实体类
                    {
                        // Matching is by simple name only, so when two enums in different
                        // namespaces share a name, the first one found wins.
                        var etype = enumList.FirstOrDefault(p => p.Name == item.Key);// 获取对应Description里枚举类型的实现
                        if (etype != null)// 进行描述填充
                        {
                            var enums = item.Value.Enum.Select(p => ConvertToDescription(etype, p));
                            // String concatenation treats a null Description as empty, so in that
                            // case the result starts with the dash.
                            item.Value.Description += "-" + string.Join(",", enums);
                        }
                    }
                }
            }
        }
    }
}
