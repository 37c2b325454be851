/*
 * Sorts a queryable by a property named at run time. Each method builds the lambda x => x.Property
 * as an expression tree and calls the matching generic Queryable method through reflection, so the
 * sort stays part of the query a provider translates. An empty or unmatched name falls back to
 * ordering by the element itself.
 */
using System;
using System.Linq;
using System.Linq.Expressions;

namespace Common.Data.Extensions;

/// <summary>
/// Class LinqExtensions.
/// </summary>
public static class LinqExtensions
{
    /// <summary>
    /// Orders the by.
    /// </summary>
    /// <typeparam name="TSource">Source of type.</typeparam>
    /// <param name="query">The query.</param>
    /// <param name="propertyName">Name of the property.</param>
    /// <returns>IOrderedQueryable&lt;TSource&gt;.</returns>
    public static IOrderedQueryable<TSource> OrderBy<TSource>(this IQueryable<TSource> query, string propertyName)
    {
        // Null or empty names skip reflection and order by the element.
        if (string.IsNullOrEmpty(propertyName))
        {
            return query.OrderBy(_ => _);
        }

        var entityType = typeof(TSource);

        // GetProperty matches the name case-sensitively, so for a property Name the string "name"
        // returns null.
        var property = entityType.GetProperty(propertyName);
        if (property == null)
        {
            return query.OrderBy(_ => _);
        }

        var parameter = Expression.Parameter(entityType, "x");
        var propertyAccess = Expression.Property(parameter, propertyName);
        var keySelector = Expression.Lambda(propertyAccess, parameter);

        // Takes the two-parameter overload, the one without an IComparer, and closes it over the
        // element and key types; a string Name on Product gives OrderBy<Product, string>.
        var orderByExpression = typeof(Queryable).GetMethods()
            .Where(m => m.Name == "OrderBy" && m.IsGenericMethodDefinition)
            .Where(m => m.GetParameters().Length == 2)
            .Single().MakeGenericMethod(new[] { entityType, property.PropertyType });

        // The method is static, so the first argument to Invoke is ignored; Invoke returns object,
        // hence the cast back.
        return (IOrderedQueryable<TSource>)orderByExpression.Invoke(orderByExpression, new object[] { query, keySelector });
    }

    /// <summary>
    /// Orders the by descending.
    /// </summary>
    /// <typeparam name="TSource">Source of type.</typeparam>
    /// <param name="query">The query.</param>
    /// <param name="propertyName">Name of the property.</param>
    /// <returns>IOrderedQueryable&lt;TSource&gt;.</returns>
    public static IOrderedQueryable<TSource> OrderByDescending<TSource>(this IQueryable<TSource> query, string propertyName)
    {
        if (string.IsNullOrEmpty(propertyName))
        {
            return query.OrderBy(_ => _);
        }

        var entityType = typeof(TSource);

        var property = entityType.GetProperty(propertyName);
        if (property == null)
        {
            return query.OrderBy(_ => _);
        }

        var parameter = Expression.Parameter(entityType, "x");
        var propertyAccess = Expression.Property(parameter, propertyName);
        var keySelector = Expression.Lambda(propertyAccess, parameter);

        // Same lookup as above, for the descending overload.
        var orderByExpression = typeof(Queryable).GetMethods()
            .Where(m => m.Name == "OrderByDescending" && m.IsGenericMethodDefinition)
            .Where(m => m.GetParameters().Length == 2)
            .Single().MakeGenericMethod(new[] { entityType, property.PropertyType });

        return (IOrderedQueryable<TSource>)orderByExpression.Invoke(orderByExpression, new object[] { query, keySelector });
    }
}
