/*
 * Declares add, delete and update operations for one entity type, each with an Async twin taking
 * an optional CancellationToken; delete and update identify the entity by Int32 id.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Common.Data;

public interface IManageEntities<TEntity> {
    TEntity Add(TEntity entity);
    Task<TEntity> AddAsync(TEntity entity, CancellationToken token = default);

    void Delete(Int32 id);
    Task DeleteAsync(Int32 id, CancellationToken token = default);

    TEntity Update(Int32 id, TEntity entity);
    Task<TEntity> UpdateAsync(Int32 id, TEntity entity, CancellationToken token = default);
}
