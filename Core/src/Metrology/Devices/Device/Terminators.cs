namespace Core.Metrology.Devices.Device;

/// <summary>
/// Line endings that end a device reply.
/// </summary>
public static class Terminators
{
    public const string CR = "\r";
    public const string CRLF = "\r\n";
}
