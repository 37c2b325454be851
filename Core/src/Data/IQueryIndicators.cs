using Core.Persistence;
using Data;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using static Core.Data.Indicators;

namespace Core.Data
{
  /// <summary>
  /// Defines the interface for querying indicators from a data store.
  /// </summary>
  public interface IQueryIndicators
  {
    /// <summary>
    /// Retrieves all available indicators.
    /// </summary>
    /// <param name="context">The application database context.</param>
    /// <param name="orderBy">The string used to order the list of entities.</param>
    /// <returns>The list of retrieved indicators.</returns>
    IEnumerable<Indicator> All(IApplicationDbContext context, string orderBy);

    /// <summary>
    /// Asynchronously retrieves all available indicators.
    /// </summary>
    /// <param name="context">The application database context.</param>
    /// <param name="orderBy">The string used to order the list of entities.</param>
    /// <param name="token">A token to monitor for cancellation requests.</param>
    /// <returns>A <see cref="Task"/> representing the asynchronous get all 
    /// indicators operation.</returns>
    Task<IEnumerable<Indicator>> AllAsync(IApplicationDbContext context, string orderBy,
      CancellationToken token = default);

    /// <summary>
    /// Gets the total number of indicators.
    /// </summary>
    /// <param name="context">The application database context.</param>
    /// <returns>The total number of indicators.</returns>
    int Count(IApplicationDbContext context);

    /// <summary>
    /// Gets the total number of indicators matching the specified predicate.
    /// </summary>
    /// <param name="context">The application database context.</param>
    /// <param name="predicate">A function to test a <see cref="Indicator"/> for a condition.</param>
    /// <returns>The total number of indicators matching the specified predicate.</returns>
    int Count(IApplicationDbContext context, Expression<Func<Indicator, bool>> predicate);

    /// <summary>
    /// Asynchronously gets the total number of indicators.
    /// </summary>
    /// <param name="context">The application database context.</param>
    /// <param name="token">A token to monitor for cancellation requests.</param>
    /// <returns>A <see cref="Task"/> representing the asynchronous 
    /// get count operation.</returns>
    Task<int> CountAsync(IApplicationDbContext context, CancellationToken token = default);

    /// <summary>
    /// Asynchronously gets the total number of indicators matching the specified predicate.
    /// </summary>
    /// <param name="context">The application database context.</param>
    /// <param name="token">A token to monitor for cancellation requests.</param>
    /// <param name="predicate">A function to test a <see cref="Indicator"/> for a condition.</param>
    /// <returns>A <see cref="Task"/> representing the asynchronous 
    /// get count operation.</returns>
    Task<int> CountAsync(IApplicationDbContext context, Expression<Func<Indicator, bool>> predicate,
      CancellationToken token = default);

    /// <summary>
    /// Determines if an indicator exists in the data store.
    /// </summary>
    /// <param name="context">The application database context.</param>
    /// <param name="entity">The indicator to find.</param>
    /// <returns><see langword="true"/> if the indicator exists in the data store,
    /// otherwise <see langword="false"/>.</returns>
    bool Exists(IApplicationDbContext context, Indicator entity);

    /// <summary>
    /// Determines if an indicator exists in the data store.
    /// </summary>
    /// <param name="context">The application database context.</param>
    /// <param name="entity">The indicator to find.</param>
    /// <param name="token">A token to monitor for cancellation requests.</param>
    /// <returns><see langword="true"/> if the indicator exists in the data store,
    /// otherwise <see langword="false"/>.</returns>
    Task<bool> ExistsAsync(IApplicationDbContext context, Indicator entity,
      CancellationToken token = default);

    /// <summary>
    /// Returns the list of indicators in the data store matching the pedicate.
    /// </summary>
    /// <param name="context">The application database context.</param>
    /// <param name="predicate">A function to test a <see cref="Indicator"/> for a condition.</param>
    /// <param name="orderBy">The string used to order the list of entities.</param>
    /// <returns>A list of found <see cref="Indicator"/> matching the specified
    /// predicate.</returns>
    IEnumerable<Indicator> Find(IApplicationDbContext context, Expression<Func<Indicator, bool>> predicate,
      string orderBy);

