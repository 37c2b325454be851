/*
 * Value-equal record carrying the IP address and TCP port for an indicator connection.
 */
using Common;

namespace Core.Connections
{
    public record ConnectionSettings(string IpAddress, int TcpPort) : IConnectionSettings;
}
