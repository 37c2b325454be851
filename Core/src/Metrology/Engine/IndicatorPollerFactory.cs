using Ardalis.GuardClauses;
using Autofac;
using Autofac.Core;
using Core.Metrology.Devices;
using Data;

namespace Core.Metrology.Engine;

/// <summary>
/// A class to create instances of IndicatorPoller.
/// </summary>
public class IndicatorPollerFactory : IIndicatorPollerFactory
{
    private readonly ILifetimeScope m_scope;

    /// <summary>
    /// Initializes a new instance of the <see cref="Metrology.Engine.IndicatorPollerFactory"/> class.
    /// </summary>
    /// <param name="scope">The parent scope that this factory exists within.</param>
    public IndicatorPollerFactory(ILifetimeScope scope)
    {
        m_scope = Guard.Against.Null(scope, nameof(scope));
    }

    /// <inheritdoc />
    public IIndicatorPoller Create(IIndicatorDevice device, Indicator indicator)
    {
        Guard.Against.Null(indicator, nameof(indicator));
        Guard.Against.Null(device, nameof(device));

        // Typed parameters match constructor arguments by type. The device and indicator are
        // supplied per call, while the logger and periodic factory come from the container.
        var parameters = new List<Parameter>
        {
            new TypedParameter(typeof(IIndicatorDevice), device),
            new TypedParameter(typeof(Indicator), indicator)
        };

        // Every poller is resolved from the scope given to this factory.
        return m_scope.Resolve<IndicatorPoller>(parameters);
    }
}
