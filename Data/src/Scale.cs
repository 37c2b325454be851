using System.ComponentModel.DataAnnotations;
using Common;
using Common.Data.Base;

namespace Data;

/// <summary>
/// One scale of an indicator, addressed by its channel, with an optional remote display.
/// </summary>
public class Scale : Entity
{
    [Required]
    [MaxLength(Constants.Scale.NAME_MAX_LENGTH)]
    public string Name { get; set; } = string.Empty;

    public int IndicatorId { get; set; }

    [Range(Constants.Scale.CHANNEL_MIN_VALUE, Constants.Scale.CHANNEL_MAX_VALUE)]
    public int Channel { get; set; } = Constants.Scale.CHANNEL_MIN_VALUE;

    public RemoteDisplay? RemoteDisplay { get; set; }
}
