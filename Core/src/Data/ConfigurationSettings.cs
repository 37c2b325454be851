/*
 * Stores and reads ConfigurationSetting rows through the application database context given to the
 * constructor, with a synchronous and an asynchronous form of each operation. Add and Update
 * reject null or invalid entities, and Add also rejects a duplicate Data value, before the set is
 * changed. Add, Update and Delete each save at once. Reads query the ConfigurationSettings set
 * directly, and the paged queries sort by a column name string before skipping and taking.
 */
using Ardalis.GuardClauses;
using Common.Data;
using Common.Data.Extensions;
using Core.Persistence;
using Data;
using Microsoft.EntityFrameworkCore;
using System.Linq.Expressions;

namespace Core.Data;

public class ConfigurationSettings : IConfigurationSettings
{
    #region Fields

    /// <summary>
    /// This context is the class's only state; every query and save in the class goes through it.
    /// </summary>
    private readonly IApplicationDbContext m_context;

    #endregion

    public ConfigurationSettings(IApplicationDbContext context)
    {
        // Fails fast on a null context so later calls never dereference null.
        Guard.Against.Null(context);

        m_context = context;
    }

    #region IConfigurationSettings Members

    public ConfigurationSetting Add(ConfigurationSetting entity)
    {
        // A null or invalid entity throws InvalidEntityException rather than a guard exception.
        // The duplicate query runs only after this check, so invalid input costs no database round
        // trip.
        if (entity is not null && entity.IsValid())
        {
            if (!Exists(entity))
            {
                // The entry returned by Add is kept so the same tracked instance can be returned,
                // with any store-generated key filled in by SaveChanges.
                var res = m_context.ConfigurationSettings.Add(entity);
                m_context.SaveChanges();

                return res.Entity;
            }
            else
                throw new DuplicateRecordException();
        }
        else
            throw new InvalidEntityException();
    }

    public async Task<ConfigurationSetting> AddAsync(ConfigurationSetting entity, CancellationToken token = default)
    {
        if (entity is not null && entity.IsValid())
        {
            // Same order as Add: validation, then the duplicate query, then add and save, each
            // awaited without resuming on the caller's context.
            if (!await ExistsAsync(entity, token).ConfigureAwait(false))
            {
                var res = m_context.ConfigurationSettings.Add(entity);
                await m_context.SaveChangesAsync(token).ConfigureAwait(false);

                return res.Entity;
            }
            else
                throw new DuplicateRecordException();
        }
        else
            throw new InvalidEntityException();
    }

    /// <summary>
    /// Returns every row in the order the store yields it; the orderBy argument is not applied
    /// here.
    /// </summary>
    public IEnumerable<ConfigurationSetting> All(string orderBy)
        => m_context.ConfigurationSettings.ToList();

    public async Task<IEnumerable<ConfigurationSetting>> AllAsync(string orderBy, CancellationToken token = default)
        => await m_context.ConfigurationSettings.ToListAsync(token).ConfigureAwait(false);

    public int Count() => m_context.ConfigurationSettings.Count();

    public int Count(Expression<Func<ConfigurationSetting, bool>> predicate)
    {
        Guard.Against.Null(predicate);

        // Calling Where before Count lets the predicate be translated into the database query
        // instead of counting in memory.
        return m_context.ConfigurationSettings.Where(predicate).Count();
    }

    public Task<int> CountAsync(CancellationToken token = default) => m_context.ConfigurationSettings.CountAsync(token);

    public Task<int> CountAsync(Expression<Func<ConfigurationSetting, bool>> predicate, CancellationToken token = default)
    {
        Guard.Against.Null(predicate);

        return m_context.ConfigurationSettings.Where(predicate).CountAsync(token);
    }

    /// <summary>
    /// Loads every row into a list and takes its last element, or null when the set is empty. With
    /// no ordering, which row comes last depends on the order the store returns.
    /// </summary>
    public async Task<ConfigurationSetting> LastAsync(CancellationToken token = default)
        => (await AllAsync("", token).ConfigureAwait(false)).LastOrDefault();

    public void Delete(int id)
    {
        // Loading first means an unknown id is a silent no-op rather than an error, at the cost of
        // one extra query before the delete.
        var entity = Get(id);
        if (entity is not null)
        {
            m_context.ConfigurationSettings.Remove(entity);

            m_context.SaveChanges();
        }
    }

    public async Task DeleteAsync(int id, CancellationToken token = default)
    {
        var entity = await GetAsync(id, token).ConfigureAwait(false);
        if (entity is not null)
        {
            m_context.ConfigurationSettings.Remove(entity);
            await m_context.SaveChangesAsync(token).ConfigureAwait(false);
        }
    }

