/*
 * Provides extension helpers that reshape in-memory lists and queryables. A comma-separated sort
 * string is turned at runtime into a chain of Queryable OrderBy and ThenBy calls built from
 * expression trees. Flat records are nested into trees by matching each item's parent property, as
 * text, against a key value, then recursing with each matched item's own key. One tree variant
 * reads reflected properties and another works on a JSON copy. The rest split lists into
 * fixed-size blocks, take one page while reporting the total, drop listed strings and wrap a page
 * into PageResult.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Dynamic;
using System.Linq;
using System.Linq.Expressions;
using Newtonsoft.Json.Linq;
using QuasaRio.Utility.CommonModels;
using QuasaRio.Utility.Helpers;

namespace QuasaRio.Utility.Extensions {
  /// <summary>
  /// 对列表类型的一组方法
  /// </summary>
  public static class ListExtension {
    /// <summary>
    /// 排序
    /// </summary>
    /// <param name="q"></param>
    /// <param name="condition">排序规则(比如:Name asc,Age desc)</param>
    /// <returns></returns>
    public static IOrderedQueryable<T> OrderBy<T>(this IQueryable<T> q, string condition) {
      // Each entry must read "Property direction" with one space between; empty entries from
      // trailing or doubled commas are dropped, so "Name asc,Age desc" yields two entries.
      string[] conditions = condition.Split(",", StringSplitOptions.RemoveEmptyEntries);
      if (conditions.Length == 0) return (IOrderedQueryable<T>)q;

      IOrderedQueryable<T> Result = null;

      for (int i = 0; i < conditions.Length; i++) {
        string[] condtion = conditions[i].Split(" ");

        string Propery = condtion[0];
        string SortDirection = condtion[1];

        ParameterExpression parameter = Expression.Parameter(typeof(T), "p");
        // Builds the key selector p => p.Property; Expression.Property throws ArgumentException
        // when T has no property of that name.
        LambdaExpression lambda = Expression.Lambda(Expression.Property(parameter, Propery), parameter);

        string MethodName = "";
        // Only the first key may use OrderBy or OrderByDescending, and later keys must use the
        // ThenBy variants on the already ordered expression; any direction other than "asc" in any
        // casing sorts descending.
        if (i == 0) {
          //ASC 升序 OrderBy
          //DESC 倒序

          MethodName = SortDirection.ToLower() == "asc" ? "OrderBy" : "OrderByDescending";
        } else {
          //ASC 升序 ThenBy
          //DESC 倒序 ThenByDescending
          MethodName = SortDirection.ToLower() == "asc" ? "ThenBy" : "ThenByDescending";
        }

        // Generic arguments for the Queryable method are the element type and the key type from
        // the lambda body, for example T and int for an int Age property.
        Type[] types = new Type[] { q.ElementType, lambda.Body.Type };

        // Later keys wrap the previous Result expression rather than the source, so the keys
        // accumulate in the order they were written.
        MethodCallExpression mce =
           i == 0 ?
          Expression.Call(typeof(Queryable), MethodName, types, q.Expression, lambda) :
          Expression.Call(typeof(Queryable), MethodName, types, Result.Expression, lambda);

        // For "Name asc,Age desc" the final expression is q.OrderBy(p =>
        // p.Name).ThenByDescending(p => p.Age); a single key returns straight away.
        if (conditions.Length == 1) {
          return q.Provider.CreateQuery<T>(mce) as IOrderedQueryable<T>;
        } else {
          Result = i == 0 ?
             q.Provider.CreateQuery<T>(mce) as IOrderedQueryable<T> :
            Result.Provider.CreateQuery<T>(mce) as IOrderedQueryable<T>;
        }
      }

      return Result;
    }

    /// <summary>
    /// List转据结构组合
    /// </summary>
    /// <returns></returns>
    public static List<dynamic> ToTree<T>(this List<T> Source, string Field, string PField, object DefaultTopVal, string SubKey = "Children") {
      // Items whose PField equals DefaultTopVal as text are copied into ExpandoObjects holding all
      // their public properties, and null on either side compares as the empty string. With Id and
      // ParentId and top value 0, items with ParentId 0 become roots, and each root's children are
      // the items whose ParentId equals that root's Id.
      List<dynamic> Data = new List<dynamic>();

      foreach (T _T in Source) {
        var PropertyVal = _T.GetType().GetProperty(PField);

        if (PropertyVal != null) {
          string _PVal = PropertyVal.GetValue(_T) == null ? "" : PropertyVal.GetValue(_T).ToString();
          string _DefVal = DefaultTopVal == null ? "" : DefaultTopVal.ToString();

          if (_PVal == _DefVal) {
            dynamic TV = new ExpandoObject();

            IDictionary<String, object> TempVal = (IDictionary<String, object>)TV;

            foreach (var _Property in _T.GetType().GetProperties()) {
              TempVal.Add(_Property.Name, _Property.GetValue(_T));
            }

            var Prop = _T.GetType().GetProperty(Field);

            if (Prop != null) {
              // When Field exists, SubKey is always added, holding an empty list for a leaf.
              TempVal.Add(SubKey, ToTree<T>(Source, Field, PField, Prop.GetValue(_T), SubKey));
            }

            Data.Add(TempVal);
          }
        } else {
          // Every item must expose PField, and the first item without it aborts the whole
          // conversion.
          throw new Exception("必须提供对象中所包含的字段");
        }
      }

      return Data;
    }

    /// <summary>
    /// List转据结构组合
    /// </summary>
    /// <returns></returns>
    public static object ToTree(this object data, string Field, string PField, object DefaultTopVal, string SubKey = "Children") {
      // Same tree building on a JSON copy: data is serialized and parsed as a JArray on every
      // recursion, and DefaultTopVal must be non-null because ToString is called on it.
      List<object> Data = new List<object>();

      foreach (var _T in data.ToJsonString().ParseToJson<JArray>()) {
        if (_T.Value<string>(PField) == DefaultTopVal.ToString()) {
          var TempVal = _T.AddProperty(SubKey, data.ToTree(Field, PField, _T.Value<object>(Field), SubKey));

          Data.Add(TempVal);
        }
      }

      return Data;
    }

    /// <summary>
    /// List转据结构组合
    /// </summary>
    /// <returns></returns>
    public static List<dynamic> GetNodes<T>(this List<T> Source, string Field, string PField, object FieldValue) {
      // Returns a flat list in which each item whose PField matches FieldValue is followed by its
      // descendants, built by ToTree under the "Children" key.
      List<dynamic> Data = new List<dynamic>();

      foreach (T _T in Source) {
        var PropertyVal = _T.GetType().GetProperty(PField);

        if (PropertyVal != null) {
          var tPropVal = PropertyVal.GetValue(_T) == null ? "" : PropertyVal.GetValue(_T).ToString();
          var tFldVal = FieldValue == null ? "" : FieldValue.ToString();

          if (tPropVal == tFldVal) {
            dynamic TV = new ExpandoObject();

            IDictionary<String, object> TempVal = (IDictionary<String, object>)TV;

            foreach (var _Property in _T.GetType().GetProperties()) {
              TempVal.Add(_Property.Name, _Property.GetValue(_T));
            }

            Data.Add(TempVal);

            var Prop = _T.GetType().GetProperty(Field);

            if (Prop != null) {
              Data.AddRange(
                ToTree<T>(Source, Field, PField, Prop.GetValue(_T), "Children")
              );
            }

          }
        } else {
          throw new Exception("必须提供对象中所包含的字段");
        }
      }

      return Data;
    }

    /// <summary>
    /// 类型转换
    /// </summary>
    /// <returns></returns>
    public static List<T> ToType<T>(this List<object> Source) {
      // A plain cast does no conversion, so a boxed int cannot become a long and a mismatch throws
      // InvalidCastException.
      return Source.Select(p => {
        return (T)p;
      }).ToList();
    }

    /// <summary>
    /// 集合排除指定项
    /// </summary>
    /// <param name="Source"></param>
    /// <param name="Value">排除值</param>
    /// <returns></returns>
    public static List<string> Exclude(this List<string> Source, params string[] Value) {
      // A null source yields an empty list, and the result is always a new list, so Source itself
      // is not modified.
      Source = Source == null ? new List<string>() : Source;

      var Res = new List<string>();

      foreach (string V in Source) {
        // Matching uses default ordinal string equality, which is case-sensitive, and repeated
        // values that are not excluded are all kept.
        if (!Value.Contains<string>(V)) {
          Res.Add(V);
        }
      }

      return Res;
    }

    /// <summary>
    /// DataTable集合转换为动态列表
    /// </summary>
    /// <param name="Source">数据源</param>
    /// <param name="Reverse">是否键值交换</param>
    /// <param name="FilterField">过滤字段选择</param>
    /// <returns></returns>
    public static dynamic? ToMapNewArry(this object Source, bool Reverse = false, params string[] FilterField) {
      // Converts the source to a DataTable and passes the swap flag and field filter on unchanged.
      DataTable dataTable = DataTableHelper.ToDataTable(Source);

      return dataTable.ToDynamicList(Reverse, FilterField);
    }

    /// <summary>
    /// DataTable集合转换为动态列表
    /// </summary>
    /// <param name="Source">数据源</param>
    /// <param name="Reverse">是否键值交换</param>
    /// <param name="FilterField">过滤字段选择</param>
    /// <param name="MapEnum">枚举映射</param>
    /// <returns></returns>
    public static dynamic? ToMapNewArry(this object Source, bool Reverse = false, string[] FilterField = null, Dictionary<string, Type> MapEnum = null) {
      // Same path as the overload above, and it also forwards the enum type map.
      DataTable dataTable = DataTableHelper.ToDataTable(Source);
      return dataTable.ToDynamicList(Reverse, FilterField, MapEnum);
    }

    /// <summary>
    /// 分页
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="ListObj"></param>
    /// <param name="BlockSize"></param>
    /// <returns></returns>
    public static List<List<T>> Split<T>(this List<T> ListObj, int BlockSize) {
      List<List<T>> ListGroup = new List<List<T>>();

      if (ListObj != null && BlockSize > 0) {
        // The block count is Count divided by BlockSize, rounded up: 25 items with BlockSize 10
        // give blocks of 10, 10 and 5. A null list or a non-positive size returns an empty list.
        int TotalCr = (ListObj.Count / BlockSize);

        if (ListObj.Count % BlockSize > 0) {
          TotalCr += 1;
        }

        for (int i = 0; i < TotalCr; i++) {
          ListGroup.Add(ListObj.Skip(i * BlockSize).Take(BlockSize).ToList());
        }
      }

      return ListGroup;
    }

    /// <summary>
    /// 分页
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="list"></param>
    /// <param name="PageIndex"></param>
    /// <param name="PageSize"></param>
    /// <param name="Total"></param>
    /// <returns></returns>
    public static List<T> Pageing<T>(this IQueryable<T> list, int PageIndex, int PageSize, out int Total) {
      // Total counts the whole query before paging, so counting runs as its own query against the
      // source.
      Total = list.Count();

      // PageIndex is 1-based: PageIndex 3 with PageSize 10 skips 20 items and returns items 21 to
      // 30.
      return list.Skip(PageSize * (PageIndex - 1)).Take(PageSize).ToList();
    }

    /// <summary>
    /// 分页
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="list"></param>
    /// <param name="PageIndex"></param>
    /// <param name="PageSize"></param>
    /// <param name="Total"></param>
    /// <returns></returns>
    public static List<T> Pageing<T>(this IEnumerable<T> list, int PageIndex, int PageSize, out int Total) {
      // The sequence is enumerated twice, once for the count and once for the page.
      Total = list.Count();

      return list.Skip(PageSize * (PageIndex - 1)).Take(PageSize).ToList();
    }

    /// <summary>
    /// 分页转换
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="list"></param>
    /// <param name="PageIndex"></param>
    /// <param name="PageSize"></param>
    /// <param name="Total"></param>
    /// <returns></returns>
    public static PageResult<T>  ToPageResult<T>(this IEnumerable<T> list, int PageIndex, int PageSize, long Total) {
      // Rows keeps the given sequence without materializing it, and Total comes from the caller
      // rather than from the rows.
      return new PageResult<T>() {
        PageIndex=PageIndex,
        PageSize=PageSize,
        Rows=list,
        Total=Total
      };
    }
  }
}
