/*
 * LINQ helpers: one merges two lambdas of the same delegate type into a single lambda over the
 * first one's parameters, and the other keeps the first element for each key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace QuasaRio.Utility.Extensions
{
    public static class ExpressionExtention
    {
        public static Expression<T> Compose<T>(this Expression<T> first, Expression<T> second, Func<Expression, Expression, Expression> merge)
        {
            // 将后一个表达式的参数替换为前一个表达式的参数
            var map = first.Parameters.Select((f, i) => new { f, s = second.Parameters[i] })
                                      .ToDictionary(p => p.s, p => p.f);
            // Parameters are paired by position, so second needs at least as many parameters as
            // first.
            var secondBody = ParameterRebinder.ReplaceParameters(map, second.Body);
            // merge gets both bodies; for example, Expression.AndAlso joins two predicates into
            // one.
            return Expression.Lambda<T>(merge(first.Body, secondBody), first.Parameters);
        }

        public static IEnumerable<TSource> DistinctBy<TSource, TKey>(this IEnumerable<TSource> source, Func<TSource, TKey> keySelector)
        {
            HashSet<TKey> seenKeys = new HashSet<TKey>();
            foreach (TSource element in source)
            {
                // HashSet.Add returns false for a key already seen, so later duplicates are
                // dropped. Filtering is lazy and uses the key type's default equality.
                if (seenKeys.Add(keySelector(element)))
                {
                    yield return element;
                }
            }
        }
    }
}
