/*
 * An IRemoteDisplay whose snapshot and light methods all do nothing.
 */
namespace Core.Metrology.RemoteDisplay;

public class NullRemoteDisplay : IRemoteDisplay
{
	public void SendSnapshot(Data.Snapshot snapshot)
	{
	}

	public void SetRedLight()
	{
	}

	public void SetGreenLight()
	{
	}

	public void ClearLights()
	{
	}
}
