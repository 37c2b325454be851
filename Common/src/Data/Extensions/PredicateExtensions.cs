using System;
using System.Collections.Generic;
using System.Linq.Expressions;

namespace Common.Data.Extensions;

/// <summary>
/// Class PredicateExtensions.
/// </summary>
public static class PredicateExtensions
{
    /// <summary>
    /// Expression that represents a conditional AND operation.
    /// </summary>
    /// <typeparam name="T">Type of object to evaluate.</typeparam>
    /// <param name="left">The left expression of the IF statement.</param>
    /// <param name="right">The right expression of the IF statement.</param>
    /// <returns>Expression&lt;Func&lt;T, bool&gt;&gt;.</returns>
    public static Expression<Func<T, bool>> And<T>(this Expression<Func<T, bool>> left, Expression<Func<T, bool>> right)
    {
        return CombineLambdas(left, right, ExpressionType.AndAlso);
    }

    /// <summary>
    /// Begins the specified value.
    /// </summary>
    /// <typeparam name="T">Type of object to evaluate.</typeparam>
    /// <param name="value">if set to <c>true</c> [value].</param>
    /// <returns>Expression&lt;Func&lt;T, bool&gt;&gt;.</returns>
    public static Expression<Func<T, bool>> Begin<T>(bool value = false)
    {
        // Seed for building a predicate in a loop. Its constant body is dropped by the first And
        // or Or, so the seed value never reaches the combined result.
        return value ? parameter => true : parameter => false;
    }

    /// <summary>
    /// Expression that represents a conditional OR operation.
    /// </summary>
    /// <typeparam name="T">Type of object to evaluate.</typeparam>
    /// <param name="left">The left expression of the IF statement.</param>
    /// <param name="right">The right expression of the IF statement.</param>
    /// <returns>Expression&lt;Func&lt;T, bool&gt;&gt;.</returns>
    public static Expression<Func<T, bool>> Or<T>(this Expression<Func<T, bool>> left, Expression<Func<T, bool>> right)
    {
        return CombineLambdas(left, right, ExpressionType.OrElse);
    }

    private static Expression<Func<T, bool>> CombineLambdas<T>(this Expression<Func<T, bool>> left, Expression<Func<T, bool>> right, ExpressionType expressionType)
    {
        // A constant left body is replaced by right whatever its value and whatever the operator,
        // so Begin<T>(false).And(p) yields p.
        if (IsExpressionBodyConstant(left))
        {
            return right;
        }

        // The right lambda's parameter is rewritten to the left's, so both bodies share one
        // parameter and no Invoke node is produced.
        var candidateExpr = left.Parameters[0];
        var visitor = new SubstituteParameterVisitor();
        visitor.Sub[right.Parameters[0]] = candidateExpr;
        // AndAlso and OrElse short-circuit, and the left body is evaluated first.
        var body = Expression.MakeBinary(expressionType, left.Body, visitor.Visit(right.Body));
        return Expression.Lambda<Func<T, bool>>(body, candidateExpr);
    }

    private static bool IsExpressionBodyConstant<T>(Expression<Func<T, bool>> left)
    {
        return left.Body.NodeType == ExpressionType.Constant;
    }

    internal class SubstituteParameterVisitor : ExpressionVisitor
    {
        public Dictionary<Expression?, Expression?> Sub = new();

        protected override Expression? VisitParameter(ParameterExpression node)
        {
            // Parameters that are not in the map are returned unchanged.
            return Sub.TryGetValue(node, out var newValue) ? newValue : node;
        }
    }
}
