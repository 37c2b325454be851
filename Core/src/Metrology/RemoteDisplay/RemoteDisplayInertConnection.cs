using Core.Connections.Communications;

namespace Core.Metrology.RemoteDisplay;

/// <summary>
/// <para>
/// Provides a nulled out connection to prevent calls to display. This is
/// useful when the intent is to prevent calls to the RemoteDisplay.
/// </para>
/// <para>
/// Meaning disables the connection to the remote display at run time.
/// </para>
/// </summary>
public class RemoteDisplayInertConnection : IIndicatorCommunicationsSimple
{
	public void Dispose()
	{
	}

	public void Close()
	{
	}

	public void Open()
	{
	}

	/// <summary>
	/// Every send returns an empty string straight away, and IsOpen always reports true, so callers
	/// never try to open it.
	/// </summary>
	public string SendData(string data, int characterDelay)
	{
		return string.Empty;
	}

	public Task<string?> SendDataAsync(string data, int characterDelay, CancellationToken token = default)
	{
		return Task.FromResult<string?>(string.Empty);
	}

	public bool IsOpen => true;
}
