/*
 * Carries the command text for a Sending event on indicator communications.
 */
using System;

namespace Core.Connections.Communications
{
  public class SendingEventArgs : EventArgs
  {
    public SendingEventArgs(string command)
    {
      Command = command;
    }

    public string Command { get; }
  }
}
