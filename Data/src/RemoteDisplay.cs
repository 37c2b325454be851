using System.ComponentModel.DataAnnotations;
using System.Net;
using Common;
using Common.Data.Base;

namespace Data;

/// <summary>
/// A remote display that shows a scale's weight and stoplights.
/// </summary>
public class RemoteDisplay : Entity
{
    [Required]
    [MaxLength(Constants.RemoteDisplay.REMOTE_DISPLAY_KIND_MAX_LENGTH)]
    public string RemoteDisplayKind { get; set; } = Constants.RemoteDisplay.REMOTE_DISPLAY_LASERLIGHT2;

    [MaxLength(Constants.Indicator.IPADDRESS_MAX_LENGTH)]
    public string? IpAddress { get; set; }

    public int TcpPort { get; set; }

    /// <summary>
    /// Computed, not stored: an address is set and the port is in range.
    /// </summary>
    public bool HasValidConnectionInfo =>
        !string.IsNullOrWhiteSpace(IpAddress) && TcpPort > IPEndPoint.MinPort && TcpPort <= IPEndPoint.MaxPort;
}
