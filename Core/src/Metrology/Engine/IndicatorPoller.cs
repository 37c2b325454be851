using Ardalis.GuardClauses;
using Common;
using Core.Metrology.Devices;
using Data;
using Microsoft.Extensions.Logging;

namespace Core.Metrology.Engine;

/// <summary>
/// Event driven periodic polling of weight from a single indicator
/// </summary>
public class IndicatorPoller : IIndicatorPoller
{
    private readonly ILogger<IndicatorPoller> m_logger;
    private readonly IPeriodicFactory m_periodicFactory;
    private IPeriodic m_periodic;

    /// <summary>
    /// Initializes a new instance of the <see cref="Metrology.Engine.IndicatorPoller"/> class.
    /// </summary>
    /// <param name="logger">An instance of an ILogger.</param>
    /// <param name="periodicFactory">A factory used to create IPeriodic instances.</param>
    /// <param name="device">The device used to poll the indicator.</param>
    /// <param name="indicator">The indicator model used to configure a device.</param>
    public IndicatorPoller(ILogger<IndicatorPoller> logger, IPeriodicFactory periodicFactory, IIndicatorDevice device,
        Indicator indicator)
    {
        m_logger = Guard.Against.Null(logger, nameof(logger));
        m_periodicFactory = Guard.Against.Null(periodicFactory, nameof(periodicFactory));

        Indicator = Guard.Against.Null(indicator, nameof(indicator));
        Device = Guard.Against.Null(device, nameof(device));
    }

    /// <summary>
    /// Gets an instance of an Indicator model used as configuration to the associated device.
    /// </summary>
    public Indicator Indicator { get; }

    /// <summary>
    /// Gets an instance of an indicator device that is polled.
    /// </summary>
    public IIndicatorDevice Device { get; }

    /// <summary>
    /// Requests an indicator for a weight update at a specified rate.
    /// </summary>
    /// <param name="period">The period delay.</param>
    public void Start(TimeSpan period)
    {
        // Only the first call subscribes and starts polling. Later calls do nothing, whatever
        // period they pass.
        if (m_periodic == null)
        {
            // Subscribe before the periodic starts so a failure on the first request is already
            // handled.
            Device.DeviceFailure += HandleDeviceFailure;
            m_periodic = m_periodicFactory.Create(period);
            m_periodic.Start(PollWeightAsync);
        }
    }

    /// <summary>
    /// Stops the poller and disconnects from the indicator.
    /// </summary>
    public async Task StopAsync()
    {
        // A poller that was never started does nothing here, and its device is not closed.
        if ((m_periodic != null) &&
            m_periodic.IsStarted)
        {
            // Unsubscribe before stopping so a failure raised during shutdown cannot reopen a
            // device that is about to be closed.
            Device.DeviceFailure -= HandleDeviceFailure;
            await m_periodic.StopAsync().ConfigureAwait(false);
            Device.Close();
        }
    }

    private void HandleDeviceFailure(object sender, IndicatorDeviceFailureEventArgs e)
    {
        m_logger.LogWarning("Indicator Device Failure: {IndicatorIndicatorType} - {IndicatorIpAddress}",
            e.Indicator.IndicatorType, e.Indicator.IpAddress);

        // Recovery is a close followed by an open. The periodic keeps running, so later ticks poll
        // the reopened device.
        Device.Close();
        Device.Open();
    }

    private Task PollWeightAsync()
    {
        // Each tick of the periodic issues one weight request.
        return Device.RequestWeightAsync();
    }
}