    public bool Exists(ConfigurationSetting entity)
    {
        Guard.Against.Null(entity);

        // Duplicates are judged only by equal Data values, so two settings with different Ids but
        // the same Data count as existing.
        return m_context.ConfigurationSettings.Any(ExistsPredicate(entity));
    }

    public Task<bool> ExistsAsync(ConfigurationSetting entity, CancellationToken token = default)
    {
        Guard.Against.Null(entity);

        return m_context.ConfigurationSettings.AnyAsync(ExistsPredicate(entity), token);
    }

    public IEnumerable<ConfigurationSetting> Find(Expression<Func<ConfigurationSetting, bool>> predicate, string orderBy)
    {
        Guard.Against.Null(predicate);

        return m_context.ConfigurationSettings.Where(predicate).ToList();
    }

    public async Task<IEnumerable<ConfigurationSetting>> FindAsync(Expression<Func<ConfigurationSetting, bool>> predicate, string orderBy,
        CancellationToken token = default)
    {
        Guard.Against.Null(predicate);

        return await m_context.ConfigurationSettings.Where(predicate).ToListAsync(token).ConfigureAwait(false);
    }

    public ConfigurationSetting Get(int id)
        => m_context.ConfigurationSettings.FirstOrDefault(x => x.Id == id);

    public Task<ConfigurationSetting> GetAsync(int id, CancellationToken token = default)
        => m_context.ConfigurationSettings.FirstOrDefaultAsync(x => x.Id == id, token);

    /// <summary>
    /// Sorting happens before Skip and Take so pages are cut from a fixed order. For example, skip
    /// 20 with pageSize 10 returns the 21st to 30th rows of that order.
    /// </summary>
    public IEnumerable<ConfigurationSetting> PagedAll(int skip, int pageSize, string orderBy)
        => m_context.ConfigurationSettings.OrderBy(orderBy).Skip(skip).Take(pageSize).ToList();

    public async Task<IEnumerable<ConfigurationSetting>> PagedAllAsync(int skip, int pageSize, string orderBy, CancellationToken token = default)
        => await m_context.ConfigurationSettings.OrderBy(orderBy).Skip(skip).Take(pageSize).ToListAsync(token).ConfigureAwait(false);

    public IEnumerable<ConfigurationSetting> PagedFind(Expression<Func<ConfigurationSetting, bool>> predicate, int skip, int pageSize,
        string orderBy)
    {
        Guard.Against.Null(predicate);

        // The filter runs before sorting and paging, so skip and pageSize count only matching
        // rows.
        return m_context.ConfigurationSettings.Where(predicate).OrderBy(orderBy).Skip(skip).Take(pageSize).ToList();
    }

    public async Task<IEnumerable<ConfigurationSetting>> PagedFindAsync(Expression<Func<ConfigurationSetting, bool>> predicate, int skip,
        int pageSize, string orderBy, CancellationToken token = default)
    {
        Guard.Against.Null(predicate);

        return await m_context.ConfigurationSettings.Where(predicate).OrderBy(orderBy).Skip(skip).Take(pageSize).ToListAsync(token)
            .ConfigureAwait(false);
    }

    public ConfigurationSetting Update(int id, ConfigurationSetting entity)
    {
        if (entity is not null && entity.IsValid())
        {
            // Attach plus the Modified state makes SaveChanges write all mapped properties of the
            // given entity, matched by its key values; the id parameter is not read.
            var res = m_context.ConfigurationSettings.Attach(entity);
            res.State = EntityState.Modified;

            m_context.SaveChanges();

            return res.Entity;
        }
        else
            throw new InvalidEntityException();
    }

    public async Task<ConfigurationSetting> UpdateAsync(int id, ConfigurationSetting entity, CancellationToken token = default)
    {
        if (entity is not null && entity.IsValid())
        {
            // Same steps as Update, with the save awaited.
            var res = m_context.ConfigurationSettings.Attach(entity);
            res.State = EntityState.Modified;
            await m_context.SaveChangesAsync(token).ConfigureAwait(false);

            return res.Entity;
        }
        else
            throw new InvalidEntityException();
    }

    #endregion

    #region Private Methods

    /// <summary>
    /// Builds the expression used by both Exists variants; capturing entity.Data lets the
    /// comparison run in the database.
    /// </summary>
    private static Expression<Func<ConfigurationSetting, bool>> ExistsPredicate(ConfigurationSetting entity) => x => x.Data == entity.Data;

    #endregion
}
