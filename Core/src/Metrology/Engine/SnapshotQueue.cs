/*
 * Keeps the latest snapshot for each indicator and scale in a locked dictionary. Each time the
 * injected trigger fires, it sends every cached snapshot to all hub clients. A second dictionary
 * records scales inhibited by InhibitScaleUntilReset, and any snapshot later added for such a
 * scale is stored flagged as waiting for a transaction reset. The trigger starts in the
 * constructor and stops in Dispose. Snapshots older than the maximum age are sent as invalid
 * copies and stay in the cache.
 */
using Ardalis.GuardClauses;
using Common;
using Core.Hubs;
using Core.Metrology.Data;
using Microsoft.AspNetCore.SignalR;

namespace Core.Metrology.Engine;

/// <summary>
/// Responsible for caching snapshots and pushing them to clients.
/// </summary>
public sealed class SnapshotQueue : ISnapshotQueue, IDisposable
{
    /// <summary>
    /// How long Add waits for the cache lock before giving up.
    /// </summary>
    private const int LOCK_TIMEOUT_MS = 50;
    private readonly IDateTime m_dateTime;
    private readonly IHubContext<WeightHub> m_hubContext;
    /// <summary>
    /// Per key, true once InhibitScaleUntilReset has been called for that scale; Clear does not
    /// touch these flags.
    /// </summary>
    private readonly Dictionary<string, bool> m_inhibitScaleState;
    private readonly TimeSpan m_maxSnapshotAge;
    /// <summary>
    /// Latest snapshot per GetKey key; m_cacheLock guards it together with m_inhibitScaleState.
    /// </summary>
    private readonly Dictionary<string, Snapshot> m_snapshotCache;
    private readonly IPeriodic m_trigger;
    private readonly object m_cacheLock = new();

    /// <summary>
    /// Initializes a new instance of the <see cref="SnapshotQueue"/> class.
    /// </summary>
    /// <param name="hubContext">An instance of a hub context.</param>
    /// <param name="trigger">The object that will trigger publishing of the stored snapshots.</param>
    /// <param name="dateTime">An instance of IDateTime.</param>
    /// <param name="maxSnapshotAgeSeconds">The maximum age in seconds that the age that a snapshot can be before it is considered invalid.</param>
    public SnapshotQueue(IHubContext<WeightHub> hubContext, IPeriodic trigger, IDateTime dateTime,
        int maxSnapshotAgeSeconds)
    {
        m_maxSnapshotAge = TimeSpan.FromSeconds(Guard.Against.OutOfRange(maxSnapshotAgeSeconds,
            nameof(maxSnapshotAgeSeconds), Constants.Snapshots.MIN_SNAPSHOT_AGE_SECONDS, Constants.Snapshots.MAX_SNAPSHOT_AGE_SECONDS));
        m_dateTime = Guard.Against.Null(dateTime, nameof(dateTime));
        m_trigger = Guard.Against.Null(trigger, nameof(trigger));
        m_hubContext = Guard.Against.Null(hubContext, nameof(hubContext));

        m_snapshotCache = new Dictionary<string, Snapshot>();
        m_inhibitScaleState = new Dictionary<string, bool>();
        // The trigger starts last because each tick calls SendAllAsync, which reads both
        // dictionaries, so they must already exist.
        m_trigger.Start(SendAllAsync);
    }

    /// <inheritdoc/>
    public void Dispose()
    {
        m_trigger.StopAsync()
            .GetAwaiter()
            .GetResult();
        GC.SuppressFinalize(this);
    }

    /// <inheritdoc/>
    public void Add(Snapshot snapshot)
    {
        // A timed TryEnter, unlike the other members: if the lock stays busy past LOCK_TIMEOUT_MS,
        // the snapshot is discarded without notice.
        if (Monitor.TryEnter(m_cacheLock, LOCK_TIMEOUT_MS))
        {
            try
            {
                var key = GetKey(snapshot);
                m_snapshotCache[key] = snapshot;

                // The first time a key is seen it is registered as not inhibited, so the indexer
                // on the next line cannot throw KeyNotFoundException.
                m_inhibitScaleState.TryAdd(key, false);

                if (m_inhibitScaleState[key])
                {
                    // The stored record is replaced by a copy whose WaitingForTransactionReset is
                    // true.
                    m_snapshotCache[key] = m_snapshotCache[key] with { WaitingForTransactionReset = true };
                }
            }
            finally
            {
                Monitor.Exit(m_cacheLock);
            }
        }
    }

