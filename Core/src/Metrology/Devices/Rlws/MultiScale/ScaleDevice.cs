using System.Text.RegularExpressions;
using Common;
using Core.Connections.Communications;
using Core.Metrology.Data;
using Data;

namespace Core.Metrology.Devices.Rlws.MultiScale;

//SGF# 3221 (select master channel, scales are not individually addressable) CRLF = \r\n
//(STX)CCCCCCCC[sp]unit[sp](moz)(CR)(LF) (ASCII, duress)
//00000.0[sp]lb[sp]n (m | o | z) (cr) (lf)
public class ScaleDevice : IScaleDevice
{
    /// <summary>
    /// The request is this prefix followed by the scale's channel and a CR, e.g. channel 2 gives
    /// "SF#2\r".
    /// </summary>
    private const string COMMAND_BASE = "SF#";
    /// <summary>
    /// Same frame check as the single-scale driver, since both feed the shared fixed-offset parser.
    /// </summary>
    private const string STREAM_PATTERN = "\\x02[ -]+[ \\.\\d\\&]{7}.+.+[ IMOZ]+.*";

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

    /// <summary>
    /// Failures are swallowed and reported as an invalid snapshot for this scale.
    /// </summary>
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

    /// <summary>
    /// Cancellation is caught as well, so the caller sees an invalid snapshot rather than an
    /// exception.
    /// </summary>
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

    /*If in Un-Metered Batching Mode:  expecting these commands + \r 
     KBASE
     Kn  (where n = 1,2,3 or 4 depending on the scale)
     KENTER
     KZERO
     KENTER
    */

    /*If in Metered Batching Mode:   send these commands + \r
     KBASE
     Kn*   (where n = 1,2,3 or 4 depending on the scale)
     KENTER
     KZERO
     KENTER
    */
    public void Zero(IIndicatorCommunications connection)
    {
        //Go to Base Menu
        connection.SendImmediateCommand("KBASE\r");

        // Selects the scale by its channel number; this step must come after the base menu and
        // before the first ENTER.
        connection.SendImmediateCommand($"K{Scale.Channel}\r");

        //Select the scale
        connection.SendImmediateCommand("KENTER\r");

        //Send the zeroing command
        connection.SendImmediateCommand("KZERO\r");

        //Commit zeroing command
        connection.SendImmediateCommand("KENTER\r");
    }

    /// <summary>
    /// Same five-step sequence as Zero; each send is awaited so the order reaches the indicator
    /// unchanged.
    /// </summary>
    public async Task ZeroAsync(IIndicatorCommunications connection, CancellationToken cancellationToken = default)
    {
        //Go to Base Menu
        await connection.SendImmediateCommandAsync("KBASE\r", cancellationToken)
            .ConfigureAwait(false);

        await connection.SendImmediateCommandAsync($"K{Scale.Channel}\r", cancellationToken)
            .ConfigureAwait(false);

        //Select the scale
        await connection.SendImmediateCommandAsync("KENTER\r", cancellationToken)
            .ConfigureAwait(false);

        //Send the zeroing command
        await connection.SendImmediateCommandAsync("KZERO\r", cancellationToken)
            .ConfigureAwait(false);
        
        //Commit zeroing command
        await connection.SendImmediateCommandAsync("KENTER\r", cancellationToken)
            .ConfigureAwait(false);
    }

    public string Name => Scale.Name;

    public Scale Scale { get; }

    public int ScaleId => Scale.Id;

    /// <summary>
    /// The channel is part of the request, so each scale device polls only its own channel.
    /// </summary>
    private string GetCommand()
    {
        return COMMAND_BASE + Scale.Channel + "\r";
    }

    private Snapshot ProcessCommandResponse(IWeightDataParser parser, string response)
    {
        if (response.Length > 0 && Regex.IsMatch(response, STREAM_PATTERN, RegexOptions.IgnoreCase))
        {
            return parser.Parse(response, Scale);
        }

        return Snapshot.Invalid(m_dateTime.Now, Scale);
    }
}
