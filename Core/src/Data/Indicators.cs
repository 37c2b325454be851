/*
 * Implements the Indicator data operations over a caller-supplied IApplicationDbContext, which
 * every public method takes and checks for null; the class keeps no state of its own. Reads go
 * through one eagerly loading query that brings each indicator's scales and their remote displays,
 * then add a predicate, an ordering and Skip/Take paging. Add, Update and Delete save as soon as
 * they change anything, so each successful call is its own SaveChanges. Most operations come in
 * synchronous and asynchronous pairs with the same filters and checks.
 */
using Ardalis.GuardClauses;
using Common;
using Common.Data;
using Common.Data.Base;
using Common.Data.Extensions;
using Core.Persistence;
using Data;
using Microsoft.EntityFrameworkCore;
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;

namespace Core.Data
{
	public class Indicators : IIndicators, IQueryIndicators, IManageIndicators
	{
		/// <summary>
		/// Text search over scale names. Predicate is rebuilt from SearchText on every read, so
		/// setting SearchText changes the next query built from it.
		/// </summary>
		public class SearchCriteria
		{
			/// <summary>
			/// Trims the filter, then matches indicators that have at least one scale whose Name
			/// contains the trimmed text. Null, empty or all-space text gives a predicate that is
			/// always true. For example, "  load " becomes "load" and matches an indicator with a
			/// scale named "Unload-2"; whether case matters is left to the database's translation
			/// of Contains.
			/// </summary>
			private static Expression<Func<Indicator, bool>> NameFilter(string filter)
			{
				var filtered = (filter != null ? filter.Trim() : string.Empty);

				if (!string.IsNullOrEmpty(filtered))
				{
					return x => x.Scales.Any(y => y.Name.Contains(filtered));
				}
				else
				{
					return x => true;
				}
			}

			public Expression<Func<Indicator, bool>> Predicate
			{ 
				get
				{
                    // Begin(true) is only the seed: the combinator drops a constant left side, so
                    // the predicate is the name filter alone and the search text narrows the results.
                    return PredicateExtensions.Begin<Indicator>(true).Or(NameFilter(SearchText));
                }
			}

			public string SearchText { get; set; }
		}

