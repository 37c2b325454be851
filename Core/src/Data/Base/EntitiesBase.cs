/*
 * Generic repository that reads and writes one entity type through an EF Core context. Every
 * operation reaches its DbSet by invoking the supplied selector on the shared context, so reads
 * and writes all go through that one context instance. Adds first check that the entity is
 * non-null and valid, then use the exists predicate to refuse duplicates. Updates require the id
 * argument to match the entity's Id, and deletes look the row up by Id first. Every write calls
 * SaveChanges straight away, so each call saves on its own, and list reads sort by a string
 * orderBy before any paging.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using Ardalis.GuardClauses;
using Common.Data;
using Common.Data.Base;
using Common.Data.Extensions;
using Core.Persistence;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;

namespace Core.Data.Base
{
    public abstract class EntitiesBase<TEntity> : IManageEntities<TEntity>
        where TEntity : Entity
    {
        /// <summary>
        /// Shared by every call; the queries, the tracked changes and the saves all go through this
        /// one instance.
        /// </summary>
        private readonly IApplicationDbContext     m_context;
        /// <summary>
        /// Given an entity, builds the query predicate that the exists checks use to decide whether
        /// a matching row is already stored.
        /// </summary>
        private readonly Func<TEntity, Expression<Func<TEntity, bool>>> m_existsPredicate;
        /// <summary>
        /// Picks which DbSet of the context this repository works on; it is invoked on each call
        /// rather than cached.
        /// </summary>
        private readonly Func<IApplicationDbContext, DbSet<TEntity>> m_getDbSet;


        /// <summary>
        /// All three arguments are required: Guard.Against.Null throws on null and otherwise
        /// returns the value, so none of the fields can be null afterwards.
        /// </summary>
        protected EntitiesBase(IApplicationDbContext context, Func<IApplicationDbContext, DbSet<TEntity>> getDbSet, Func<TEntity, Expression<Func<TEntity, bool>>> existsPredicate)
        {
            m_context         = Guard.Against.Null(context);
            m_getDbSet        = Guard.Against.Null(getDbSet);
            m_existsPredicate = Guard.Against.Null(existsPredicate);
        }

        /// <summary>
        /// The checks run in a fixed order: an invalid or null entity throws InvalidEntityException
        /// before any query is made, and a match from the exists predicate throws
        /// DuplicateRecordException before anything is added. The returned entity is the tracked
        /// instance from the entry, and it holds any store-generated values once SaveChanges has
        /// run.
        /// </summary>
        public virtual TEntity Add(TEntity entity)
        {
            if (IsEntityValid(entity))
            {
                if (!Exists(entity))
                {
                    var result = m_getDbSet.Invoke(m_context).Add(entity);
                    m_context.SaveChanges();
                    return result.Entity;
                }
                else
                {
                    throw new DuplicateRecordException();
                }
            }
            else
            {
                throw new InvalidEntityException();
            }
        }

        /// <summary>
        /// Same order of checks as Add, but the query and the save are awaited;
        /// ConfigureAwait(false) means the continuations do not resume on a captured context.
        /// </summary>
        public virtual async Task<TEntity> AddAsync(
                TEntity           entity,
                CancellationToken token = default)
        {
            if (IsEntityValid(entity))
            {
                if (!await ExistsAsync(entity, token).ConfigureAwait(false))
                {
                    EntityEntry<TEntity> result = m_getDbSet.Invoke(m_context).Add(entity);
                    await m_context.SaveChangesAsync(token)
                                   .ConfigureAwait(false);
                    return result.Entity;
                }
                else
                {
                    throw new DuplicateRecordException();
                }
            }
            else
            {
                throw new InvalidEntityException();
            }
        }

        /// <summary>
        /// An id with no matching row is silently ignored. Otherwise the call takes two steps: a
        /// lookup through Get, then a remove and a save.
        /// </summary>
        public virtual void Delete(int id)
        {
            TEntity existingEntity = Get(id);

            if (existingEntity != null)
            {
                m_getDbSet.Invoke(m_context).Remove(existingEntity);
                m_context.SaveChanges();
            }
        }

        /// <summary>
        /// As Delete: a missing row is ignored, and nothing is saved in that case.
        /// </summary>
        public virtual async Task DeleteAsync(
                int               id,
                CancellationToken token = default)
        {
            TEntity existingEntity = await GetAsync(id, token)
                                           .ConfigureAwait(false);

            if (existingEntity != null)
            {
                m_getDbSet.Invoke(m_context).Remove(existingEntity);
                await m_context.SaveChangesAsync(token)
                               .ConfigureAwait(false);
            }
        }

        /// <summary>
        /// The id must equal entity.Id; for example, Update(5, e) where e.Id is 7 throws
        /// InvalidEntityException, as an invalid entity does. The entity is attached and marked
        /// Modified as a whole, so every mapped property is written, not only the changed ones.
        /// </summary>
        public virtual TEntity Update(int id, TEntity entity)
        {
            if (IsEntityUpdateable(id, entity))
            {
                EntityEntry<TEntity> result = AttachAndMarkModified(entity);
                m_context.SaveChanges();
                return result.Entity;
            }
            else
            {
                throw new InvalidEntityException();
            }
        }

        public virtual async Task<TEntity> UpdateAsync(
                int               id,
                TEntity           entity,
                CancellationToken token = default)
        {
            if (IsEntityUpdateable(id, entity))
            {
                EntityEntry<TEntity> result = AttachAndMarkModified(entity);
                await m_context.SaveChangesAsync(token)
                               .ConfigureAwait(false);
                return result.Entity;
            }
            else
            {
                throw new InvalidEntityException();
            }
        }

        /// <summary>
        /// Sorts the whole table by orderBy and loads it into a list in one query.
        /// </summary>
        public virtual IEnumerable<TEntity> All(string orderBy)
        {
            return GetQueryable()
                   .OrderBy(orderBy)
                   .ToList();
        }

        public virtual async Task<IEnumerable<TEntity>> AllAsync(
                string            orderBy,
                CancellationToken token = default)
        {
            return await GetQueryable()
                         .OrderBy(orderBy)
                         .ToListAsync(token)
                         .ConfigureAwait(false);
        }

        /// <summary>
        /// Runs a COUNT against the set; no rows are loaded.
        /// </summary>
        public virtual int Count()
        {
            return GetQueryable()
                .Count();
        }

        public int Count(Expression<Func<TEntity, bool>> predicate)
        {
            return GetQueryable()
                .Count(predicate);
        }

        public virtual Task<int> CountAsync(CancellationToken token = default)
        {
            return GetQueryable()
                .CountAsync(token);
        }

        public virtual Task<int> CountAsync(
                Expression<Func<TEntity, bool>> predicate,
                CancellationToken token = default)
        {
            return GetQueryable()
                .CountAsync(predicate, token);
        }

        /// <summary>
        /// No null check here; Add calls this only after IsEntityValid has already rejected null.
        /// </summary>
        public virtual bool Exists(TEntity entity)
        {
            return GetQueryable()
                .Any(m_existsPredicate.Invoke(entity));
        }

        /// <summary>
        /// Unlike Exists, a null entity is rejected here with ArgumentNullException before the
        /// predicate is built.
        /// </summary>
        public virtual Task<bool> ExistsAsync(TEntity entity, CancellationToken token = default)
        {
            if (entity == null)
            {
                throw new ArgumentNullException(nameof(entity));
            }

            return GetQueryable()
                .AnyAsync(m_existsPredicate.Invoke(entity), token);
        }

        public virtual IEnumerable<TEntity> Find(Expression<Func<TEntity, bool>> predicate, string orderBy)
        {
            return GetQueryable()
                   .Where(predicate)
                   .OrderBy(orderBy)
                   .ToList();
        }

        public virtual async Task<IEnumerable<TEntity>> FindAsync(
                Expression<Func<TEntity, bool>> predicate,
                string                          orderBy,
                CancellationToken               token = default)
        {
            return await GetQueryable()
                         .Where(predicate)
                         .OrderBy(orderBy)
                         .ToListAsync(token)
                         .ConfigureAwait(false);
        }

        /// <summary>
        /// Returns null when no row has the Id; Delete relies on that to skip missing rows.
        /// </summary>
        public virtual TEntity Get(int id)
        {
            return GetQueryable()
                    .FirstOrDefault(
                         x => x.Id == id
                     );
        }

        /// <summary>
        /// The ! only silences the nullable warning; the task can still yield null, and DeleteAsync
        /// checks for it.
        /// </summary>
        public virtual Task<TEntity> GetAsync(int id, CancellationToken token = default)
        {
            return GetQueryable()
                .FirstOrDefaultAsync(
                     x => x.Id == id
                   , cancellationToken: token
                 )!;
        }

        /// <summary>
        /// Ordering is applied before Skip and Take, so a page is cut from the sorted sequence; for
        /// example, skip 20 with pageSize 10 returns items 21 to 30. Pages stay consistent between
        /// calls only if orderBy gives a unique order.
        /// </summary>
        public virtual IEnumerable<TEntity> PagedAll(int skip, int pageSize, string orderBy)
        {
            return GetQueryable()
                   .OrderBy(orderBy)
                   .Skip(skip)
                   .Take(pageSize)
                   .ToList();
        }

        public virtual async Task<IEnumerable<TEntity>> PagedAllAsync(
                int               skip,
                int               pageSize,
                string            orderBy,
                CancellationToken token = default)
        {
            return await GetQueryable()
                         .OrderBy(orderBy)
                         .Skip(skip)
                         .Take(pageSize)
                         .ToListAsync(token)
                         .ConfigureAwait(false);
        }

        /// <summary>
        /// Filters first, then sorts and pages, so skip counts only the rows that match the
        /// predicate.
        /// </summary>
        public virtual IEnumerable<TEntity> PagedFind(Expression<Func<TEntity, bool>> predicate, int skip, int pageSize, string orderBy)
        {
            return GetQueryable()
                   .Where(predicate)
                   .OrderBy(orderBy)
                   .Skip(skip)
                   .Take(pageSize)
                   .ToList();
        }

        public virtual async Task<IEnumerable<TEntity>> PagedFindAsync(
                Expression<Func<TEntity, bool>> predicate,
                int                             skip,
                int                             pageSize,
                string                          orderBy,
                CancellationToken               token = default)
        {
            return await GetQueryable()
                         .Where(predicate)
                         .OrderBy(orderBy)
                         .Skip(skip)
                         .Take(pageSize)
                         .ToListAsync(token)
                         .ConfigureAwait(false);
        }

        /// <summary>
        /// Attach starts tracking the detached entity, and setting Modified makes SaveChanges issue
        /// an update for all its properties. If the context already tracks another instance with
        /// the same key, EF Core throws here.
        /// </summary>
        private EntityEntry<TEntity> AttachAndMarkModified(TEntity entity)
        {
            var result = m_getDbSet.Invoke(m_context).Attach(entity);
            result.State = EntityState.Modified;
            return result;
        }

        /// <summary>
        /// Returns the DbSet itself, so every query built on it runs in the database when it is
        /// materialized.
        /// </summary>
        private IQueryable<TEntity> GetQueryable()
        {
            return m_getDbSet.Invoke(m_context);
        }

        /// <summary>
        /// Validity is checked before the ids are compared, so entity.Id is never read on a null
        /// entity.
        /// </summary>
        private static bool IsEntityUpdateable(int id, TEntity entity)
        {
            return IsEntityValid(entity) && id == entity.Id;
        }

        /// <summary>
        /// The &amp;&amp; short-circuits, so IsValid is never called on null, and a null entity
        /// counts as invalid.
        /// </summary>
        private static bool IsEntityValid(TEntity entity)
        {
            return entity != null && entity.IsValid();
        }
    }
}
