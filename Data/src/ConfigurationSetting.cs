using System.ComponentModel.DataAnnotations;
using Common.Data.Base;

namespace Data;

/// <summary>
/// A stored configuration, kept as JSON text.
/// </summary>
public class ConfigurationSetting : Entity
{
    [Required]
    public string Data { get; set; } = string.Empty;
}
