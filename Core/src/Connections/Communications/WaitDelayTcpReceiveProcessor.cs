using Ardalis.GuardClauses;
using System;
using System.Diagnostics;
using System.Net.Sockets;
using System.Text;

namespace Core.Connections.Communications;

/// <summary>
///   Provides a <see cref="ReceiveProcessor" /> that employs a wait-delay to determine if the
///   process has completed.
/// </summary>
public class WaitDelayTcpReceiveProcessor : ReceiveProcessor
{
  private readonly Encoding m_encoding;
  private readonly TimeSpan m_waitDelay;
  private readonly NetworkStream m_networkStream;
  private ReceiveProcessStatus m_receiveProcessStatus;

  /// <summary>
  ///   Initializes a new instance of the <see cref="WaitDelayTcpReceiveProcessor" /> class.
  /// </summary>
  /// <param name="waitDelay">The length of time to wait for a response.</param>
  /// <param name="networkStream">An open <see cref="NetworkStream"/> to read from.</param>
  /// <param name="encoding">The encoding.</param>
  public WaitDelayTcpReceiveProcessor(TimeSpan waitDelay, NetworkStream networkStream, Encoding encoding)
  {
    // Zero and negative delays are rejected, so the loop below always waits for some quiet period.
    m_waitDelay = Guard.Against.InvalidInput(waitDelay, nameof(waitDelay), span => span > TimeSpan.Zero);
    m_networkStream = Guard.Against.Null(networkStream, nameof(networkStream));
    m_encoding = encoding;

    StripLinefeeds = true;
  }

  /// <summary>
  ///   Receives data from the connection.
  /// </summary>
  /// <param name="inputBuffer">The buffer to store incoming data.</param>
  /// <param name="outgoingCommand">The outgoing command.</param>
  public override void Receive(StringBuilder inputBuffer, string outgoingCommand)
  {
    Guard.Against.Null(inputBuffer, nameof(inputBuffer));

    // Truncated to whole milliseconds, so 400.9 ms becomes 400.
    var time = (int)m_waitDelay.TotalMilliseconds;
    var inputArray = new byte[1024];
    // One decoder for all reads of this call keeps a character split across two reads whole.
    var decoder = m_encoding.GetDecoder();

    m_receiveProcessStatus = ReceiveProcessStatus.Unknown;

    // Initialize and restart a stopwatch
    var stopWatch = new Stopwatch();
    stopWatch.Start();

    do
    {
      if (m_networkStream.DataAvailable)
      {
        var bytesRead = m_networkStream.Read(inputArray, 0, inputArray.Length);
        var inputChars = new char[m_encoding.GetMaxCharCount(bytesRead)];
        var inputText = new string(inputChars, 0, decoder.GetChars(inputArray, 0, bytesRead, inputChars, 0));

        // Each non-empty read restarts the stopwatch, so Receive returns only after a full
        // waitDelay with no data. A device that sends continuously keeps it reading until a
        // handler cancels.
        if (inputText.Length > 0)
        {
          stopWatch.Reset();
          stopWatch.Start();
        }

        if (StripLinefeeds)
        {
          inputText = inputText.Replace("\n", "");
        }

        inputBuffer.Append(inputText);

        var receivingEventArgs = new ReceivingEventArgs(inputBuffer.Length, false);
        OnReceiving(receivingEventArgs);
        if (receivingEventArgs.Cancel)
        {
          m_receiveProcessStatus = ReceiveProcessStatus.Cancelled;
          return;
        }

        // Clear the buffer
        Array.Clear(inputArray, 0, inputArray.Length);
      }
    } while (stopWatch.Elapsed.TotalMilliseconds <= time);
    // Reaching the quiet period always counts as success, even when nothing was received.
    m_receiveProcessStatus = ReceiveProcessStatus.Success;
  }

  /// <summary>
  ///   Gets the last <see cref="ReceiveProcessStatus" /> set during
  ///   communication.
  /// </summary>
  public override ReceiveProcessStatus ReceiveProcessStatus => m_receiveProcessStatus;

  /// <summary>
  ///   Gets or sets a value indicating whether line feed characters should be
  ///   stripped from the input buffer before processing.
  /// </summary>
  public bool StripLinefeeds { get; set; }
}
