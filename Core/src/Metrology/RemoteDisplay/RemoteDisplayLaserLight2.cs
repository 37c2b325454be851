/*
 * Sends snapshots and light commands to a LaserLight 2 remote display over the connection that the
 * factory injects. Each call logs at debug level and then hands text to OpenAndSendData on that
 * connection. Snapshots are first turned into text by the injected formatter.
 */
using Ardalis.GuardClauses;
using Core.Connections.Communications;
using Core.Metrology.Data;
using Microsoft.Extensions.Logging;

namespace Core.Metrology.RemoteDisplay;

/// <summary>
/// Creates a remote display object that sends data to the remote device discovered via the provided connection object.
/// </summary>
public class RemoteDisplayLaserLight2 : IRemoteDisplay
{
	/// <summary>
	/// The three light commands are fixed text sent unchanged on each call; the class keeps no
	/// state between calls.
	/// </summary>
	const string RED_LIGHT = "|00DO3!|00DO3!|00DO3!|00DO3!|00DO3!";

	const string GREEN_LIGHT = "|00DO2!|00DO2!|00DO2!|00DO2!|00DO2!";

	const string CLEAR_LIGHTS = "|00DO0!|00DO0!|00DO0!|00DO0!|00DO0!";

	private readonly IIndicatorCommunicationsSimple m_connection;
	private readonly IStreamFormatter m_formatter;
	private readonly ILogger<RemoteDisplayLaserLight2> m_logger;

	/// <summary>
	/// Creates an instance of RemoteDisplayLaserLight2 class.
	/// </summary>
	public RemoteDisplayLaserLight2(
		ILogger<RemoteDisplayLaserLight2> logger,
		IStreamFormatter formatter,
		IIndicatorCommunicationsSimple connection)
	{
		m_logger = Guard.Against.Null(logger);
		m_formatter = Guard.Against.Null(formatter);
		m_connection = Guard.Against.Null(connection);
	}

	public void SendSnapshot(Snapshot snapshot)
	{
		m_logger.LogDebug("Sending Snapshot {@Snapshot}", snapshot);
		// Formatting runs before sending, so an exception from the formatter stops the send.
		m_connection.OpenAndSendData(m_formatter.Format(snapshot));
	}

	public void SetRedLight()
	{
		m_logger.LogDebug("Sending red light command");
		m_connection.OpenAndSendData(RED_LIGHT);
	}

	public void SetGreenLight()
	{
		m_logger.LogDebug("Sending green light command");
		m_connection.OpenAndSendData(GREEN_LIGHT);
	}

	public void ClearLights()
	{
		m_logger.LogDebug("Sending clear lights command");
		m_connection.OpenAndSendData(CLEAR_LIGHTS);
	}
}
