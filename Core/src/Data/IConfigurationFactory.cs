/*
 * Produces a configuration manager from the given configuration settings.
 */
namespace Core.Data
{
  public interface IConfigurationFactory
  {
    IConfiguration Create(IConfigurationSettings settings);
  }
}
