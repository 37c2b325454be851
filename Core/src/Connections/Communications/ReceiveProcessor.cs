using System;
using System.Text;

namespace Core.Connections.Communications
{
  /// <summary>
  ///   Provides the base class for communications receiving functions.
  /// </summary>
  public abstract class ReceiveProcessor
  {
    /// <summary>
    /// Raised after each chunk is appended to the reply buffer. A handler that sets Cancel ends the
    /// current receive, and the data read so far is kept.
    /// </summary>
    public event EventHandler<ReceivingEventArgs>? Receiving;

    /// <summary>
    ///   Receives data from the connection.
    /// </summary>
    /// <param name="inputBuffer">The buffer to store incoming data.</param>
    /// <param name="outgoingCommand">The outgoing command.</param>
    public abstract void Receive(StringBuilder inputBuffer, string outgoingCommand);

    /// <summary>
    ///   Gets the last <see cref="ReceiveProcessStatus"/> set during communication.
    /// </summary>
    public abstract ReceiveProcessStatus ReceiveProcessStatus { get; }

    /// <summary>
    ///   Called when a <see cref="ReceivingEventArgs"/> needs to be fired.
    /// </summary>
    /// <param name="e">The event data.</param>
    protected void OnReceiving(ReceivingEventArgs e)
    {
      Receiving?.Invoke(this, e);
    }
  }
}