    /// <summary>
    /// Returns the list of indicators in the data store matching the predicate
    /// </summary>
    /// <param name="context">The application database context.</param>
    /// <param name="predicate">A function to test a <see cref="Indicator"/> for a condition.</param>
    /// <param name="orderBy">The string used to order the list of entities.</param>
    /// <param name="token">A token to monitor for cancellation requests.</param>
    /// <returns>A <see cref="Task"/> representing the asynchronous find operation.</returns>
    Task<IEnumerable<Indicator>> FindAsync(IApplicationDbContext context, Expression<Func<Indicator, bool>> predicate,
      string orderBy, CancellationToken token = default);

    /// <summary>
    /// Asynchronously searches the data store for an indicator with the specified scale identifier.
    /// </summary>
    /// <param name="context">The application database context.</param>
    /// <param name="scaleId">The scale identifier of the indicator to return.</param>
    /// <param name="token">A token to monitor for cancellation requests.</param>
    /// <returns>An <see cref="Indicator"/> if one is found, otherwise <see langword="null"/>.</returns>
    Task<Indicator> FindByScaleIdAsync(IApplicationDbContext context, int scaleId,
      CancellationToken token = default);

    /// <summary>
    /// Asynchronously searches the data store for an indicator with the specified scale name.
    /// </summary>
    /// <param name="context">The application database context.</param>
    /// <param name="scaleName">The scale name of the indicator to return.</param>
    /// <param name="token">A token to monitor for cancellation requests.</param>
    /// <returns>An <see cref="Indicator"/> if one is found, otherwise <see langword="null"/>.</returns>
    Task<Indicator> FindByScaleNameAsync(IApplicationDbContext context, string scaleName,
      CancellationToken token = default);

    /// <summary>
    /// Gets a specific indicator from the data store.
    /// </summary>
    /// <param name="context">The application database context.</param>
    /// <param name="id">The identifier of the indicator to find.</param>
    /// <returns>The specified <see cref="Indicator"/>.</returns>
    Indicator Get(IApplicationDbContext context, int id);

    /// <summary>
    /// Asynchronously gets a specific indicator from the data store.
    /// </summary>
    /// <param name="context">The application database context.</param>
    /// <param name="id">The identifier of the indicator to find.</param>
    /// <param name="token">A token to monitor for cancellation requests.</param>
    /// <returns>A <see cref="Task"/> representing the asynchronous get operation.</returns>
    Task<Indicator> GetAsync(IApplicationDbContext context, int id, CancellationToken token = default);

    /// <summary>
    /// Performs an ordered paged search in descending order using the provided search criteria.
    /// </summary>
    /// <param name="context">The application database context.</param>
    /// <param name="criteria">The search criteria values to use.</param>
    /// <param name="skip">The number of indicators to skip.</param>
    /// <param name="pageSize">The number of indicators to return per page.</param>
    /// <param name="orderBy">The name of the column to sort by.</param>
    /// <param name="token">A token to monitor for cancellation requests.</param>
    /// <returns>A <see cref="Task"/> representing the asynchronous get search 
    /// indicators operation.</returns>
    Task<IEnumerable<Indicator>> OrderedDescendingPagedSearchAsync(IApplicationDbContext context,
      SearchCriteria criteria, int skip, int pageSize, string orderBy, CancellationToken token = default);

