using Core.Persistence;
using Data;
using System.Threading;
using System.Threading.Tasks;

namespace Core.Data
{
  /// <summary>
  /// Defines the interface for managing indicators in a data store.
  /// </summary>
  public interface IManageIndicators
  {
    /// <summary>
    /// Adds a new <see cref="Indicator"/> to the data store.
    /// </summary>
    /// <param name="context">The application database context.</param>
    /// <param name="entity">The <see cref="Indicator"/> to add.</param>
    /// <returns>The added <see cref="Indicator"/>.</returns>
    Indicator Add(IApplicationDbContext context, Indicator entity);

    /// <summary>
    /// Adds a new <see cref="Indicator"/> to the data store.
    /// </summary>
    /// <param name="context">The application database context.</param>
    /// <param name="entity">The <see cref="Indicator"/> to add.</param>
    /// <param name="token">A token to monitor for cancellation requests.</param>
    /// <returns>A <see cref="Task"/> representing the asynchronous add operation.</returns>
    Task<Indicator> AddAsync(IApplicationDbContext context, Indicator entity,
      CancellationToken token = default);

    /// <summary>
    /// Removes an indicator with the specified identifier from the data store.
    /// </summary>
    /// <param name="context">The application database context.</param>
    /// <param name="id">The identifier associated with the indicator to remove.</param>
    void Delete(IApplicationDbContext context, int id);

    /// <summary>
    /// Removes an indicator with the specified identifier from the data store.
    /// </summary>
    /// <param name="context">The application database context.</param>
    /// <param name="id">The identifier associated with the indicator to remove.</param>
    /// <param name="token">A token to monitor for cancellation requests.</param>
    /// <returns>A <see cref="Task"></see> representing the asynchronous delete operation.</returns>
    Task DeleteAsync(IApplicationDbContext context, int id, CancellationToken token = default);

    /// <summary>
    /// Updates an existing <see cref="Indicator"/> in the data store.
    /// </summary>
    /// <param name="context">The application database context.</param>
    /// <param name="id">The identifier associated with the indicator to be updated.</param>
    /// <param name="entity">The <see cref="Indicator"/> containing updated values.</param>
    /// <returns>The updated <see cref="Indicator"/> if the operation succeeds, 
    /// otherwise <see langword="null"/>.</returns>
    Indicator Update(IApplicationDbContext context, int id, Indicator entity);

    /// <summary>
    /// Updates an existing <see cref="Indicator"/> in the data store   .
    /// </summary>
    /// <param name="context">The application database context.</param>
    /// <param name="id">The identifier associated with the indicator to be updated.</param>
    /// <param name="entity">The <see cref="Indicator"/> containing updated values.</param>
    /// <param name="token">A token to monitor for cancellation requests.</param>
    /// <returns>A <see cref="Task{TResult}"/> representing the asynchronous update operation.</returns>
    Task<Indicator> UpdateAsync(IApplicationDbContext context, int id, Indicator entity,
      CancellationToken token = default);
  }
}
