/*
 * Rejects null settings, then builds a TCP indicator connection to the settings' IP address and
 * port; no other transport is created here.
 */
using Ardalis.GuardClauses;
using Common;
using Core.Connections.Communications;

namespace Core.Connections
{
    public class ConnectionFactory : IConnectionFactory
    {
        /// <inheritdoc cref="IConnectionFactory.Create"/>
        public IIndicatorCommunications Create(IConnectionSettings settings)
        {
            _ = Guard.Against.Null(settings);
            return new IndicatorCommunicationsTcp(settings.IpAddress, settings.TcpPort);
        }
    }
}
