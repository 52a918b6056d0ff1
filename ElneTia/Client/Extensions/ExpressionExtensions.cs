using System;
using System.Linq.Expressions;
using ElneTia.Extensions;

namespace ElneTia.Client.Extensions
{
    public static class ExpressionExtensions
    {
        /// <summary>
        /// Joins two predicates with AndAlso; a constant true side drops out so the other side is
        /// returned as is.
        /// </summary>
        public static Expression<Func<T, bool>> And<T>(this Expression<Func<T, bool>> left,
            Expression<Func<T, bool>> right)
        {
            if (left.IsConstant(true)) return right;
            if (right.IsConstant(true)) return left;

            // Right is invoked with left's parameter: its own parameter object is another one.
            var result = Expression.Lambda<Func<T, bool>>(Expression.AndAlso(left.Body, Expression.Invoke(right, left.Parameters)), left.Parameters);

            return result;
        }

        /// <summary>
        /// Joins with OrElse; a constant false side is the neutral value and drops out.
        /// </summary>
        public static Expression<Func<T, bool>> Or<T>(this Expression<Func<T, bool>> left,
            Expression<Func<T, bool>> right)
        {
            if (left.IsConstant(false)) return right;
            if (right.IsConstant(false)) return left;

            // Right is invoked with left's parameter, as in And.
            var result = Expression.Lambda<Func<T, bool>>(Expression.OrElse(left.Body, Expression.Invoke(right, left.Parameters)), left.Parameters);

            return result;
        }
    }
}
