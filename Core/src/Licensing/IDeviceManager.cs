/*
 * Supplies a device identifier string for the licensing code.
 */
namespace Core.Licensing
{
  public interface IDeviceManager
  {
    string GetDeviceId();
  }
}
