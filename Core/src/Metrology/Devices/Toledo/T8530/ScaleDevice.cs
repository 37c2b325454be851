/*
 * Requests a weight frame by sending a single 0x05 character and reads until a carriage return or
 * CRLF. The reply goes to the injected parser only when it contains a frame of the expected shape.
 * Any exception, including cancellation of the async call, is caught and becomes an invalid
 * snapshot stamped with the current time.
 */
using System.Text.RegularExpressions;
using Common;
using Core.Connections.Communications;
using Core.Metrology.Data;
using Data;

namespace Core.Metrology.Devices.Toledo.T8530;

public class ScaleDevice : IScaleDevice
{
    /// <summary>
    /// The leading .* lets other characters precede the frame. After 0x02 come any three
    /// characters, then six spaces, dots or digits, then six spaces or digits, with anything
    /// allowed after.
    /// </summary>
    private const string STREAM_PATTERN = ".*\\x02...[\\x20\\.\\d]{6}[\\x20\\d]{6}";
    private const string STREAM_FRAME_REQUEST_COMMAND = "\x05";

    private readonly IDateTime m_dateTime;
    private readonly List<string> m_terminators = new()
    {
        "\r",
        "\r\n"
    };

    public ScaleDevice(IDateTime dateTime, Scale scale)
    {
        m_dateTime = dateTime;
        Scale = scale;
    }

    public Snapshot Request(IIndicatorCommunications connection, IWeightDataParser parser, TimeSpan timeout)
    {
        try
        {
            return ProcessCommandResponse(parser, connection.GetTerminatedData(GetCommand(), 0, timeout, m_terminators));
        }
        catch (Exception)
        {
            //ignore
        }
            
        return Snapshot.Invalid(m_dateTime.Now, Scale);
    }

    public async Task<Snapshot> RequestAsync(IIndicatorCommunications connection, IWeightDataParser parser, TimeSpan timeout, CancellationToken cancellationToken = default)
    {
        try
        {
            var results = await connection.GetTerminatedDataAsync(GetCommand(), 0, timeout, m_terminators, cancellationToken)
                .ConfigureAwait(false);

            return ProcessCommandResponse(parser, results);
        }
        catch (Exception)
        {
            //ignore
        }
            
        return Snapshot.Invalid(m_dateTime.Now, Scale);
    }

    public void Zero(IIndicatorCommunications connection)
    {
        // not implemented
    }

    public Task ZeroAsync(IIndicatorCommunications connection, CancellationToken cancellationToken = default)
    {
        return Task.CompletedTask;
    }

    public string Name => Scale.Name;

    public Scale Scale { get; }

    public int ScaleId => Scale.Id;

    private static string GetCommand()
    {
        return STREAM_FRAME_REQUEST_COMMAND;
    }

    private Snapshot ProcessCommandResponse(IWeightDataParser parser, string response)
    {
        // Empty replies are rejected before the regex runs and become an invalid snapshot.
        if (response.Length > 0 && Regex.IsMatch(response, STREAM_PATTERN, RegexOptions.IgnoreCase))
        {
            return parser.Parse(response, Scale);
        }

        return Snapshot.Invalid(m_dateTime.Now, Scale);
    }
}
