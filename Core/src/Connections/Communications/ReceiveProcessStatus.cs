/*
 * Outcomes a receive processor records for its most recent Receive call.
 */
namespace Core.Connections.Communications
{
  public enum ReceiveProcessStatus
  {
    Unknown,
    Cancelled,
    Success,
    Failure,
    TimeoutElapsed
  }
}
