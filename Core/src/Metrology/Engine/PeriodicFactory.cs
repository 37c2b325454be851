using Ardalis.GuardClauses;
using Autofac;
using Autofac.Core;
using Common;

namespace Core.Metrology.Engine;

/// <summary>
/// A factory used to create and instance of a Periodic.
/// </summary>
public class PeriodicFactory : IPeriodicFactory
{
    private readonly ILifetimeScope m_scope;

    /// <summary>
    /// Initializes a new instance of the <see cref="Metrology.Engine.PeriodicFactory"/> class.
    /// </summary>
    /// <param name="scope">The parent scope that this factory exists within.</param>
    public PeriodicFactory(ILifetimeScope scope)
    {
        m_scope = Guard.Against.Null(scope, nameof(scope));
    }

    /// <summary>
    /// Creates an instance of IPeriodic.
    /// </summary>
    /// <param name="period">The period to configure the peridoic.</param>
    /// <returns>The created periodic.</returns>
    public IPeriodic Create(TimeSpan period)
    {
        // A named parameter matches by constructor parameter name, so the resolved IPeriodic must
        // take an argument called "period". Renaming that argument breaks resolution.
        var parameters = new List<Parameter>
        {
            new NamedParameter("period", period)
        };

        return m_scope.Resolve<IPeriodic>(parameters);
    }
}
