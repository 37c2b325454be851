/*
 * Polls one scale by sending a fixed request, reading until a carriage return or CRLF, and handing
 * the reply to the injected parser only when it matches the expected frame shape. Any exception
 * during the exchange is caught and reported as an invalid snapshot stamped with the current time.
 */
using System.Text.RegularExpressions;
using Common;
using Core.Connections.Communications;
using Core.Metrology.Data;
using Data;

namespace Core.Metrology.Devices.Rlws.SingleScale;

//Single-Scale Mode (ST-70) - 2361
//(0x02)SG#
//00000.0[sp]lb[sp]n (m | o | z) (cr) (lf)

public class ScaleDevice : IScaleDevice
{
    private const string COMMAND = "S\r";
    /// <summary>
    /// The pattern is unanchored and case-insensitive. It looks for a 0x02 character, one or more
    /// spaces or minus signs, and seven spaces, dots, digits or ampersands. These must be followed
    /// by at least two characters before a space or I, M, O or Z.
    /// </summary>
    private const string STREAM_PATTERN = "\\x02[ -]+[ \\.\\d\\&]{7}.+.+[ IMOZ]+.*";
    private const string ZERO_COMMAND = "KZERO\r";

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
            // Cancellation surfaces as an exception here too, so a cancelled request returns an
            // invalid snapshot instead of throwing.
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
        connection.SendImmediateCommand(ZERO_COMMAND);
    }

    public Task ZeroAsync(IIndicatorCommunications connection, CancellationToken cancellationToken = default)
    {
        return connection.SendImmediateCommandAsync(ZERO_COMMAND, cancellationToken);
    }
        
    public string Name => Scale.Name;

    public Scale Scale { get; }

    public int ScaleId => Scale.Id;

    private static string GetCommand()
    {
        return COMMAND;
    }

    private Snapshot ProcessCommandResponse(IWeightDataParser parser, string response)
    {
        // An empty reply skips the regex and gives an invalid snapshot.
        if (response.Length > 0 && Regex.IsMatch(response, STREAM_PATTERN, RegexOptions.IgnoreCase))
        {
            return parser.Parse(response, Scale);
        }

        return Snapshot.Invalid(m_dateTime.Now, Scale);
    }
}
