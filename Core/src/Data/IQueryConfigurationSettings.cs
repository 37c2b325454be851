/*
 * Queries configuration setting entities and adds LastAsync, which returns a single configuration
 * setting.
 */
using Common.Data;
using Data;
using System.Threading;
using System.Threading.Tasks;

namespace Core.Data
{
  public interface IQueryConfigurationSettings : IQueryEntities<ConfigurationSetting>
  {
    Task<ConfigurationSetting> LastAsync(CancellationToken token = default);
  }
}
