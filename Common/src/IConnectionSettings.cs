/*
 * Exposes a read-only IP address string and Int32 TCP port for a connection.
 */
using System;

namespace Common;

public interface IConnectionSettings {
    String IpAddress { get; }
    Int32 TcpPort { get; }
}
