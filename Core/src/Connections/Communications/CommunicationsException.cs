using System;

namespace Core.Connections.Communications
{
  /// <summary>
  /// Thrown when data cannot be sent to the remote device.
  /// </summary>
  public class CommunicationsException : Exception
  {
    public CommunicationsException(string message, Exception innerException) : base(message, innerException)
    {
    }
  }
}
