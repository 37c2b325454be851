using System;

namespace Core.Connections.Communications
{
  /// <summary>
  /// Provides data for a <see cref="ReceiveProcessor.Receiving"/> event.
  /// </summary>
  public class ReceivingEventArgs : EventArgs
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="ReceivingEventArgs"/>.
    /// </summary>
    /// <param name="bytesReceived">The total number of bytes received.</param>
    /// <param name="cancel">True if the current command should be stopped, otherwise false.</param>
    public ReceivingEventArgs(int bytesReceived, bool cancel)
    {
      // The processors pass the total length of the reply buffer in characters after line-feed
      // stripping. This is not the byte count of the last read.
      BytesReceived = bytesReceived;
      Cancel = cancel;
    }

    /// <summary>
    /// Gets the number of bytes received.
    /// </summary>
    public int BytesReceived { get; }

    /// <summary>
    /// Gets or sets a value indicating whether the data processing should be cancelled.
    /// </summary>
    public bool Cancel { get; set; }
  }
}
