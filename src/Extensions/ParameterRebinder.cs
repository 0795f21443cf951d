/*
 * Rewrites an expression tree, swapping each parameter found in the map for its mapped parameter.
 * This lets the body of one lambda be reused with another lambda's parameter objects.
 */
using System.Collections.Generic;
using System.Linq.Expressions;

namespace QuasaRio.Utility.Extensions
{
    /// <summary>
    /// 替换表达式中的参数
    /// </summary>
    public class ParameterRebinder : ExpressionVisitor
    {
        private readonly Dictionary<ParameterExpression, ParameterExpression> map;

        public ParameterRebinder(Dictionary<ParameterExpression, ParameterExpression> map)
        {
            this.map = map;
        }

        public static Expression ReplaceParameters(Dictionary<ParameterExpression, ParameterExpression> map, Expression exp)
        {
            return new ParameterRebinder(map).Visit(exp);
        }

        protected override Expression VisitParameter(ParameterExpression p)
        {
            // Matching is by reference, so a same-named parameter from another lambda is not
            // replaced; unmapped parameters are kept.
            if (map.TryGetValue(p, out ParameterExpression replacement))
            {
                p = replacement;
            }
            return base.VisitParameter(p);
        }
    }
}
