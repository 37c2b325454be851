/*
 * Polls a Cardinal 738 for one weight reply. Request and RequestAsync send a single-character
 * request, read the reply with CR and CRLF as terminators within the given timeout, and give it to
 * the injected parser only when it fits the reply pattern. Any exception from the read or the
 * parser, and any reply failing the pattern, yields an invalid snapshot stamped with the current
 * time.
 */
using System.Text.RegularExpressions;
using Common;
using Data;

namespace Core.Metrology.Devices.Cardinal.C738;

/// <summary>
/// This is the implementation of the scale device which is communications agnostic.
/// </summary>
public class ScaleDevice : IScaleDevice
{
	/// <summary>
	/// Expects a space or minus, then six spaces, dots or digits, a space, two characters, a space,
	/// one of G, T or N, a space and at least two further characters. Matching is unanchored and
	/// ignores case.
	/// </summary>
	const string STREAM_PATTERN = @"[\x20-]{1}[\x20\.\d]{6}\x20..\x20[GTNgtn]{1}\x20...*";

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

	public async Task<Metrology.Data.Snapshot> RequestAsync(Connections.Communications.IIndicatorCommunications connection, IWeightDataParser parser, TimeSpan timeout, CancellationToken cancellationToken = default)
	{
		try
		{
			var response = await connection.GetTerminatedDataAsync(GetCommand(), 0, timeout, m_terminators, cancellationToken)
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

	static string GetCommand()
	{
		// This single control character is the whole request; nothing is appended before sending.
		return "\u0005";
	}

	Metrology.Data.Snapshot ProcessCommandResponse(IWeightDataParser parser, string response)
	{
		if (response.Length > 0 && Regex.IsMatch(response, STREAM_PATTERN, RegexOptions.IgnoreCase))
		{
			return parser.Parse(response, Scale);
		}
		return Metrology.Data.Snapshot.Invalid(m_dateTime.Now, Scale);
	}
}
