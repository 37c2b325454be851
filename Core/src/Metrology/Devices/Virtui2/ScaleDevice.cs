using System.Text.RegularExpressions;
using Common;
using Core.Connections.Communications;
using Core.Metrology.Data;
using Data;

namespace Core.Metrology.Devices.Virtui2
{
    public class ScaleDevice : IScaleDevice
    {
        /// <summary>
        /// Case-insensitive and unanchored: STX, signs or spaces, seven digits, spaces, dots or
        /// ampersands, then at least two characters and a status from space, I, M, O or Z. Trailing
        /// text is allowed.
        /// </summary>
        private const string STREAM_PATTERN = @"\x02[ -]+[ \.\d\&]{7}.+.+[ IMOZ]+.*";
        private readonly IDateTime m_dateTime;

        /// <summary>
        /// A reply is accepted ending in either CR or CRLF.
        /// </summary>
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

        public string Name => Scale.Name;

        public Scale Scale { get; }

        public int ScaleId => Scale.Id;

        /// <summary>
        /// Never throws. A timeout or link error returns an invalid snapshot stamped now, so
        /// callers see no failure from here.
        /// </summary>
        public Snapshot Request(IIndicatorCommunications connection, IWeightDataParser parser, TimeSpan timeout)
        {
            try
            {
                return ProcessCommandResponse(parser, connection.GetTerminatedData(GetCommand(), 0, timeout, m_terminators));
            }
            catch (Exception)
            {
            }

            return Snapshot.Invalid(m_dateTime.Now, Scale);
        }

        public async Task<Snapshot> RequestAsync(IIndicatorCommunications connection, IWeightDataParser parser, TimeSpan timeout,
            CancellationToken cancellationToken = new())
        {
            try
            {
                return ProcessCommandResponse(parser, await connection.GetTerminatedDataAsync(GetCommand(), 0, timeout, m_terminators, cancellationToken)
                                                                      .ConfigureAwait(false));
            }
            catch (Exception)
            {
            }

            return Snapshot.Invalid(m_dateTime.Now, Scale);
        }

        public void Zero(IIndicatorCommunications connection)
        {
            // Addressed by the scale's channel and ended with CRLF, unlike the CR-only status
            // request.
            connection.SendImmediateCommand($"SC{Scale.Channel}.ZERO\r\n");
        }

        public Task ZeroAsync(IIndicatorCommunications connection, CancellationToken cancellationToken = new())
        {
            return connection.SendImmediateCommandAsync($"SC{Scale.Channel}.ZERO\r\n", cancellationToken);
        }

        private string GetCommand()
        {
            // This is a strange case.  The S\r command that is sent
            // to the Virtui2 is really a Service Command.  It refers
            // to PLS 111.S command SS.  This command states that we
            // should ask for the status command or the S command.
            // In the Magnetek manual, it states that you can have
            // the 80 character status message sent to you once or
            // you can have the response signaled multiple times per
            // second, based on the status.  PLS 555.S6 sts 126 or 084.
            // This is why the regular expression is expecting many
            // characters.
            return $"SC{Scale.Channel}.S\r";
        }

        private Snapshot ProcessCommandResponse(IWeightDataParser parser, string response)
        {
            // Empty or non-matching replies never reach the parser and yield an invalid snapshot.
            if (response.Length > 0 && Regex.IsMatch(response, STREAM_PATTERN, RegexOptions.IgnoreCase))
            {
                return parser.Parse(response, Scale);
            }

            return Snapshot.Invalid(m_dateTime.Now, Scale);
        }
    }
}
