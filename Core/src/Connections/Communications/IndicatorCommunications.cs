using System;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Ardalis.GuardClauses;

namespace Core.Connections.Communications
{
    /// <summary>
    /// Base class for communicating with the attached electronic indicator.
    /// </summary>
    public abstract class IndicatorCommunications
    {
        #region CONSTRUCTORS

        /// <summary>
        /// Initializes a new instance of the <see cref="IndicatorCommunications"/> class.
        /// </summary>
        protected IndicatorCommunications()
        {
            // UTF-8 is the default. The property is settable, so callers may switch it after
            // construction.
            Encoding = Encoding.UTF8;
        }

        #endregion

        #region UTILITIES

        /// <summary>
        /// Prepares the outgoing command by inspecting and replacing the
        /// end of line terminators appropriately.
        /// </summary>
        /// <param name="command">A string value which represents the command
        /// to be issued to the attached electronic indicator.</param>
        /// <returns>A string value which represents the command that was sent
        /// to the attached electronic indicator.</returns>
        public static string PrepareOutgoingCommand(string command)
        {
            // A trailing CR LF is cut to CR by removing only the final character. For example,
            // "ZERO\r\n" becomes "ZERO\r".
            if (command.EndsWith("\r\n"))
            {
                command = command.Substring(0, command.Length - 1);
            }

            // Commands always end in a single CR. "ZERO" becomes "ZERO\r", while "ZERO\n" becomes
            // "ZERO\n\r".
            if (!command.EndsWith("\r"))
            {
                command += "\r";
            }

            return command;
        }

        #endregion

        #region EVENTS

        /// <summary>
        /// Occurs when the communication layer is receiving external data
        /// from the attached electronic indicator.
        /// </summary>
        public event EventHandler<ReceivingEventArgs> Receiving;

        /// <summary>
        /// Occurs when communications is sending data out to the attached electronic
        /// indicator.
        /// </summary>
        public event EventHandler<SendingEventArgs> Sending;

        /// <summary>
        /// Raises the Receiving event.
        /// </summary>
        /// <param name="e">A ReceivingEventArgs instance that contains the event data.</param>
        protected void OnReceiving(ReceivingEventArgs e)
        {
            // The handler list is read once, so an unsubscribe between the null check and the call
            // cannot cause a null dereference.
            Receiving?.Invoke(this, e);
        }

        /// <summary>
        /// Raises the Sending event.
        /// </summary>
        /// <param name="e">A SendingEventArgs instance that contains the event data.</param>
        protected void OnSending(SendingEventArgs e)
        {
            Sending?.Invoke(this, e);
        }

        #endregion
        #region METHODS
        /// <summary>
        /// Sends the data.
        /// </summary>
        /// <param name="data">A string value containing the data to be sent.</param>
        /// <returns>A string value containing the response from the electronic
        /// indicator to the sent data.</returns>
        public virtual string SendData(string data, int characterDelay)
        {
            // The open check comes before the null check, so a closed connection throws
            // InvalidOperationException even for null data.
            if (!IsOpen)
            {
                throw new InvalidOperationException("Can not send data while the connection is closed.");
            }

            Guard.Against.Null(data);
            // Handlers see the trimmed text, but the untrimmed data goes to SendDataImpl. The
            // event runs on the caller's thread before sending, so an exception from a handler
            // stops the send.
            OnSending(new SendingEventArgs(data.Trim()));

            return SendDataImpl(data, characterDelay);
        }

        /// <summary>
        /// Sends the data asynchronously.
        /// </summary>
        /// <param name="data">A string value containing the data to be sent.</param>
        /// <returns>A string value containing the response from the electronic
        /// indicator to the sent data.</returns>
        public Task<string> SendDataAsync(
                string            data,
                int               characterDelay,
                CancellationToken token = default)
        {
            // The checks and the Sending event run synchronously. Their exceptions are thrown from
            // this call, not stored in the returned task.
            if (!IsOpen)
            {
                throw new InvalidOperationException("Can not send data while the connection is closed.");
            }

            Guard.Against.Null(data);
            OnSending(new SendingEventArgs(data.Trim()));

            return SendDataAsyncImpl(data, characterDelay, token);
        }

        /// <summary>
        /// Sends the data.
        /// </summary>
        /// <param name="data">A string value containing the data to be sent.</param>
        /// <returns>A string value containing the response from the electronic
        /// indicator to the sent data.</returns>
        protected abstract string SendDataImpl(string data, int characterDelay);

        /// <summary>
        /// Sends the data asynchronously.
        /// </summary>
        /// <param name="data">A string value containing the data to be sent.</param>
        /// <returns>A string value containing the response from the electronic
        /// indicator to the sent data.</returns>
        protected abstract Task<string> SendDataAsyncImpl(
                string            data,
                int               characterDelay,
                CancellationToken token = default);
        #region Private Methods

        /// <summary>
        /// WriteCommandToDevice.
        /// </summary>
        /// <param name="command">string of command.</param>
        /// <param name="removeEcho">bool of removeEcho.</param>
        /// <param name="receiveProcessor">The receive Processor.</param>
        /// <returns>string of data response.</returns>
        protected abstract string WriteCommandToDevice(
            string command,
            int characterDelay,
            bool removeEcho,
            ReceiveProcessor receiveProcessor);

        #endregion
        /// <summary>
        /// Strips the echo.
        /// </summary>
        /// <param name="command">The command.</param>
        /// <param name="data">The data.</param>
        /// <returns>string value representing the data stripped of echo.</returns>
        protected string StripEcho(string command, string data)
        {
            // The reply is stripped only when it starts with the whole command. Otherwise it is
            // returned unchanged. The comparison is ordinal: a culture comparison ignores control
            // characters, so a one-character command such as ENQ matched every reply.
            if (data.StartsWith(command, StringComparison.Ordinal))
            {
                return data.Substring(command.Length);
            }

            return data;
        }
        #endregion
        #region PROPERTIES

        public abstract bool IsOpen { get; }

        /// <summary>
        /// Gets or sets the encoding.
        /// </summary>
        /// <value>The encoding.</value>
        public Encoding Encoding { get; set; }

        #endregion
    }
}