		/// <summary>
		/// Rejects a null or invalid entity with InvalidEntityException before touching the
		/// database. It then rejects one whose IP address and port are already stored with
		/// DuplicateRecordException. On success the entity is saved at once and the tracked
		/// instance is returned, so a key generated by the database is set on it.
		/// </summary>
		public Indicator Add(IApplicationDbContext context, Indicator entity)
        {
			Guard.Against.Null(context, nameof(context));

			if (entity != null && entity.IsValid())
            {
				if (!Exists(context, entity))
				{
                    var result = context.Indicators.Add(entity);
                    context.SaveChanges();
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
        /// Same checks in the same order as Add, awaited; the token goes to both the existence
        /// query and the save.
        /// </summary>
        public async Task<Indicator> AddAsync(IApplicationDbContext context, Indicator entity, CancellationToken token = default)
        {
			Guard.Against.Null(context, nameof(context));

			if (entity != null && entity.IsValid())
            {
				if (!await ExistsAsync(context, entity, token).ConfigureAwait(false))
				{
                    var result = context.Indicators.Add(entity);
                    await context.SaveChangesAsync(token).ConfigureAwait(false);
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
        /// Returns every indicator with its scales loaded, ordered by the orderBy text and
        /// materialized into a list before returning.
        /// </summary>
        public IEnumerable<Indicator> All(IApplicationDbContext context, string orderBy)
        {
			Guard.Against.Null(context, nameof(context));

			return GetIndicatorsQueryable(context).OrderBy(orderBy).ToList();
		}

        public async Task<IEnumerable<Indicator>> AllAsync(IApplicationDbContext context, string orderBy, CancellationToken token = default)
        {
			Guard.Against.Null(context, nameof(context));

			return await GetIndicatorsQueryable(context).OrderBy(orderBy).ToListAsync(token).ConfigureAwait(false);
		}

        /// <summary>
        /// Counts straight from the set without the Include chain, since a count needs no related
        /// rows.
        /// </summary>
        public int Count(IApplicationDbContext context)
        {
			Guard.Against.Null(context, nameof(context));

			return context.Indicators.Count();
		}

        public int Count(IApplicationDbContext context, Expression<Func<Indicator, bool>> predicate)
        {
			Guard.Against.Null(context, nameof(context));

			return context.Indicators.Where(predicate).Count();
		}

        public Task<int> CountAsync(IApplicationDbContext context, CancellationToken token = default)
        {
			Guard.Against.Null(context, nameof(context));

			return context.Indicators.CountAsync(token);
		}

        public Task<int> CountAsync(IApplicationDbContext context, Expression<Func<Indicator, bool>> predicate, CancellationToken token = default)
        {
			Guard.Against.Null(context, nameof(context));

			return context.Indicators.Where(predicate).CountAsync(token);
		}

        /// <summary>
        /// Loads the indicator first and does nothing when the id isn't found, so deleting a
        /// missing id is not an error.
        /// </summary>
        public void Delete(IApplicationDbContext context, int id)
        {
			Guard.Against.Null(context, nameof(context));

			var entity = Get(context, id);

            if (entity != null)
            {
                context.Indicators.Remove(entity);
                context.SaveChanges();
            }
        }

        /// <summary>
        /// The lookup and the save both observe the token.
        /// </summary>
        public async Task DeleteAsync(IApplicationDbContext context, int id, CancellationToken token = default)
        {
			Guard.Against.Null(context, nameof(context));

			var entity = await GetAsync(context, id, token).ConfigureAwait(false);

            if (entity != null)
            {
                context.Indicators.Remove(entity);
                await context.SaveChangesAsync(token).ConfigureAwait(false);
            }
        }

		/// <summary>
		/// The entity is checked before the context, so with both null the exception names entity.
		/// </summary>
		public bool Exists(IApplicationDbContext context, Indicator entity)
		{
			Guard.Against.Null(entity, nameof(entity));
			Guard.Against.Null(context, nameof(context));

			return context.Indicators.Any(ExistsPredicate(entity));
		}

        public Task<bool> ExistsAsync(IApplicationDbContext context, Indicator entity, CancellationToken token = default)
        {
			Guard.Against.Null(entity, nameof(entity));
			Guard.Against.Null(context, nameof(context));

			return context.Indicators.AnyAsync(ExistsPredicate(entity), token);
		}

        /// <summary>
        /// The caller's predicate filters before ordering, so the order applies only to matching
        /// rows.
        /// </summary>
        public IEnumerable<Indicator> Find(IApplicationDbContext context, Expression<Func<Indicator, bool>> predicate, string orderBy)
        {
			Guard.Against.Null(context, nameof(context));

			return GetIndicatorsQueryable(context).Where(predicate).OrderBy(orderBy).ToList();
		}

        public async Task<IEnumerable<Indicator>> FindAsync(IApplicationDbContext context, Expression<Func<Indicator, bool>> predicate, string orderBy, CancellationToken token = default)
        {
			Guard.Against.Null(context, nameof(context));

			return await GetIndicatorsQueryable(context).Where(predicate).OrderBy(orderBy).ToListAsync(token).ConfigureAwait(false);
		}

		/// <summary>
		/// Exact, whole-name match against any scale of an indicator. It returns null when nothing
		/// matches; with no ordering, which indicator comes back is unspecified when several share
		/// the name.
		/// </summary>
		public Task<Indicator> FindByScaleNameAsync(IApplicationDbContext context, string scaleName, CancellationToken token = default)
		{
			Guard.Against.Null(context, nameof(context));

			return GetIndicatorsQueryable(context)
				.Where(x => x.Scales.Any(y => y.Name == scaleName))
				.FirstOrDefaultAsync(token);
		}

		/// <summary>
		/// Returns the indicator owning the scale with this Id, with all its scales loaded, or
		/// null.
		/// </summary>
		public Task<Indicator> FindByScaleIdAsync(IApplicationDbContext context, int scaleId, CancellationToken token = default)
		{
			Guard.Against.Null(context, nameof(context));

			return GetIndicatorsQueryable(context)
				.Where(x => x.Scales.Any(y => y.Id == scaleId))
				.FirstOrDefaultAsync(token);
		}

		/// <summary>
		/// Returns null rather than throwing when no indicator has this id.
		/// </summary>
		public Indicator Get(IApplicationDbContext context, int id)
        {
			Guard.Against.Null(context, nameof(context));

			return GetIndicatorsQueryable(context).FirstOrDefault(x => x.Id == id);
        }

        public Task<Indicator> GetAsync(IApplicationDbContext context, int id, CancellationToken token = default)
        {
			Guard.Against.Null(context, nameof(context));

			return GetIndicatorsQueryable(context).FirstOrDefaultAsync(x => x.Id == id, token);
        }

		/// <summary>
		/// Filters by the criteria, sorts descending by orderBy, or by Id when orderBy is null or
		/// empty, then pages. For example, skip 20 and pageSize 10 return rows 21 to 30 of that
		/// order.
		/// </summary>
		public async Task<IEnumerable<Indicator>> OrderedDescendingPagedSearchAsync(IApplicationDbContext context, SearchCriteria criteria, int skip, int pageSize, string orderBy, CancellationToken token = default)
        {
			Guard.Against.Null(context, nameof(context));

			var queryable = GetIndicatorsQueryable(context).Where(criteria.Predicate);

			queryable = (string.IsNullOrEmpty(orderBy) ? queryable.OrderByDescending(x => x.Id) : queryable.OrderByDescending(orderBy));

			queryable = queryable.Skip(skip).Take(pageSize);

			return await queryable.ToListAsync(token).ConfigureAwait(false);
		}

		/// <summary>
		/// Ascending counterpart of OrderedDescendingPagedSearchAsync, with the same Id fallback
		/// when orderBy is null or empty.
		/// </summary>
		public async Task<IEnumerable<Indicator>> OrderedPagedSearchAsync(IApplicationDbContext context, SearchCriteria criteria, int skip, int pageSize, string orderBy, CancellationToken token = default)
        {
			Guard.Against.Null(context, nameof(context));

			var queryable = GetIndicatorsQueryable(context).Where(criteria.Predicate);

			queryable = (string.IsNullOrEmpty(orderBy) ? queryable.OrderBy(x => x.Id) : queryable.OrderBy(orderBy));

			queryable = queryable.Skip(skip).Take(pageSize);

			return await queryable.ToListAsync(token).ConfigureAwait(false);
		}

		/// <summary>
		/// Orders before paging so Skip and Take apply to a defined order. Unlike the search
		/// methods there is no Id fallback, so orderBy is passed on as given.
		/// </summary>
		public IEnumerable<Indicator> PagedAll(IApplicationDbContext context, int skip, int pageSize, string orderBy)
        {
			Guard.Against.Null(context, nameof(context));

			return GetIndicatorsQueryable(context).OrderBy(orderBy).Skip(skip).Take(pageSize).ToList();
		}

        public async Task<IEnumerable<Indicator>> PagedAllAsync(IApplicationDbContext context, int skip, int pageSize, string orderBy, CancellationToken token = default)
        {
			Guard.Against.Null(context, nameof(context));

            return await GetIndicatorsQueryable(context).OrderBy(orderBy).Skip(skip).Take(pageSize).ToListAsync(token).ConfigureAwait(false);
		}

        public IEnumerable<Indicator> PagedFind(IApplicationDbContext context, Expression<Func<Indicator, bool>> predicate, int skip, int pageSize, string orderBy)
        {
			Guard.Against.Null(context, nameof(context));

			return GetIndicatorsQueryable(context).Where(predicate).OrderBy(orderBy).Skip(skip).Take(pageSize).ToList();
		}

        public async Task<IEnumerable<Indicator>> PagedFindAsync(IApplicationDbContext context, Expression<Func<Indicator, bool>> predicate, int skip, int pageSize, string orderBy, CancellationToken token = default)
        {
			Guard.Against.Null(context, nameof(context));

			return await GetIndicatorsQueryable(context).Where(predicate).OrderBy(orderBy).Skip(skip).Take(pageSize).ToListAsync(token).ConfigureAwait(false);
		}

		/// <summary>
		/// Plain paged search uses ascending order by delegating to OrderedPagedSearchAsync, which
		/// repeats the context check.
		/// </summary>
		public Task<IEnumerable<Indicator>> PagedSearchAsync(IApplicationDbContext context, SearchCriteria criteria, int skip, int pageSize, string orderBy, CancellationToken token = default)
        {
			Guard.Against.Null(context, nameof(context));

            return OrderedPagedSearchAsync(context, criteria, skip, pageSize, orderBy, token);
        }

        /// <summary>
        /// Requires a non-null, valid entity whose Id equals id, else InvalidEntityException.
        /// Attaching and then setting the state to Modified makes EF write every property of the
        /// indicator without first loading the row. No IP address and port check is made here.
        /// </summary>
        public Indicator Update(IApplicationDbContext context, int id, Indicator entity)
        {
			Guard.Against.Null(context, nameof(context));

			if (entity != null && entity.IsValid() && id == entity.Id)
            {
                var result = context.Indicators.Attach(entity);
                result.State = EntityState.Modified;
                context.SaveChanges();
                return result.Entity;
            }
            else
            {
                throw new InvalidEntityException();
            }
        }

        /// <summary>
        /// Same checks and write as Update, with an awaited save.
        /// </summary>
        public async Task<Indicator> UpdateAsync(IApplicationDbContext context, int id, Indicator entity, CancellationToken token = default)
        {
			Guard.Against.Null(context, nameof(context));

			if (entity != null && entity.IsValid() && id == entity.Id)
            {
                var result = context.Indicators.Attach(entity);
                result.State = EntityState.Modified;
                await context.SaveChangesAsync(token).ConfigureAwait(false);
                return result.Entity;
            }
            else
            {
                throw new InvalidEntityException();
            }
        }

		/// <summary>
		/// Duplicates are judged by the pair of IP address text and TCP port, not by Id. An
		/// indicator with the same IP and port 502 as a stored one counts as existing even with a
		/// different Id.
		/// </summary>
		private static Expression<Func<Indicator, bool>> ExistsPredicate(Indicator entity)
		{
			return (x => x.IpAddress == entity.IpAddress && x.TcpPort == entity.TcpPort);
		}

		/// <summary>
		/// Every read method except the counts starts here, so returned indicators carry their
		/// Scales and each scale's RemoteDisplay. Callers add Where, ordering and paging on top of
		/// this query.
		/// </summary>
		private static IQueryable<Indicator> GetIndicatorsQueryable(IApplicationDbContext context)
		{
			return context.Indicators
					.Include(x => x.Scales).ThenInclude(s => s.RemoteDisplay);
		}
	}
}
