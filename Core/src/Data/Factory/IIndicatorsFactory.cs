/*
 * Creates an IIndicators instance from a given application database context.
 */
using Core.Persistence;

namespace Core.Data.Factory
{
  public interface IIndicatorsFactory
  {
    IIndicators Create(IApplicationDbContext context);
  }
}
