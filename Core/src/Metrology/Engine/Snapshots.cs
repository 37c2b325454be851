/*
 * Starts one poller for each configured indicator that has scales, and stops them all again on
 * request. TryStartAsync reads the indicators through a new database context, builds a device and
 * a poller for each through the factories, then starts every poller at the trigger rate;
 * TryStopAsync stops and discards them. The m_isStarted flag keeps repeated starts from building a
 * second set of pollers. RestartAsync runs stop, a one-second pause, then start. The public
 * methods log exceptions rather than pass them to the caller.
 */
using Ardalis.GuardClauses;
using Core.Data;
using Core.Metrology.Devices;
using Data;
using Data.Persistence.Context;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace Core.Metrology.Engine;

/// <summary>
/// The primary snapshot polling engine for all active indicators.
/// </summary>
public class Snapshots : ISnapshots
{
    /// <summary>
    /// Seconds RestartAsync waits between stopping and starting.
    /// </summary>
    private const int RESTART_DELAY_SECONDS = 1;
    /// <summary>
    /// Filled by TryStartAsync and emptied by TryStopAsync; ZeroScale looks devices up here.
    /// </summary>
    private readonly List<IIndicatorPoller> m_indicatorPollers = new();
    private readonly IDbContextFactory<ApplicationDbContext> m_dbContextFactory;
    private readonly IIndicatorDeviceFactory m_indicatorDeviceFactory;
    private readonly IIndicatorPollerFactory m_indicatorPollerFactory;
    private readonly IIndicators m_indicators;
    private readonly ILogger<Snapshots> m_logger;
    private readonly TimeSpan m_triggerRate;
    /// <summary>
    /// Set only when the indicator query returns a list; if it returns null, the flag stays false,
    /// so a later start tries again.
    /// </summary>
    private bool m_isStarted;

    /// <summary>
    /// Initializes a new instance of the <see cref="Snapshots"/> class.
    /// </summary>
    /// <param name="logger">An instance of an ILogger.</param>
    /// <param name="dbContextFactory">A factory for instances of the application DB context.</param>
    /// <param name="indicators">An instance of the IIndicators class.</param>
    /// <param name="indicatorDeviceFactory">An instance of an IIndicatorDeviceFactory class.</param>
    /// <param name="indicatorPollerFactory">An instance of an IIndicatorPollerFactory.</param>
    /// <param name="triggerRate">The rate at which snapshots will be taken.</param>
    public Snapshots(ILogger<Snapshots> logger, IDbContextFactory<ApplicationDbContext> dbContextFactory,
        IIndicators indicators, IIndicatorDeviceFactory indicatorDeviceFactory,
        IIndicatorPollerFactory indicatorPollerFactory, TimeSpan triggerRate)
    {
        m_dbContextFactory = Guard.Against.Null(dbContextFactory, nameof(dbContextFactory));
        m_indicatorDeviceFactory = Guard.Against.Null(indicatorDeviceFactory, nameof(indicatorDeviceFactory));
        m_indicatorPollerFactory = Guard.Against.Null(indicatorPollerFactory, nameof(indicatorPollerFactory));
        m_indicators = Guard.Against.Null(indicators, nameof(indicators));
        m_logger = Guard.Against.Null(logger, nameof(logger));
        m_triggerRate = triggerRate;
    }

    /// <inheritdoc />
    public async Task<bool> RestartAsync(CancellationToken cancellationToken = default)
    {
        try
        {
            m_logger.LogInformation("Snapshot Engine Restart Requested");

            await TryStopAsync()
                .ConfigureAwait(false);

            // Cancelling the token ends the delay with an exception, which the catch below logs;
            // the engine is then left stopped and the method returns false.
            await Task.Delay(TimeSpan.FromSeconds(RESTART_DELAY_SECONDS), cancellationToken).ConfigureAwait(false);

            await TryStartAsync(cancellationToken)
                .ConfigureAwait(false);

            return true;
        }
        catch (Exception ex)
        {
            m_logger.LogError(ex, "{Message}", ex.Message);
        }

        // Reached only through the catch block.
        return false;
    }

    /// <inheritdoc />
    public async Task StartAsync(CancellationToken token = default)
    {
        try
        {
            m_logger.LogInformation("Snapshot Engine Start Requested");

            await TryStartAsync(token)
                .ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            m_logger.LogError(ex, "{Message}", ex.Message);
        }
    }

    /// <inheritdoc />
    public async Task StopAsync()
    {
        try
        {
            m_logger.LogInformation("Snapshot Engine Stop Requested");

            await TryStopAsync()
                .ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            m_logger.LogError(ex, "{Message}", ex.Message);
        }
    }

    /// <inheritdoc />
    public void ZeroScale(int indicatorId, int scaleId)
    {
        // Matches on indicator id alone; the first matching poller is used, and an unknown id does
        // nothing.
        var indicatorPoller = m_indicatorPollers.FirstOrDefault(x => x.Indicator.Id == indicatorId);

        indicatorPoller?.Device.ZeroScaleAsync(scaleId);
    }

    private static bool DoesIndicatorHaveScales(Indicator i)
    {
        return i.Scales.Count > 0;
    }

    private async Task TryStartAsync(CancellationToken token)
    {
        if (!m_isStarted)
        {
            // The context is disposed when the method returns, after the indicator list has been
            // loaded.
            await using var context = await m_dbContextFactory.CreateDbContextAsync(token)
                .ConfigureAwait(false);

            var indicators = await m_indicators.AllAsync(context, string.Empty, token)
                .ConfigureAwait(false);
            if (indicators != null)
            {
                foreach (var indicator in indicators)
                {
                    // An indicator with an empty Scales collection gets no device and no poller.
                    if (DoesIndicatorHaveScales(indicator))
                    {
                        m_logger.LogInformation("Created Indicator Device: {IndicatorIndicatorType} - {IndicatorIpAddress}",
                            indicator.IndicatorType, indicator.IpAddress);
                        var device = m_indicatorDeviceFactory.Create(indicator);
                        var poller = m_indicatorPollerFactory.Create(device, indicator);
                        m_indicatorPollers.Add(poller);
                    }

                }

                // Pollers start only after all of them have been created; an empty list still
                // marks the engine started, with nothing polling.
                m_indicatorPollers.ForEach(d => { d.Start(m_triggerRate); });
                m_isStarted = true;
            }
        }
    }

    private async Task TryStopAsync()
    {
        foreach (var indicatorPoller in m_indicatorPollers)
        {
            await indicatorPoller.StopAsync()
                .ConfigureAwait(false);
        }

        // Clearing lets the next TryStartAsync rebuild every device from the current
        // configuration; calling this when nothing is started only resets the flag.
        m_indicatorPollers.Clear();
        m_isStarted = false;
    }
}
