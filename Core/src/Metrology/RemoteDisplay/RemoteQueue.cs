using System.Collections.Concurrent;
using Ardalis.GuardClauses;
using Common;
using Core.Metrology.Data;
using Microsoft.Extensions.Logging;

namespace Core.Metrology.RemoteDisplay;

/// <summary>
/// The displays dictionary is not guarded by the cache lock: it is a concurrent dictionary, used by
/// the sender, SetLights and RestartAsync.
/// </summary>
public class RemoteQueue : IRemoteQueue
{
	private const int LOCK_TIMEOUT_MS = 50;

	private readonly IDateTime m_dateTime;
	private readonly IRemoteDisplayFactory m_displayFactory;
	private readonly ILogger<RemoteQueue> m_logger;
	private readonly TimeSpan m_maxSnapshotAge;
	private readonly Dictionary<string, Snapshot> m_snapshotCache;
	private readonly IPeriodic m_trigger;

	// the lock for the snapshot cache
	private readonly object m_cacheLock = new();
	private readonly ConcurrentDictionary<string, IRemoteDisplay> m_displays = [];

	public RemoteQueue(
		ILogger<RemoteQueue> logger,
		IPeriodic trigger,
		IDateTime dateTime,
		IRemoteDisplayFactory displayFactory,
		int maxSnapshotAgeSeconds)
	{
		logger.LogInformation("Creating Remote Queue...");

		m_dateTime = Guard.Against.Null(dateTime);
		m_displayFactory = Guard.Against.Null(displayFactory);
		m_logger = Guard.Against.Null(logger);
		m_trigger = Guard.Against.Null(trigger);
		// The maximum age must be between 1 and 10 seconds, otherwise the constructor throws. The
		// sender starts at the end of construction, so every field must be set before that line.
		m_maxSnapshotAge = TimeSpan.FromSeconds(Guard.Against.OutOfRange(maxSnapshotAgeSeconds, nameof(maxSnapshotAgeSeconds), Constants.Snapshots.MIN_SNAPSHOT_AGE_SECONDS, Constants.Snapshots.MAX_SNAPSHOT_AGE_SECONDS));

		m_snapshotCache = [];

		m_trigger.Start(SendAllAsync);
	}

	public void SetLights(int indicatorId, int scaleId, LightState lightState)
	{
		var key = GetKey(indicatorId, scaleId);
		if (m_displays.TryGetValue(key, out var display))
		{
			switch (lightState)
			{
				case LightState.Red:
					display.SetRedLight();
					break;
				case LightState.Green:
					display.SetGreenLight();
					break;
				case LightState.Off:
				default:
					display.ClearLights();
					break;
			}
		}
	}

	/// <summary>
	/// Each step checks for cancellation. If cancelled after the stop, the sender stays stopped
	/// until Start is called again.
	/// </summary>
	public async Task RestartAsync(CancellationToken cancellationToken = default)
	{
		// 1. pause the sender
		await m_trigger.StopAsync().ConfigureAwait(false);

		if (cancellationToken.IsCancellationRequested)
		{
			return;
		}

		// 2. clear the cache
		Clear();

		if (cancellationToken.IsCancellationRequested)
		{
			return;
		}

		// 3. reload the displays
		m_displays.Clear();

		if (cancellationToken.IsCancellationRequested)
		{
			return;
		}


		// 4. restart the sender
		m_trigger.Start(SendAllAsync);
	}

	public void Add(Snapshot snapshot)
	{
		// no need to wait forever, the re-occurance is high
		// and the worse case is a timeout at the sender during cache clearing
		if (Monitor.TryEnter(m_cacheLock, LOCK_TIMEOUT_MS))
		{
			try
			{
				var key = GetKey(snapshot);
				if (m_snapshotCache.ContainsKey(GetKey(snapshot)))
				{
					m_snapshotCache[key] = snapshot;
				}
				else
				{
					m_snapshotCache.Add(key, snapshot);
				}
			}
			finally
			{
				Monitor.Exit(m_cacheLock);
			}
		}
	}

	public void Clear()
	{
		lock (m_cacheLock)
		{
			// this object is shared with the sender's thread so let's being safe
			m_snapshotCache.Clear();
		}
	}

	#region IDisposable

	public void Dispose()
	{
		m_trigger.StopAsync().GetAwaiter().GetResult();
	}

	#endregion

	#region Helper Methods

	private IEnumerable<Snapshot> All()
	{
		// avoid holding the lock longer then needed
		// the worse case is almost a crazy amount of snapshots
		// being passed between clears (if that was possible)
		List<Snapshot> snapshots;
		lock (m_cacheLock)
		{
			// The values are copied so the sender can work through them while Add keeps writing to
			// the cache.
			snapshots = [.. m_snapshotCache.Values];
		}

		return snapshots;
	}

	private static string GetKey(Snapshot snapshot)
	{
		return GetKey(snapshot.IndicatorId, snapshot.ScaleId);
	}

	private static string GetKey(int indicatorId, int scaleId)
	{
		// For example, indicator 3 and scale 7 give the key "S:7-I:3".
		return $"S:{scaleId}-I:{indicatorId}";
	}

	private bool IsSnapshotTooOld(Snapshot snapshot)
	{
		return (m_dateTime.Now - snapshot.Obtained) > m_maxSnapshotAge;
	}

	private async Task SendAllAsync()
	{
		var all = All();
		foreach (var snapshot in all)
		{
			var key = GetKey(snapshot);
			// If creation fails, nothing is added, so the indexer below throws, the catch logs it,
			// and creation is retried on the next run.
			if (!m_displays.ContainsKey(key))
			{
				// we don't want a single display issue to stop us from being able
				// to send to other remote displays that could be working. So we
				// try to add the remote display
				IRemoteDisplay? display = null;
				try
				{
					display = await m_displayFactory.CreateAsync(snapshot.IndicatorId, snapshot.ScaleId).ConfigureAwait(false);
				}
				catch (Exception ex)
				{
					m_logger.LogError(ex, "{Message}", ex.Message);
				}
				if (display is not null)
				{
					m_displays.TryAdd(key, display);
				}
			}

			try
			{
				// A snapshot older than the maximum age is still sent, but marked invalid, so the
				// display does not show a stale weight as current.
				m_displays[key].SendSnapshot(IsSnapshotTooOld(snapshot)
					? Snapshot.InvalidFromExisting(snapshot)
					: snapshot);
			}
			catch (Exception ex)
			{
				// don't hang the entire outgoing queue for one failed display
				m_logger.LogError(ex, "{Message}", ex.Message);
			}
		}
	}

	#endregion
}
