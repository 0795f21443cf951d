/*
 * IsBulitinType is true for object and for any type whose TypeCode is not Object, such as int,
 * string, DateTime or an enum; IsNullable is true only for Nullable<T>.
 */
namespace QuasaRio.Utility.Extensions;

public static class TypeExtension
{
    /// <summary>
    ///     是否为内建类型
    /// </summary>
    /// <param name="type">类型</param>
    /// <returns>是内建类型或字符串</returns>
    public static bool IsBulitinType(this Type type) => type == typeof(object) ? true : Type.GetTypeCode(type) != TypeCode.Object ;

    /// <summary>
    ///     是否Nullable类型
    /// </summary>
    public static bool IsNullable(this Type type)
    {
        if (type == null)
            throw new ArgumentNullException(nameof(type));

        // int? gives true; int and List<int> give false.
        return type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Nullable<>);
    }
}
