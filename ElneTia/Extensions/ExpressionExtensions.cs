/*
 * Combines boolean predicate expressions and extracts member chains and reflection members from
 * lambdas. AndInvoke and OrInvoke use IsConstant to drop neutral constant operands, and they
 * splice the right lambda into the left by invoking it with the left's parameters. GetMemberPath,
 * ToMemberInfo and its casting wrappers go through ToMemberExpression, which unwraps one unary
 * node such as a boxing conversion. GetMemberInfoPath does not unwrap.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace ElneTia.Extensions
{
    public static class ExpressionExtensions
    {
        public static Expression<Func<T, bool>> AndInvoke<T>(this Expression<Func<T, bool>> left, Expression<Func<T, bool>> right)
        {
            // A constant-true right side adds nothing to an AND. A constant-true left side is
            // replaced by the invoked right. For x => true AndInvoke x => x.A, the result is x =>
            // Invoke(right, x).
            if (IsConstant(right, true)) return left;
            var invokedRight = Expression.Invoke(right, left.Parameters.Cast<Expression>());
            var expressionBody = !IsConstant(left, true) ? Expression.AndAlso(left.Body, invokedRight) : (Expression)invokedRight;
            return Expression.Lambda<Func<T, bool>>(expressionBody, left.Parameters);
        }

        /// <summary>
        /// Walks the chain from the outermost member inward and reverses the names, so x =&gt;
        /// x.A.B gives "A.B". A unary wrapper at any level, such as a boxing conversion, is stepped
        /// through.
        /// </summary>
        public static String GetMemberPath<S, T>(this Expression<Func<S, T>> expression)
        {
            MemberExpression memberExpression = expression.Body.ToMemberExpression();
            var memberExpressions = new List<MemberExpression>();

            while (memberExpression != null)
            {
                memberExpressions.Add(memberExpression);
                memberExpression = memberExpression.Expression.ToMemberExpression();
            }

            return String.Join(".", memberExpressions.Select(e => e.Member.Name).Reverse().ToArray());
        }

        public static FieldInfo[] GetFieldInfoPath<S, T>(this Expression<Func<S, T>> expression)
        {
            return GetMemberInfoPath<S, T>(expression).Cast<FieldInfo>().ToArray();
        }

        /// <summary>
        /// Stops at the first node that is not a MemberExpression, so a body wrapped in a
        /// conversion gives an empty array. The Cast in the Field and Property wrappers throws if
        /// any member in the chain is of the other kind.
        /// </summary>
        public static MemberInfo[] GetMemberInfoPath<S, T>(this Expression<Func<S, T>> expression)
        {
            MemberExpression memberExpression = expression.Body as MemberExpression;
            var memberExpressions = new List<MemberExpression>();

            while (memberExpression != null)
            {
                memberExpressions.Add(memberExpression);
                memberExpression = memberExpression.Expression as MemberExpression;
            }

            return memberExpressions.Select(e => e.Member).Reverse().ToArray();
        }

        public static PropertyInfo[] GetPropertyInfoPath<S, T>(this Expression<Func<S, T>> expression)
        {
            return GetMemberInfoPath<S, T>(expression).Cast<PropertyInfo>().ToArray();
        }

        /// <summary>
        /// value is boxed and compared with object.Equals, so IsConstant(e, true) matches only a
        /// body that is the constant true.
        /// </summary>
        public static bool IsConstant<T>(this LambdaExpression expression, T value)
        {
            var constantExpression = expression.Body as ConstantExpression;
            return constantExpression != null && Equals(constantExpression.Value, value);

        }

        public static Expression<Func<T, bool>> OrInvoke<T>(this Expression<Func<T, bool>> left, Expression<Func<T, bool>> right)
        {
            // Mirror of AndInvoke: false is the neutral operand for OR, so a constant-false side
            // is dropped.
            if (IsConstant(right, false)) return left;
            var invokedRight = Expression.Invoke(right, left.Parameters.Cast<Expression>());
            var expressionBody = !IsConstant(left, false) ? Expression.OrElse(left.Body, invokedRight) : (Expression)invokedRight;
            return Expression.Lambda<Func<T, bool>>(expressionBody, left.Parameters);
        }

        public static FieldInfo ToFieldInfo<TMapping, TReturn>(this Expression<Func<TMapping, TReturn>> expression)
        {
            return (FieldInfo)expression.ToMemberInfo();
        }

        private static MemberExpression ToMemberExpression(this Expression expression)
        {
            UnaryExpression unary = expression as UnaryExpression;

            if (unary != null)
            {
                expression = unary.Operand;
            }

            return expression as MemberExpression;
        }

        /// <summary>
        /// Returns null when the body, after one unary unwrap, is not a member access. ToFieldInfo
        /// and ToPropertyInfo pass that null through their casts.
        /// </summary>
        public static MemberInfo ToMemberInfo<TMapping, TReturn>(this Expression<Func<TMapping, TReturn>> expression)
        {
            MemberExpression memberExpression = expression.Body.ToMemberExpression();
            return memberExpression == null ? null : memberExpression.Member;
        }

        public static PropertyInfo ToPropertyInfo<TMapping, TReturn>(this Expression<Func<TMapping, TReturn>> expression)
        {
            return (PropertyInfo)expression.ToMemberInfo();
        }
    }
}
