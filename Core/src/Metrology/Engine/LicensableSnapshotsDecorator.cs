using Ardalis.GuardClauses;
using Common;
using Core.Licensing;
using Microsoft.Extensions.Logging;

namespace Core.Metrology.Engine;

/// <summary>
/// A decorator to allow the snapshot engine to run in Trial Mode for up to 60 minutes.
/// </summary>
public class LicensableSnapshotsDecorator : ISnapshots
{
    /// <summary>
    /// The number of minutes that the snapshot engine should run in trail mode.
    /// </summary>
    private const int TRIAL_MODE_RUNTIME_MINUTES = 60;

    private readonly ISnapshots m_decorated;
    private readonly bool m_isLicensed;
    private readonly ILogger<LicensableSnapshotsDecorator> m_logger;
    private readonly IPeriodicFactory m_periodicFactory;
    private IPeriodic m_periodic;
    private bool m_trialExpired;

    /// <summary>
    /// Initializes a new instance of the <see cref="LicensableSnapshotsDecorator"/> class.
    /// </summary>
    /// <param name="logger">An instance of an ILogger.</param>
    /// <param name="licenseManager">An instance of an ILicenseManager.</param>
    /// <param name="periodicFactory">A factory used to create IPeriodic instances.</param>
    /// <param name="decorated">An instance of the ISnapshot class to decorate.</param>
    public LicensableSnapshotsDecorator(ILogger<LicensableSnapshotsDecorator> logger, ILicenseManager licenseManager,
        IPeriodicFactory periodicFactory, ISnapshots decorated)
    {
        m_logger = Guard.Against.Null(logger, nameof(logger));
        m_decorated = Guard.Against.Null(decorated, nameof(decorated));
        m_periodicFactory = Guard.Against.Null(periodicFactory, nameof(periodicFactory));
        Guard.Against.Null(licenseManager, nameof(licenseManager));

        // The license is read once here, so a change made later is not seen by this instance.
        m_isLicensed = !licenseManager.IsTrialMode();
    }

    /// <inheritdoc />
    public async Task<bool> RestartAsync(CancellationToken token = default)
    {
        // Once the trial has expired, restart returns false without calling the decorated engine.
        return !m_trialExpired && await m_decorated.RestartAsync(token)
            .ConfigureAwait(false);
    }

    /// <inheritdoc />
    public async Task StartAsync(CancellationToken token = default)
    {
        // Nothing resets this flag, so after expiry every start is ignored for the life of this
        // instance.
        if (m_trialExpired)
        {
            return;
        }

        if (!m_isLicensed)
        {
            // if we don't have an active subscription, run in trial mode
            m_periodic = m_periodicFactory.Create(TimeSpan.FromMinutes(TRIAL_MODE_RUNTIME_MINUTES));
            // The callback is the expiry action. It stops its own periodic so expiry runs once.
            m_periodic.Start(async () =>
            {
                m_logger.LogInformation("Trial Mode Runtime Expired");
                // The flag is set before stopping so that a start or restart arriving meanwhile is
                // refused.
                m_trialExpired = true;
                await m_decorated.StopAsync()
                    .ConfigureAwait(false);
                await m_periodic.StopAsync()
                    .ConfigureAwait(false);
            });
        }

        await m_decorated.StartAsync(token)
            .ConfigureAwait(false);
    }

    /// <inheritdoc />
    public Task StopAsync()
    {
        // Stopping does not cancel the trial countdown.
        return m_decorated.StopAsync();
    }

    /// <inheritdoc />
    public void ZeroScale(int indicatorId, int scaleId)
    {
        // Zeroing is passed through whatever the trial state.
        m_decorated.ZeroScale(indicatorId, scaleId);
    }
}
