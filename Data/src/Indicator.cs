using System.ComponentModel.DataAnnotations;
using Common;
using Common.Data.Base;

namespace Data;

/// <summary>
/// A weighing indicator reached over TCP, with the scales it serves.
/// </summary>
public class Indicator : Entity
{
    [Required]
    [MaxLength(Constants.Indicator.IPADDRESS_MAX_LENGTH)]
    public string IpAddress { get; set; } = string.Empty;

    [Required]
    [MaxLength(Constants.Indicator.INDICATOR_TYPE_MAX_LENGTH)]
    public string IndicatorType { get; set; } = Constants.Indicator.DEFAULT_INDICATOR_TYPE;

    public int TcpPort { get; set; }

    public List<Scale> Scales { get; set; } = new();
}
