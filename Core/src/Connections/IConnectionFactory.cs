/*
 * Builds an indicator communications connection from the given connection settings.
 */
using Common;
using Core.Connections.Communications;

namespace Core.Connections
{
  public interface IConnectionFactory
  {
    IIndicatorCommunications Create(IConnectionSettings settings);
  }
}
