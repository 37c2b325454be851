namespace Core.Data
{
  /// <summary>
  /// Queries and manages indicators in a data store.
  /// </summary>
  public interface IIndicators : IQueryIndicators, IManageIndicators
  {
  }
}
