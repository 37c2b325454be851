/*
 * Declares a remote display that shows snapshots and sets its red, green or cleared lights.
 */
using Core.Metrology.Data;

namespace Core.Metrology.RemoteDisplay;

public interface IRemoteDisplay
{
    void ClearLights();
    void SendSnapshot(Snapshot snapshot);
    void SetGreenLight();
    void SetRedLight();
}
