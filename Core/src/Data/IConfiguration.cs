using Data;
using System.Threading;
using System.Threading.Tasks;

namespace Core.Data
{
  /// <summary>
  /// Defines the interface for an application configuration manager.
  /// </summary>
  public interface IConfiguration
  {
    /// <summary>
    /// Deserializes the configuration data from a data store.
    /// </summary>
    /// <param name="token">A token to monitor for cancellation requests.</param>
    /// <returns>A <see cref="Task{TResult}"/> representing the asynchronous get operation.</returns>
    Task<(bool result, ConfigurationData? configurationData)> GetAsync(CancellationToken token = default);

    /// <summary>
    /// Serializes the configuration data and stores it in a data store.
    /// </summary>
    /// <param name="configurationData">The configuration data.</param>
    /// <param name="token">A token to monitor for cancellation requests.</param>
    /// <returns>A <see cref="Task{TResult}"/> representing the asynchronous set operation.</returns>
    Task<bool> SetAsync(ConfigurationData configurationData, CancellationToken token = default);
  }
}
