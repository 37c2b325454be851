using Ardalis.GuardClauses;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net.Sockets;
using System.Text;

namespace Core.Connections.Communications;

/// <summary>
///   Provides a <see cref="ReceiveProcessor" /> that employs a 
///   pre-defined response timeout with terminating characters.
/// </summary>
public class ResponseTimeoutTcpReceiveProcessor : ReceiveProcessor
{
  private readonly Encoding m_encoding;
  private readonly NetworkStream m_networkStream;
  private readonly TimeSpan m_responseTimeout;
  private readonly List<string> m_terminators;
  private ReceiveProcessStatus m_receiveProcessStatus;

  /// <summary>
  ///   Initializes a new instance of the
  ///   <see
  ///     cref="ResponseTimeoutTcpReceiveProcessor" />
  ///   class.
  /// </summary>
  /// <param name="responseTimeout">
  ///   The maximum length of time to wait for
  ///   response
  ///   data.
  /// </param>
  /// <param name="terminators">
  ///   The list of terminators to indicate that
  ///   all
  ///   data has been received.
  /// </param>
  /// <param name="networkStream">An open <see cref="NetworkStream"/> to read from.</param>
  /// <param name="encoding">The encoding.</param>
  public ResponseTimeoutTcpReceiveProcessor(
    TimeSpan responseTimeout,
    List<string> terminators,
    NetworkStream networkStream,
    Encoding encoding)
  {
    Guard.Against.Null(networkStream, nameof(networkStream));
    Guard.Against.Null(terminators, nameof(terminators));

    m_responseTimeout = responseTimeout;
    m_terminators = terminators;
    m_networkStream = networkStream;
    m_encoding = encoding;
    // With this on, "\n" is removed before the terminator check, so a "\r\n" terminator can never
    // match and "\r" is what ends a reply.
    StripLinefeeds = true;
  }

  /// <summary>
  ///   Receives data from the connection.
  /// </summary>
  /// <param name="inputBuffer">The buffer to store incoming data.</param>
  /// <param name="outgoingCommand">The command that has been sent.</param>
  public override void Receive(StringBuilder inputBuffer, string outgoingCommand)
  {
    Guard.Against.Null(outgoingCommand, nameof(outgoingCommand));
    Guard.Against.Null(inputBuffer, nameof(inputBuffer));

    try
    {
      var inputArray = new byte[1024];
      // One decoder for all reads of this call keeps a character split across two reads whole.
      var decoder = m_encoding.GetDecoder();

      // The status is reset on every call, which lets one processor be reused across the retries
      // of a command.
      m_receiveProcessStatus = ReceiveProcessStatus.Unknown;

      // Initialize and restart a stopwatch
      var stopWatch = new Stopwatch();
      stopWatch.Start();

      // Busy-polls DataAvailable with no sleep. The timeout runs from the start of the call and is
      // not extended by incoming data.
      do
      {
        if (m_networkStream.DataAvailable)
        {
          var bytesRead = m_networkStream.Read(inputArray, 0, inputArray.Length);
          var inputChars = new char[m_encoding.GetMaxCharCount(bytesRead)];
          var inputText = new string(inputChars, 0, decoder.GetChars(inputArray, 0, bytesRead, inputChars, 0));

          if (StripLinefeeds)
          {
            inputText = inputText.Replace("\n", "");
          }

          inputBuffer.Append(inputText);

          if (inputBuffer.Length > 0)
          {
            var receivingEventArgs = new ReceivingEventArgs(inputBuffer.Length, false);
            OnReceiving(receivingEventArgs);
            if (receivingEventArgs.Cancel)
            {
              m_receiveProcessStatus = ReceiveProcessStatus.Cancelled;
              return;
            }

            var buffer = inputBuffer.ToString();
            // If the echo is present, the command's own length is skipped before looking for a
            // terminator. For example, with command "ZERO\r" and buffer "ZERO\rOK\r", the search
            // runs on "OK\r". Without the skip, the command's own CR would end the read before the
            // reply arrived. The skip assumes the echo sits at the start of the buffer.
            if (buffer.Contains(outgoingCommand))
            {
              // The current command is in the buffer, so make
              // sure that it hasn't been split arbitrarily.
              var echoBuffer =
                buffer.Substring(outgoingCommand.Length, buffer.Length - outgoingCommand.Length);
              var hasTerminator =
                m_terminators.Any(terminator => echoBuffer.Contains(terminator));
              if (hasTerminator)
              {
                // If has terminator, transaction is considered a success
                m_receiveProcessStatus = ReceiveProcessStatus.Success;
                break;
              }
            }
            else
            {
              // With no echo in the buffer, a terminator anywhere ends the read.
              var hasTerminator =
                m_terminators.Any(terminator => buffer.Contains(terminator));
              if (hasTerminator)
              {
                // If has terminator, transaction is considered a success
                m_receiveProcessStatus = ReceiveProcessStatus.Success;
                break;
              }
            }
          }

          // Clear the buffer
          Array.Clear(inputArray, 0, inputArray.Length);
        }
      } while (stopWatch.Elapsed.TotalMilliseconds <= m_responseTimeout.TotalMilliseconds);
      // Check if we timed out because of nothing received or lag
      if (m_receiveProcessStatus != ReceiveProcessStatus.Success)
      {
        m_receiveProcessStatus = ReceiveProcessStatus.TimeoutElapsed;
      }
    }
    catch (Exception)
    {
      // Read errors are not rethrown. Callers get whatever was appended before the failure, with
      // the status set to Unknown.
      m_receiveProcessStatus = ReceiveProcessStatus.Unknown;
    }
  }

  /// <summary>
  ///   Gets the last <see cref="ReceiveProcessStatus" /> set during
  ///   communication.
  /// </summary>
  public override ReceiveProcessStatus ReceiveProcessStatus => m_receiveProcessStatus;

  /// <summary>
  /// Gets or sets a value indicating whether line feed characters should be
  /// stripped from the input buffer before processing.
  /// </summary>
  public bool StripLinefeeds { get; set; }
}