    /// <summary>
    /// Performs an ordered paged search using the provided search criteria.
    /// </summary>
    /// <param name="context">The application database context.</param>
    /// <param name="criteria">The search criteria values to use.</param>
    /// <param name="skip">The number of indicators to skip.</param>
    /// <param name="pageSize">The number of indicators to return per page.</param>
    /// <param name="orderBy">The name of the column to sort by.</param>
    /// <param name="token">A token to monitor for cancellation requests.</param>
    /// <returns>A <see cref="Task"/> representing the asynchronous get search 
    /// indicators operation.</returns>
    Task<IEnumerable<Indicator>> OrderedPagedSearchAsync(IApplicationDbContext context,
      SearchCriteria criteria, int skip, int pageSize, string orderBy, CancellationToken token = default);

    /// <summary>
    /// Retrieves a portion of all available indicators.
    /// </summary>
    /// <param name="context">The application database context.</param>
    /// <param name="skip">The number of indicators to skip.</param>
    /// <param name="pageSize">The number of indicators to return per page.</param>
    /// <param name="orderBy">The string used to order the list of entities.</param>
    /// <returns>The list of retrieved <see cref="Indicator"/>.</returns>
    IEnumerable<Indicator> PagedAll(IApplicationDbContext context, int skip, int pageSize, string orderBy);

    /// <summary>
    /// Asynchronously retrieves a portion of all available indicators.
    /// </summary>
    /// <param name="context">The application database context.</param>
    /// <param name="skip">The number of indicators to skip.</param>
    /// <param name="pageSize">The number of indicators to return per page.</param>
    /// <param name="orderBy">The string used to order the list of entities.</param>
    /// <param name="token">A token to monitor for cancellation requests.</param>
    /// <returns>A <see cref="Task"/> representing the asynchronous paged all operation.</returns>
    Task<IEnumerable<Indicator>> PagedAllAsync(IApplicationDbContext context, int skip,
      int pageSize, string orderBy, CancellationToken token = default);

    /// <summary>
    /// Retrieves a paged list of indicators from the data store.
    /// </summary>
    /// <param name="context">The application database context.</param>
    /// <param name="predicate">A function to test a <see cref="Indicator"/> for a condition.</param>
    /// <param name="skip">The number of indicators to skip.</param>
    /// <param name="pageSize">The number of indicators to return per page.</param>
    /// <param name="orderBy">The string used to order the list of entities.</param>
    /// <returns>A list containing the found indicators.</returns>
    IEnumerable<Indicator> PagedFind(IApplicationDbContext context, Expression<Func<Indicator, bool>> predicate,
      int skip, int pageSize, string orderBy);

    /// <summary>
    /// Asynchronously retrieves a paged list of indicators from the data store.
    /// </summary>
    /// <param name="context">The application database context.</param>
    /// <param name="predicate">A function to test a <see cref="Indicator"/> for a condition.</param>
    /// <param name="skip">The number of indicators to skip.</param>
    /// <param name="pageSize">The number of indicators to return per page.</param>
    /// <param name="orderBy">The string used to order the list of entities.</param>
    /// <param name="token">A token to monitor for cancellation requests.</param>
    /// <returns>A <see cref="Task"/> representing the asynchronous search operation.</returns>
    Task<IEnumerable<Indicator>> PagedFindAsync(IApplicationDbContext context, Expression<Func<Indicator, bool>> predicate,
      int skip, int pageSize, string orderBy, CancellationToken token = default);

    /// <summary>
    /// Performs a paged search using the provided search criteria.
    /// </summary>
    /// <param name="context">The application database context.</param>
    /// <param name="criteria">The search criteria values to use.</param>
    /// <param name="skip">The number of indicators to skip.</param>
    /// <param name="pageSize">The number of indicators to return per page.</param>
    /// <param name="orderBy">The name of the column to sort by.</param>
    /// <param name="token">A token to monitor for cancellation requests.</param>
    /// <returns>A <see cref="Task"/> representing the asynchronous search indicators 
    /// operation.</returns>
    Task<IEnumerable<Indicator>> PagedSearchAsync(IApplicationDbContext context, SearchCriteria criteria, int skip,
      int pageSize, string orderBy, CancellationToken token = default);
  }
}
