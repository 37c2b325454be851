using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Core.Connections.Communications
{
  /// <summary>
  /// Adds command and reply operations to the simple interface. In the TCP implementation, every
  /// send throws InvalidOperationException while the connection is closed. Terminated reads return
  /// an empty string on other failures rather than throwing. Immediate commands return false on an
  /// error reply or once the retries are used up.
  /// </summary>
  public interface IIndicatorCommunications : IIndicatorCommunicationsSimple, IDisposable
  {
    /// <summary>
    ///   Writes a command to the device without expecting an immediate response.
    /// </summary>
    /// <param name="command">The command to send.</param>
    /// <returns>The response if successful, otherwise string.Empty.</returns>
    string GetNonTerminatedData(string command);

    /// <summary>
    ///   Writes a command to the device without expecting an immediate response.
    /// </summary>
    /// <param name="command">The command to send.</param>
    /// <param name="characterDelay">The delay between characters sent in milliseconds.</param>
    /// <param name="removeEcho">
    ///   <see langword="true" /> specifies to remove the command echo in the response,
    ///   otherwise <see langword="false" />.
    /// </param>
    /// <param name="waitDelay">The minimum amount of time to wait for a response.</param>
    /// <returns>The response if successful, otherwise <see cref="string.Empty" />.</returns>
    string GetNonTerminatedData(string command, int characterDelay, bool removeEcho, TimeSpan waitDelay);

    /// <summary>
    ///   Asynchronously writes a command to the device without expecting an
    ///   immediate response.
    /// </summary>
    /// <param name="command">The command to send.</param>
    /// <param name="cancellationToken">A token to monitor for cancellation requests.</param>
    /// <returns>
    ///   A <see cref="Task" /> representing the asynchronous get
    ///   response operation.
    /// </returns>
    Task<string> GetNonTerminatedDataAsync(string command, CancellationToken cancellationToken = default);

    /// <summary>
    ///   Asynchronously writes a command to the device without expecting an
    ///   immediate response.
    /// </summary>
    /// <param name="command">The command to send.</param>
    /// <param name="characterDelay">The delay between characters sent in milliseconds.</param>
    /// <param name="removeEcho">
    ///   <see langword="true" /> specifies to remove the command echo in the response,
    ///   otherwise <see langword="false" />.
    /// </param>
    /// <param name="waitDelay">The minimum amount of time to wait for a response.</param>
    /// <param name="cancellationToken">A token to monitor for cancellation requests.</param>
    /// <returns>
    ///   A <see cref="Task" /> representing the asynchronous get
    ///   response operation.
    /// </returns>
    Task<string> GetNonTerminatedDataAsync(string command, int characterDelay, bool removeEcho, TimeSpan waitDelay,
      CancellationToken cancellationToken = default);

    /// <summary>
    ///   Writes a command to the device and waits for response.
    /// </summary>
    /// <param name="command">The command to send.</param>
    /// <returns>The response if successful, otherwise <see cref="string.Empty" />.</returns>
    string GetTerminatedData(string command);

    /// <summary>
    ///   Writes a command to the device and waits for response.
    /// </summary>
    /// <param name="command">The command to send.</param>
    /// <param name="characterDelay">The delay between characters sent in milliseconds.</param>
    /// <param name="responseTimeout">The maximum time to wait for the response.</param>
    /// <param name="terminators">The acceptable terminator combinations for the response.</param>
    /// <returns>The response if successful, otherwise <see cref="string.Empty" />.</returns>
    string GetTerminatedData(string command, int characterDelay, TimeSpan responseTimeout, List<string> terminators);

    /// <summary>
    ///   Asynchronously writes a command to the device and waits for response.
    /// </summary>
    /// <param name="command">The command to send.</param>
    /// <param name="cancellationToken">A token to monitor for cancellation requests.</param>
    /// <returns>A <see cref="Task" /> representing the asynchronous get response operation.</returns>
    Task<string> GetTerminatedDataAsync(string command, CancellationToken cancellationToken = default);

    /// <summary>
    ///   Asynchronously writes a command to the device and waits for response.
    /// </summary>
    /// <param name="command">The command to send.</param>
    /// <param name="characterDelay">The delay between characters sent in milliseconds.</param>
    /// <param name="responseTimeout">The maximum time to wait for the response.</param>
    /// <param name="terminators">The acceptable terminator combinations for the response.</param>
    /// <param name="cancellationToken">A token to monitor for cancellation requests.</param>
    /// <returns>A <see cref="Task" /> representing the asynchronous get response operation.</returns>
    Task<string> GetTerminatedDataAsync(string command, int characterDelay, TimeSpan responseTimeout,
      List<string> terminators, CancellationToken cancellationToken = default);

    /// <summary>
    /// Reports the running length of the reply buffer while a reply is being read. In the TCP
    /// implementation, reads run on thread-pool threads, so handlers are not called on the caller's
    /// thread.
    /// </summary>
    event EventHandler<ReceivingEventArgs>? Receiving;

    /// <summary>
    ///   Writes a command immediately to the device and waits for the "OK" response.
    /// </summary>
    /// <param name="command">The command to send.</param>
    /// <returns>The <see cref="bool" /> result of the command.</returns>
    bool SendImmediateCommand(string command);

    /// <summary>
    ///   Asynchronously writes a command immediately to the device and
    ///   waits for the "OK" response.
    /// </summary>
    /// <param name="command">The command to send.</param>
    /// <param name="cancellationToken">A token to monitor for cancellation requests.</param>
    /// <returns>The <see cref="bool"/> result of the command.</returns>
    Task<bool> SendImmediateCommandAsync(string command, CancellationToken cancellationToken = default);

    /// <summary>
    ///   Writes a command immediately to the device and waits for the "OK" response.
    /// </summary>
    /// <param name="command">The command to send.</param>
    /// <param name="characterDelay">The delay between characters sent in milliseconds.</param>
    /// <param name="responseTimeout">The maximum time to wait for the response.</param>
    /// <param name="maxRetryCount">The number of attempt that should be made if the response is not correct.</param>
    /// <returns>The <see cref="bool" /> result of the command.</returns>
    bool SendImmediateCommand(string command, int characterDelay, TimeSpan responseTimeout, int maxRetryCount);

    /// <summary>
    ///   Asynchronously writes a command immediately to the device and
    ///   waits for the "OK" response.
    /// </summary>
    /// <param name="command">The command to send.</param>
    /// <param name="characterDelay">The delay between characters sent in milliseconds.</param>
    /// <param name="responseTimeout">The maximum time to wait for the response.</param>
    /// <param name="maxRetryCount">The number of attempt that should be made if the response is not correct.</param>
    /// <param name="cancellationToken">A token to monitor for cancellation requests.</param>
    /// <returns>The <see cref="bool"/> result of the command.</returns>
    Task<bool> SendImmediateCommandAsync(string command, int characterDelay, TimeSpan responseTimeout, int maxRetryCount,
      CancellationToken cancellationToken = default);

    /// <summary>
    /// Its event args carry the text of the command.
    /// </summary>
    event EventHandler<SendingEventArgs>? Sending;

    /// <summary>
    ///  Gets or sets the encoding.
    /// </summary>
    Encoding Encoding { get; set; }

    /// <summary>
    ///  Gets a value indicating whether the connection is streaming.
    ///  Streaming connections must be closed before reading or writing.
    /// </summary>
    bool IsStreaming { get; }
  }
}
