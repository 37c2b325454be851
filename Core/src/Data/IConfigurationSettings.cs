using Common.Data;
using Data;

namespace Core.Data
{
  /// <summary>
  /// Queries and manages the stored configuration settings.
  /// </summary>
  public interface IConfigurationSettings : IQueryConfigurationSettings, IManageEntities<ConfigurationSetting>
  {
  }
}
