/*
 * Part of SwaggerEnumFilter: turns one enum value, as written in the OpenAPI document, into
 * "value:description" text by finding the enum field it matches.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using Microsoft.OpenApi.Any;

namespace QuasaRio.Utility.Swagger
{
    public partial class SwaggerEnumFilter
    {
        /// <summary>
        /// 枚举值转为“值:描述”，无Description时用枚举名
        /// </summary>
        /// <param name="type">枚举类型</param>
        /// <param name="value">文档中的枚举值</param>
        /// <returns></returns>
        private static string ConvertToDescription(Type type, IOpenApiAny value)
        {
            foreach (var field in type.GetFields(BindingFlags.Public | BindingFlags.Static))
            {
                // Raw constants are widened to long so any underlying enum type compares against
                // both integer and long schema values.
                var number = Convert.ToInt64(field.GetRawConstantValue());
                var text = value switch
                {
                    OpenApiInteger i when i.Value == number => number.ToString(),
                    OpenApiLong l when l.Value == number => number.ToString(),
                    OpenApiString s when s.Value == field.Name => s.Value,
                    _ => null
                };
                if (text != null)
                {
                    return text + ":" + (field.GetCustomAttribute<DescriptionAttribute>()?.Description ?? field.Name);
                }
            }
            // A value that matches no field gives an empty string.
            return string.Empty;
        }
    }
}
