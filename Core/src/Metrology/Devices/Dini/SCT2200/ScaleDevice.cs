using System.Text.RegularExpressions;
using Common;
using Core.Connections.Communications;
using Core.Metrology.Data;
using Data;

namespace Core.Metrology.Devices.Dini.SCT2200;

//Streaming Format 
//ADR, STAT, MODE, WEIGHT,Unit
//01,ST,GS,  4000.00,LB
public class ScaleDevice : IScaleDevice
{
    /// <summary>
    /// Same pattern pieces as the parser; they must stay identical or frames accepted here will be
    /// rejected there.
    /// </summary>
    const string ADDRESS_REGEX = @"([ \d]{0,2})\,?";     // address (always 2 characters long) and its comma.
    const string STATUS_REGEX = @"(\w{2})\,";             // status string (2 letters followed by a comma). 
    const string WEIGH_MODE_REGEX = @"(\w{2})\,";         // weigh mode string (2 letters followed by a comma).
    const string LIVE_WEIGHT_REGEX = @"([ \.\-\d]{8})\,"; // live weight (unscaled binary), signed 32bit.
    const string UNITS_REGEX = @"(lb|kg).*";                  // units string (either lb or kg) - a cr/lf with be at the end or if in junk at the end.

    const string STREAM_REGEX = ("^" +
    ADDRESS_REGEX +    // address (always 2 characters long).
    STATUS_REGEX +    // status string (2 letters followed by a comma).
    WEIGH_MODE_REGEX +    // weigh mode string (2 letters followed by a comma).
    LIVE_WEIGHT_REGEX +   // live weight (unscaled binary), signed 32bit.
    UNITS_REGEX);         // units string (either lb or kg) - a cr/lf with be at the end or if in junk at the end.


// Explanation of STREAM_REGEX
// All regex expression are wrapped in ( ) for capture.
// A sequence of expression is iterative.
// [...] denotes a character class.
// . match any character except newline character (\n)
// - match the character specified
// \ means the next char is a character class, ex. d = digits (match any digit)
// \w match any word character (a-zA-Z_) same as [a-zA-Z_]
// Literal characters are not escaped, they are matched on the stream itself.
// ^ match at beginning of line or the beginning of the string in non-multiline mode.
// $ match at end of the line or at the end of the string in non-multiline mode.
// ( - begin capture of subpattern within a pattern.
// ) - end capture of subpattern.
// \< start of word.
// \> end of word.
// pattern + - match the pattern 1 or more times. If possible, the matcher will match as many times as possible.
// pattern ? - match the pattern once or not at all.

    private readonly IDateTime m_dateTime;
    private readonly List<string> m_terminators = new()
    {
        "\r",
        "\r\n"
    };
    /// <summary>
    /// Zero is sent as raw data with CRLF; no reply is read.
    /// </summary>
    const string ZERO_COMMAND = "Z\r\n";

    public ScaleDevice(IDateTime dateTime, Scale scale)
    {
        m_dateTime = dateTime;
        Scale = scale;
    }

    /// <summary>
    /// Errors from the link or the parser become an invalid snapshot.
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

    public async Task<Snapshot> RequestAsync(IIndicatorCommunications connection, IWeightDataParser parser, TimeSpan timeout, CancellationToken token = default)
    {
        try
        {
            var results = await connection.GetTerminatedDataAsync(GetCommand(), 0, timeout, m_terminators, token)
                .ConfigureAwait(false);

            return ProcessCommandResponse(parser, results);
        }
        catch (Exception)
        {
            //ignore
        }

        return Snapshot.Invalid(m_dateTime.Now, Scale);
    }

    /// <summary>
    /// Written without waiting for a reply, so success is not confirmed.
    /// </summary>
    public void Zero(IIndicatorCommunications connection)
    {
        connection.SendData(ZERO_COMMAND, 0);
    }

    public async Task ZeroAsync(IIndicatorCommunications connection, CancellationToken cancellationToken = default)
    {
        await connection.SendDataAsync(ZERO_COMMAND, 0, cancellationToken);
    }

    public string Name => Scale.Name;

    public Scale Scale { get; }

    public int ScaleId => Scale.Id;

    /// <summary>
    /// Polls with "READ" plus CR for one weight frame.
    /// </summary>
    private string GetCommand()
    {
        return "READ\r";
    }

    /// <summary>
    /// No empty-string check is needed here because an empty reply cannot satisfy the anchored
    /// pattern.
    /// </summary>
    private Snapshot ProcessCommandResponse(IWeightDataParser parser, string response)
    {
        if (Regex.IsMatch(response, STREAM_REGEX, RegexOptions.IgnoreCase))
        {
            return parser.Parse(response, Scale);
        }

        return Snapshot.Invalid(m_dateTime.Now, Scale);
    }
}