    /// <inheritdoc/>
    public IEnumerable<Snapshot> All()
    {
        List<Snapshot> values;
        lock (m_cacheLock)
        {
            // A copy is taken under the lock so SendAllAsync can enumerate it while Add keeps
            // changing the dictionary.
            values = m_snapshotCache.Values.ToList();
        }

        return values;
    }

    /// <inheritdoc/>
    public void Clear()
    {
        lock (m_cacheLock)
        {
            m_snapshotCache.Clear();
        }
    }

    /// <inheritdoc/>
    public Snapshot GetCurrentSnapshot(int indicatorId, int scaleId)
    {
        var key = GetKey(indicatorId, scaleId);
        lock (m_cacheLock)
        {
            if (m_snapshotCache.TryGetValue(key, out var snapshot))
            {
                return snapshot;
            }
        }

        return null;
    }

    /// <inheritdoc/>
    public void InhibitScaleUntilReset(int indicatorId, int scaleId)
    {
        var key = GetKey(indicatorId, scaleId);
        lock (m_cacheLock)
        {
            m_inhibitScaleState[key] = true;
        }
    }

    private bool CanUseSnapshotForWeighment(Snapshot item)
    {
        // Usable only when the snapshot is valid, its scale is not inhibited and its weight is
        // above zero; a weight of 0 gives false.
        return (item.Status == SnapshotStatus.Valid) && !IsScaleInhibited(item.IndicatorId, item.ScaleId) &&
               (item.Weight.Value > 0);
    }

    private static string GetKey(Snapshot snapshot)

    {
        return GetKey(snapshot.IndicatorId, snapshot.ScaleId);
    }

    private static string GetKey(int indicatorId, int scaleId)

    {
        // Scale comes first, then indicator: indicator 3, scale 1 gives "S:1-I:3".
        return $"S:{scaleId}-I:{indicatorId}";
    }

    private bool IsScaleInhibited(int indicatorId, int scaleId)
    {
        var key = GetKey(indicatorId, scaleId);
        lock (m_cacheLock)
        {
            return m_inhibitScaleState.ContainsKey(key) && m_inhibitScaleState[key];
        }
    }

    private bool IsSnapshotTooOld(Snapshot snapshot)
    {
        // Strictly greater than: with a 5 second limit, a snapshot obtained at 10:00:00 is still
        // current at 10:00:05 and too old at 10:00:06.
        return (m_dateTime.Now - snapshot.Obtained) > m_maxSnapshotAge;
    }

    private async Task PostToHubAsync(Snapshot item)
    {
        // Each snapshot goes to every client twice, first as a status message, then as a snapshot
        // message that adds the status text and weighment eligibility.
        await m_hubContext.Clients.All.SendAsync("ScaleStatusMessage", new ScaleStatusMessage
        {
            ScaleName = item.ScaleName,
            ScaleId = item.ScaleId,
            IndicatorId = item.IndicatorId,
            Valid = Snapshot.IsValid(item),
            Weight = item.Weight.FormattedWeight,
            Units = EnumAbbreviationAttribute.FromMember(item.Weight.Units)
        }).ConfigureAwait(false);

        await m_hubContext.Clients.All.SendAsync("SnapshotMessage", new SnapshotMessage
        {
            ScaleName = item.ScaleName,
            ScaleId = item.ScaleId,
            IndicatorId = item.IndicatorId,
            Weight = item.Weight.FormattedWeight,
            Units = EnumAbbreviationAttribute.FromMember(item.Weight.Units),
            Valid = Snapshot.IsValid(item),
            StatusText = EnumDescriptionAttribute.FromMember(item.Status),
            CanUseForWeighment = CanUseSnapshotForWeighment(item)
        }).ConfigureAwait(false);
    }

    private async Task SendAllAsync()

    {
        var snapshots = All();
        foreach (var item in snapshots)
        {
            if (IsSnapshotTooOld(item))
            {
                // The cached entry itself is not changed; it stays stale until Add overwrites it.
                await PostToHubAsync(Snapshot.InvalidFromExisting(item))
                    .ConfigureAwait(false);
            }
            else
            {
                await PostToHubAsync(item)
                    .ConfigureAwait(false);
            }
        }
    }
}
