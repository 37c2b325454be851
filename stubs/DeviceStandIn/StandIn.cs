// Stand-in for a weighing indicator or a LaserLight 2 remote display, for runs and tests on this
// machine. It is no device: as an indicator it answers every command with one fixed frame (and
// "OK\r" to a zero or key command); as a remote display it only records what arrives.
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;

namespace DeviceStandIn;

public sealed class StandIn : IDisposable
{
    private readonly TcpListener m_listener;
    private readonly string? m_reply;
    private readonly StringBuilder m_received = new();
    private readonly List<TcpClient> m_clients = new();
    private readonly CancellationTokenSource m_stop = new();

    /// <summary>
    /// Listens on 127.0.0.1 at the port (0 picks a free one). With a reply it acts as an
    /// indicator, without one as a remote display.
    /// </summary>
    public StandIn(int port, string? reply)
    {
        m_reply = reply;
        m_listener = new TcpListener(IPAddress.Loopback, port);
        m_listener.Start();
        _ = AcceptAsync();
    }

    /// <summary>
    /// Raised with every chunk that arrives.
    /// </summary>
    public event Action<string>? ChunkReceived;

    public int Port => ((IPEndPoint)m_listener.LocalEndpoint).Port;

    /// <summary>
    /// Everything received so far, in order.
    /// </summary>
    public string Received
    {
        get { lock (m_received) { return m_received.ToString(); } }
    }

    /// <summary>
    /// Turns C# escapes such as \x02, \r and \n into the characters they stand for.
    /// </summary>
    public static string Unescape(string text) => Regex.Unescape(text);

    /// <summary>
    /// Shows control characters as escapes, e.g. STX as \x02 and CR as \r.
    /// </summary>
    public static string Escape(string text) => string.Concat(text.Select(c => c switch
    {
        '\r' => "\\r",
        '\n' => "\\n",
        _ when char.IsControl(c) => $"\\x{(int)c:x2}",
        _ => c.ToString()
    }));

    /// <summary>
    /// Stops listening and drops every connection, as a device that goes silent.
    /// </summary>
    public void Dispose()
    {
        m_stop.Cancel();
        m_listener.Stop();
        lock (m_clients)
        {
            m_clients.ForEach(client => client.Dispose());
        }
    }

    private async Task AcceptAsync()
    {
        try
        {
            while (!m_stop.IsCancellationRequested)
            {
                var client = await m_listener.AcceptTcpClientAsync(m_stop.Token);
                lock (m_clients)
                {
                    m_clients.Add(client);
                }
                _ = ServeAsync(client);
            }
        }
        catch (Exception) when (m_stop.IsCancellationRequested)
        {
        }
    }

    private async Task ServeAsync(TcpClient client)
    {
        try
        {
            var stream = client.GetStream();
            var buffer = new byte[1024];
            int count;
            while ((count = await stream.ReadAsync(buffer, m_stop.Token)) > 0)
            {
                var chunk = Encoding.UTF8.GetString(buffer, 0, count);
                lock (m_received)
                {
                    m_received.Append(chunk);
                }
                ChunkReceived?.Invoke(chunk);

                if (m_reply is not null)
                {
                    var isZeroOrKey = chunk.StartsWith('K') || chunk.StartsWith('Z') || chunk.Contains("ZERO");
                    await stream.WriteAsync(Encoding.UTF8.GetBytes(isZeroOrKey ? "OK\r" : m_reply), m_stop.Token);
                }
            }
        }
        catch (Exception)
        {
            // The server closed the connection or the stand-in is stopping.
        }
        finally
        {
            client.Dispose();
        }
    }
}
