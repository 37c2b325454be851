/*
 * Creates IIndicators instances from the Autofac lifetime scope. The given database context is
 * passed as the constructor parameter named "context", and both the scope and the context must be
 * non-null.
 */
using Ardalis.GuardClauses;
using Autofac;
using Core.Persistence;

namespace Core.Data.Factory
{
    public class IndicatorsFactory : IIndicatorsFactory
	{
		private readonly ILifetimeScope m_scope;

		public IndicatorsFactory(ILifetimeScope scope)
		{
			Guard.Against.Null(scope, nameof(scope));

			m_scope = scope;
		}

		public IIndicators Create(IApplicationDbContext context)
		{
			Guard.Against.Null(context, nameof(context));

			return m_scope.Resolve<IIndicators>(new NamedParameter("context", context));
		}
	}
}
