/*
 * Talks to an indicator over one IPv4 TCP socket. Open connects the socket, and each command call
 * wraps that socket in a short-lived NetworkStream that does not own it; Close or Dispose shuts
 * the socket down. Every request goes through WriteCommandToDevice, which sends the command and
 * then reads the reply with one of two receive processors: a wait-delay one that reads until the
 * line goes quiet, or a response-timeout one that reads until a terminator arrives or time runs
 * out. The short overloads fill in fixed defaults, and the async forms run the same blocking
 * exchange on the thread pool. The public command methods throw InvalidOperationException when the
 * socket is not connected.
 */
using Ardalis.GuardClauses;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Core.Connections.Communications
{
  public class IndicatorCommunicationsTcp : IndicatorCommunications, IIndicatorCommunications
  {
    /// <summary>
    /// Fixed at construction; Open reconnects to this same endpoint each time it builds a new
    /// socket.
    /// </summary>
    private readonly IPEndPoint m_remoteEndpoint;
    private bool m_disposed;
    /// <summary>
    /// Null after Close and replaced by Open; each command call wraps whichever socket is current
    /// at that moment.
    /// </summary>
    private Socket? m_socket;

    public IndicatorCommunicationsTcp(IPEndPoint remoteEndpoint)
    {
      m_remoteEndpoint =
        Guard.Against.Null(remoteEndpoint, nameof(remoteEndpoint));
      // The socket is created but not connected, so Open must be called first or IsOpen stays
      // false and the command methods throw.
      InitializeSocket();
    }

    public IndicatorCommunicationsTcp(string ipAddress, int port)
    {
      Guard.Against.NullOrWhiteSpace(ipAddress, nameof(ipAddress));
      // Ports outside 0 to 65535 are rejected before parsing; IPAddress.Parse then throws on text
      // that is not a literal address, since it does not resolve host names.
      Guard.Against.OutOfRange(port, nameof(port), IPEndPoint.MinPort, IPEndPoint.MaxPort);

      m_remoteEndpoint = new IPEndPoint(IPAddress.Parse(ipAddress), port);
      InitializeSocket();
    }

    /// <summary>
    /// Runs only when Dispose was never called; it marks the object disposed but does not close the
    /// socket.
    /// </summary>
    ~IndicatorCommunicationsTcp()
    {
      Dispose(false);
    }

    public void Close()
    {
      // A socket that never connected, or reports itself disconnected, is left alone here; Open
      // closes and replaces it later.
      if (IsOpen)
      {
        m_socket!.Shutdown(SocketShutdown.Both);
        m_socket.Close();
        m_socket = null;
      }
    }

    public void Dispose()
    {
      Dispose(true);
    }

    public string GetNonTerminatedData(string command)
    {
      Guard.Against.Null(command, nameof(command));

      // Defaults are no character delay and echo removal, and the read ends once 400 ms pass with
      // no new data.
      var waitDelay = TimeSpan.FromMilliseconds(400);
      return GetNonTerminatedData(command, 0, true, waitDelay);
    }

    public Task<string> GetNonTerminatedDataAsync(
      string command,
      CancellationToken cancellationToken = default)
    {
      Guard.Against.Null(command, nameof(command));

      var waitDelay = TimeSpan.FromMilliseconds(400);
      return GetNonTerminatedDataAsync(command, 0, true, waitDelay,
        cancellationToken);
    }

    public string GetNonTerminatedData(string command, int characterDelay,
      bool removeEcho, TimeSpan waitDelay)
    {
      Guard.Against.Null(command, nameof(command));

      if (!IsOpen)
      {
        throw new InvalidOperationException(
          "Can not send while the connection is closed.");
      }

      // Passing false leaves the socket open when this stream is disposed, so the connection
      // outlives the call.
      using var networkStream = new NetworkStream(m_socket!, false);
      var receiveProcessor =
        new WaitDelayTcpReceiveProcessor(waitDelay, networkStream, Encoding);
      receiveProcessor.Receiving +=
        (_, e) => { OnReceiving(e); };
      // The exchange runs on a thread-pool task while the caller blocks on GetResult, which
      // rethrows any exception unwrapped.
      var task = new Task<string>(() =>
      {
        return WriteCommandToDevice(command, characterDelay, removeEcho,
          receiveProcessor);
      });
      task.Start();
      return task.GetAwaiter().GetResult();
    }

    public async Task<string> GetNonTerminatedDataAsync(
      string command,
      int characterDelay,
      bool removeEcho,
      TimeSpan waitDelay,
      CancellationToken cancellationToken = default)
    {
      Guard.Against.Null(command, nameof(command));

      if (!IsOpen)
      {
        throw new InvalidOperationException(
          "Can not send while the connection is closed.");
      }

      var networkStream = new NetworkStream(m_socket!, false);
      try
      {
        var receiveProcessor =
          new WaitDelayTcpReceiveProcessor(waitDelay, networkStream, Encoding);
        receiveProcessor.Receiving +=
          (_, e) => { OnReceiving(e); };

        // The token is checked only before the work starts; the blocking exchange itself does not
        // observe it.
        return await Task.Run(() =>
        {
          return WriteCommandToDevice(command, characterDelay, removeEcho,
            receiveProcessor);
        }, cancellationToken).ConfigureAwait(false);
      }
      finally
      {
        await networkStream.DisposeAsync();
      }
    }

    public string GetTerminatedData(string command)
    {
      // Defaults are a 10 s timeout, and a reply counts as complete at CR LF or at a bare CR.
      var responseTimeout = TimeSpan.FromMilliseconds(10000);
      var terminators =
        new List<string> {"\r\n", "\r"};
      return GetTerminatedData(command, 0, responseTimeout, terminators);
    }

    public Task<string> GetTerminatedDataAsync(
      string command,
      CancellationToken cancellationToken = default)
    {
      var responseTimeout = TimeSpan.FromMilliseconds(10000);
      var terminators =
        new List<string> {"\r\n", "\r"};
      return GetTerminatedDataAsync(command, 0, responseTimeout, terminators,
        cancellationToken);
    }

    public string GetTerminatedData(
      string command,
      int characterDelay,
      TimeSpan responseTimeout,
      List<string> terminators)
    {
      if (!IsOpen)
      {
        throw new InvalidOperationException(
          "Can not send while the connection is closed.");
      }

      // Any failure after the open check, including a send error wrapped as
      // CommunicationsException, yields an empty string instead of an exception.
      try
      {
        using var networkStream = new NetworkStream(m_socket!, false);
        var receiveProcessor =
          new ResponseTimeoutTcpReceiveProcessor(
            responseTimeout,
            terminators,
            networkStream,
            Encoding);
        receiveProcessor.Receiving +=
          (_, e) => { OnReceiving(e); };

        var task = new Task<string>(() =>
        {
          return WriteCommandToDevice(command, characterDelay, true,
            receiveProcessor);
        });
        task.Start();
        return task.GetAwaiter().GetResult();
      }
      catch (Exception)
      {
        return string.Empty;
      }
    }

    public async Task<string> GetTerminatedDataAsync(
      string command,
      int characterDelay,
      TimeSpan responseTimeout,
      List<string> terminators,
      CancellationToken cancellationToken = default)
    {
      if (!IsOpen)
      {
        throw new InvalidOperationException("Can not send while the connection is closed.");
      }

      try
      {
        var networkStream = new NetworkStream(m_socket!, false);
        try
        {
          var receiveProcessor =
            new ResponseTimeoutTcpReceiveProcessor(
              responseTimeout,
              terminators,
              networkStream,
              Encoding);
          receiveProcessor.Receiving +=
            (_, e) => { OnReceiving(e); };

          // If the token is already cancelled, the task never runs, and the catch below turns that
          // into an empty string.
          return await Task.Run(() =>
            WriteCommandToDevice(command, characterDelay, true,
              receiveProcessor), cancellationToken).ConfigureAwait(false);
        }
        finally
        {
          await networkStream.DisposeAsync();
        }
      }
      catch (Exception)
      {
        return string.Empty;
      }
    }

    /// <summary>
    /// Socket.Connected reflects the most recent send or receive, so a dropped peer can still read
    /// as open until an operation fails.
    /// </summary>
    public override bool IsOpen => m_socket?.Connected ?? false;

    public bool IsStreaming
    {
      get
      {
        if (IsOpen)
        {
          var read = -1;
          // Probes by waiting up to 1 s, after a 50 ms pause, for a single byte; any byte means
          // the device is sending data without being asked. That byte is consumed from the stream.
          m_socket!.ReceiveTimeout = 1000;
          using var networkStream = new NetworkStream(m_socket, false);
          Thread.Sleep(50);
          try
          {
            read = networkStream.ReadByte();
          }
          catch (IOException)
          {
            // do nothing
          }
          finally
          {
            // Zero restores an unlimited receive timeout for the later reads on this socket.
            m_socket.ReceiveTimeout = 0;
          }

          // Read stays -1 when the read timed out with an IOException or when the peer closed the
          // connection.
          return read != -1;
        }

        return false;
      }
    }

    public void Open()
    {
      if (!IsOpen)
      {
        // A closed Socket cannot be reconnected, so a new one is created before every connect,
        // and the one it replaces is closed.
        m_socket?.Close();
        InitializeSocket();
        m_socket!.Connect(m_remoteEndpoint);
      }
    }

    public Task<bool> SendImmediateCommandAsync(
      string command,
      CancellationToken cancellationToken = default)
    {
      var responseTimeout = TimeSpan.FromMilliseconds(10000);
      // Five retries means up to six attempts, and each one may wait the full 10 s.
      return SendImmediateCommandAsync(command, 0, responseTimeout, 5, cancellationToken);
    }

    public bool SendImmediateCommand(string command)
    {
      var responseTimeout = TimeSpan.FromMilliseconds(10000);
      return SendImmediateCommand(command, 0, responseTimeout, 5);
    }

    public bool SendImmediateCommand(string command, int characterDelay,
      TimeSpan responseTimeout, int maxRetryCount)
    {
      if (!IsOpen)
      {
        throw new InvalidOperationException(
          "Can not send while the connection is closed.");
      }

      // One receive processor serves every attempt, while WriteCommandToDevice builds a fresh
      // reply buffer for each one.
      var retryCount = 0;
      var terminators =
        new List<string> {"\r\n", "\r"};
      using var networkStream = new NetworkStream(m_socket!, false);
      var receiveProcessor =
        new ResponseTimeoutTcpReceiveProcessor(
          responseTimeout,
          terminators,
          networkStream,
          Encoding);
      receiveProcessor.Receiving +=
        (_, e) => { OnReceiving(e); };

      do
      {
        var commandTask = new Task<string>(() =>
        {
          return WriteCommandToDevice(command, characterDelay, true,
            receiveProcessor);
        });
        commandTask.Start();
        var reply = commandTask.GetAwaiter().GetResult();

        // The processor strips line feeds by default, so a device reply of OK CR LF arrives here
        // as OK followed by CR.
        if (reply.Contains("OK\r"))
        {
          return true;
        }

        // These error replies end the loop at once as failures. Any other reply, including an
        // empty one after a timeout, is sent again.
        if (reply.Contains("??\r") || reply.Contains("? Unknown Command\r") ||
            reply.Contains("? Bad Parameter\r"))
        {
          return false;
        }

        // retryCount runs from 0 through maxRetryCount, so a value of 0 still makes one attempt
        // and a value of 2 makes three.
        retryCount++;
      } while (retryCount <= maxRetryCount);

      return false;
    }

    public async Task<bool> SendImmediateCommandAsync(
      string command,
      int characterDelay,
      TimeSpan responseTimeout,
      int maxRetryCount,
      CancellationToken cancellationToken = default)
    {
      if (!IsOpen)
      {
        throw new InvalidOperationException(
          "Can not send while the connection is closed.");
      }

      var retryCount = 0;
      var terminators =
        new List<string> {"\r\n", "\r"};
      var networkStream = new NetworkStream(m_socket!, false);
      try
      {
        var receiveProcessor =
          new ResponseTimeoutTcpReceiveProcessor(
            responseTimeout,
            terminators,
            networkStream,
            Encoding);
        receiveProcessor.Receiving +=
          (_, e) => { OnReceiving(e); };

        do
        {
          // Each attempt is its own Task.Run, so a cancelled token stops the loop before the next
          // attempt with an uncaught OperationCanceledException.
          var reply = await Task.Run(() =>
            WriteCommandToDevice(command, characterDelay, true,
              receiveProcessor), cancellationToken).ConfigureAwait(false);
          if (reply.Contains("OK\r"))
          {
            return true;
          }

          if (reply.Contains("??\r") || reply.Contains("? Unknown Command\r") ||
              reply.Contains("? Bad Parameter\r"))
          {
            return false;
          }

          retryCount++;
        } while (retryCount <= maxRetryCount);

        return false;
      }
      finally
      {
        await networkStream.DisposeAsync();
      }
    }

    /// <summary>
    /// A second call returns early. Only the disposing path closes the socket and suppresses
    /// finalization.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
      if (m_disposed)
      {
        return;
      }

      if (disposing)
      {
        Close();
        GC.SuppressFinalize(this);
      }

      m_disposed = true;
    }

    protected override string SendDataImpl(string data, int characterDelay)
    {
      try
      {
        // Empty data skips the write but is still returned as though it had been sent.
        if (data != string.Empty)
        {
          var outData = Encoding.GetBytes(data);
          using var networkStream = new NetworkStream(m_socket!, false);
          networkStream.Write(outData, 0, outData.Length);
          networkStream.Flush();
        }

        return data;
      }
      catch (Exception exception)
      {
        // Any write or flush failure reaches the caller as CommunicationsException, with the
        // original as its inner exception.
        throw new CommunicationsException("There was a problem sending data to the remote device.", exception);
      }
    }

    protected override async Task<string> SendDataAsyncImpl(string data,
      int characterDelay,
      CancellationToken token = default)
    {
      try
      {
        if (data != string.Empty)
        {
          var outData = Encoding.GetBytes(data);
          var networkStream = new NetworkStream(m_socket!, false);
          try
          {
            await networkStream.WriteAsync(outData, 0, outData.Length, token);
            await networkStream.FlushAsync(token);
          }
          finally
          {
            await networkStream.DisposeAsync();
          }
        }

        return data;
      }
      catch (Exception exception)
      {
        throw new CommunicationsException("There was a problem sending data to the remote device.", exception);
      }
    }

    /// <summary>
    /// Sends the command, pauses 50 ms so the reply can start arriving, then reads. With
    /// removeEcho, if data arrived but stripping the echo left nothing, it reads again into the
    /// same buffer until something follows the echo or a read brings nothing. If nothing arrived at
    /// all, it returns an empty string.
    /// </summary>
    protected override string WriteCommandToDevice(string command,
      int characterDelay,
      bool removeEcho,
      ReceiveProcessor receiveProcessor)
    {
      var builder = new StringBuilder(255);

      SendData(command, characterDelay);

      Thread.Sleep(50);

      var echoStripDone = false;
      string returnData;
      do
      {
        // received holds the buffer length before this read, so data.Length > received means the
        // read added characters. Example: 0 before and 4 after, with the echo strip leaving
        // nothing, so it reads again; the next read adds nothing (4 equals 4), so the loop ends
        // and returns empty.
        var received = builder.Length;
        receiveProcessor.Receive(builder, command);

        var data = builder.ToString();
        if (removeEcho)
        {
          var stripped = StripEcho(command, data);
          // Reads again only while the last read brought data, so a device that sends nothing
          // after the echo ends the loop.
          echoStripDone = stripped.Length == 0 && data.Length > received;

          returnData = stripped;
        }
        else
        {
          // Without removeEcho, one read is made and the raw buffer is returned.
          returnData = data;
          break;
        }
      } while (returnData.Length == 0 && echoStripDone);

      return returnData;
    }

    private void InitializeSocket()
    {
      // An IPv4 stream socket with ProtocolType.IP lets the system choose TCP.
      m_socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream,
        ProtocolType.IP);
    }
  }
}
