/*
 * Polls an E1105 for one weight frame. Request and RequestAsync send a single-character request,
 * read the reply with CR and CRLF as terminators within the given timeout, and give it to the
 * injected parser only if it fits the frame pattern. Any exception from the read or the parser,
 * and any reply that fails the pattern, yields an invalid snapshot stamped with the current time.
 */
using System.Text.RegularExpressions;
using Common;
using Data;

namespace Core.Metrology.Devices.AveryWeightronix.E1105;

/// <summary>
/// This is the implementation of the scale device which is communications agnostic.
/// </summary>
/// <remarks>
/// We always want to be working with pounds in in this system.
///
/// Indicator config for scale calibration should be:
/// 
/// - Pounds for digital units.
/// - Avg for display updates.
/// </remarks>
public class ScaleDevice : IScaleDevice
{
	/// <summary>
	/// Expects one or more 0x02 characters, then seven spaces, dots or digits, a G or N, an S or U,
	/// at least two more characters and one or more 0x03 characters. Matching is unanchored and
	/// ignores case.
	/// </summary>
	const string STREAM_PATTERN =  @"[\x02]+[\x20\.\d]{7}[GgNn]+[SU]+.+.+[\x03]+.*";

	readonly string STREAM_FRAME_REQUEST_COMMAND = '\u0007'.ToString();

	readonly List<string> m_terminators = new List<string>
	{
		Devices.Device.Terminators.CR,
		Devices.Device.Terminators.CRLF
	};

	readonly IDateTime m_dateTime;

	public ScaleDevice(
		IDateTime dateTime, 
		Scale scale)
	{
		m_dateTime = dateTime;
		Scale = scale;
	}

	public Metrology.Data.Snapshot Request(Connections.Communications.IIndicatorCommunications connection, IWeightDataParser parser, TimeSpan timeout)
	{
		try
		{
			var response = connection.GetTerminatedData(GetCommand(), 0, timeout, m_terminators);
			return ProcessCommandResponse(parser, response);
		}
		catch (Exception)
		{
		}

		return Metrology.Data.Snapshot.Invalid(m_dateTime.Now, Scale);
	}

	public async Task<Metrology.Data.Snapshot> RequestAsync(
		Connections.Communications.IIndicatorCommunications connection, 
		IWeightDataParser parser, 
		TimeSpan timeout, 
		CancellationToken cancellationToken = default)
	{
		try
		{
			// ConfigureAwait(false) lets the parse run without returning to the caller's
			// synchronization context. A cancelled token surfaces as an exception and is caught
			// below.
			var response = await connection.GetTerminatedDataAsync(
				GetCommand(), 
				0, 
				timeout, 
				m_terminators, 
				cancellationToken)
			.ConfigureAwait(false);
			return ProcessCommandResponse(parser, response);
		}
		catch (Exception)
		{
		}

		return Metrology.Data.Snapshot.Invalid(m_dateTime.Now, Scale);
	}

	public void Zero(Connections.Communications.IIndicatorCommunications connection)
	{
	}

	public Task ZeroAsync(Connections.Communications.IIndicatorCommunications connection, CancellationToken cancellationToken = default)
	{
		return Task.CompletedTask;
	}

	public string Name => Scale.Name;

	public Scale Scale { get; }

	public int ScaleId => Scale.Id;

	string GetCommand()
	{
		return STREAM_FRAME_REQUEST_COMMAND;
	}

	Metrology.Data.Snapshot ProcessCommandResponse(IWeightDataParser parser, string response)
	{
		// A null reply would throw on Length; that throw happens inside the callers' try blocks
		// and also ends as an invalid snapshot.
		if (response.Length > 0 && Regex.IsMatch(response, STREAM_PATTERN, RegexOptions.IgnoreCase))
		{
			return parser.Parse(response, Scale);
		}
		return Metrology.Data.Snapshot.Invalid(m_dateTime.Now, Scale);
	}
}
