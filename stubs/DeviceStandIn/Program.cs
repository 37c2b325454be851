// Stand-in for a weighing indicator or a remote display: dotnet run -- <port> [reply]
using DeviceStandIn;

if (args.Length < 1 || !int.TryParse(args[0], out var port))
{
    Console.Error.WriteLine("usage: DeviceStandIn <port> [reply]");
    return 2;
}

var reply = args.Length > 1 ? StandIn.Unescape(args[1]) : null;
using var standIn = new StandIn(port, reply);
standIn.ChunkReceived += chunk => Console.WriteLine($"received {StandIn.Escape(chunk)}");
Console.WriteLine($"listening on 127.0.0.1:{standIn.Port} as {(reply is null ? "a remote display" : "an indicator")}");

await Task.Delay(Timeout.Infinite);
return 0;
