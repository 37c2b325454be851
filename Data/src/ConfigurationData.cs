using Common;

namespace Data;

/// <summary>
/// The application configuration that is serialized into a ConfigurationSetting.
/// </summary>
public class ConfigurationData
{
    public int Id { get; set; }

    public string LicenseKey { get; set; } = Constants.ConfigurationSetting.DEFAULT_LICENSE_KEY;
}
