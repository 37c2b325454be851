/*
 * Drives IndicatorCommunicationsTcp over loopback TCP against a StandIn that answers with a fixed
 * reply and records every byte it receives in Received. Each test opens a connection to the
 * StandIn's Port, sends a command, and checks both the returned text and the Received log. The
 * last test never calls Open, and it expects every send or read to throw
 * InvalidOperationException.
 */
using Core.Connections.Communications;
using DeviceStandIn;

namespace Tests;

/// <summary>
/// IndicatorCommunicationsTcp against a stand-in on a loopback port.
/// </summary>
public class CommunicationsTests
{
    [Fact]
    public void TerminatedReplyIsReturnedAndZeroCommandsAreConfirmed()
    {
        using var indicator = new StandIn(0, "\x02    12.5LG \r\n");
        using var connection = new IndicatorCommunicationsTcp("127.0.0.1", indicator.Port);
        connection.Open();

        // The reply ends in \r\n, but the default terminated read returns it only up to and
        // including the \r, so the trailing \n is left out of the result.
        Assert.Equal("\x02    12.5LG \r", connection.GetTerminatedData("S\r"));
        // The reply is not ??\r, so SendImmediateCommand reads true. Received then shows both
        // commands in the order they were sent, with nothing between them.
        Assert.True(connection.SendImmediateCommand("KZERO\r"));
        Assert.Equal("S\rKZERO\r", indicator.Received);
    }

    [Fact]
    public async Task ErrorReplyRefusesAnImmediateCommand()
    {
        using var indicator = new StandIn(0, "??\r");
        using var connection = new IndicatorCommunicationsTcp("127.0.0.1", indicator.Port);
        connection.Open();

        Assert.False(await connection.SendImmediateCommandAsync("XYZ\r"));
    }

    [Fact]
    public void NonTerminatedReplyComesBackWithoutTheEcho()
    {
        using var indicator = new StandIn(0, "S\r    12.5LG");
        using var connection = new IndicatorCommunicationsTcp("127.0.0.1", indicator.Port);
        connection.Open();

        // The StandIn's reply starts with an S\r echo. With the true argument the read strips it
        // and returns only the text after it.
        Assert.Equal("    12.5LG", connection.GetNonTerminatedData("S\r", 0, true, TimeSpan.FromSeconds(2)));
    }

    [Fact]
    public void AnEchoWithoutAReplyEndsTheReadEmpty()
    {
        using var indicator = new StandIn(0, "S\r");
        using var connection = new IndicatorCommunicationsTcp("127.0.0.1", indicator.Port);
        connection.Open();

        // The read runs on a task so that a hang shows up as a failed Wait and not as a stuck
        // test. With a 300 ms timeout and a \r terminator, a reply that is only the echo gives an
        // empty string.
        var read = Task.Run(() => connection.GetTerminatedData("S\r", 0, TimeSpan.FromMilliseconds(300), ["\r"]));

        Assert.True(read.Wait(TimeSpan.FromSeconds(5)));
        Assert.Equal("", read.Result);
    }

    [Fact]
    public void SendingOnAClosedConnectionThrows()
    {
        // Open is never called, so each of the three calls meets a closed connection.
        using var connection = new IndicatorCommunicationsTcp("127.0.0.1", 9);

        Assert.Throws<InvalidOperationException>(() => connection.SendData("S\r", 0));
        Assert.Throws<InvalidOperationException>(() => connection.GetTerminatedData("S\r"));
        Assert.Throws<InvalidOperationException>(() => connection.SendImmediateCommand("KZERO\r"));
    }
}
