/*
 * Declares read operations for one entity type: listing, counting, existence checks, lookup by id,
 * filtering and paging. Each synchronous member has an Async twin taking an optional
 * CancellationToken, so the two sets stay parallel.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;

namespace Common.Data;

public interface IQueryEntities<TEntity> {
    IEnumerable<TEntity> All(String orderBy);
    Task<IEnumerable<TEntity>> AllAsync(String orderBy, CancellationToken token = default);

    Int32 Count();
    /// <summary>
    /// Predicates are expression trees rather than delegates, so an implementation can inspect or
    /// translate them instead of only invoking them.
    /// </summary>
    Int32 Count(Expression<Func<TEntity, Boolean>> predicate);
    Task<Int32> CountAsync(CancellationToken token = default);
    Task<Int32> CountAsync(Expression<Func<TEntity, Boolean>> predicate, CancellationToken token = default);

    Boolean Exists(TEntity entity);
    Task<Boolean> ExistsAsync(TEntity entity, CancellationToken token = default);

    /// <summary>
    /// Listing members take orderBy as a String, so the sort is named by text rather than by an
    /// expression.
    /// </summary>
    IEnumerable<TEntity> Find(Expression<Func<TEntity, Boolean>> predicate, String orderBy);
    Task<IEnumerable<TEntity>> FindAsync(Expression<Func<TEntity, Boolean>> predicate, String orderBy,
        CancellationToken token = default);

    TEntity Get(Int32 id);
    Task<TEntity> GetAsync(Int32 id, CancellationToken token = default);

    IEnumerable<TEntity> PagedAll(Int32 skip, Int32 pageSize, String orderBy);
    Task<IEnumerable<TEntity>> PagedAllAsync(Int32 skip, Int32 pageSize, String orderBy,
        CancellationToken token = default);

    /// <summary>
    /// PagedFind combines Find's predicate and orderBy with the skip and pageSize arguments of
    /// PagedAll.
    /// </summary>
    IEnumerable<TEntity> PagedFind(Expression<Func<TEntity, Boolean>> predicate, Int32 skip, Int32 pageSize,
        String orderBy);
    Task<IEnumerable<TEntity>> PagedFindAsync(Expression<Func<TEntity, Boolean>> predicate, Int32 skip,
        Int32 pageSize, String orderBy, CancellationToken token = default);
}
