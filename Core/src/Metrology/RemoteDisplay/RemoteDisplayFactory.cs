/*
 * Builds the IRemoteDisplay for one indicator and scale by loading the indicator with a fresh
 * database context and finding the scale's configured remote display. It returns a LaserLight 2
 * display only when the kind matches and the connection info is valid; otherwise it returns an
 * object that ignores every call.
 */
using Ardalis.GuardClauses;
using Autofac;
using Core.Connections.Communications;
using Core.Data;
using Data.Persistence.Context;
using Microsoft.EntityFrameworkCore;

namespace Core.Metrology.RemoteDisplay;

public class RemoteDisplayFactory : IRemoteDisplayFactory
{
	private readonly ILifetimeScope m_scope;

	public RemoteDisplayFactory(ILifetimeScope scope)
	{
		Guard.Against.Null(scope);
		m_scope = scope;
	}

	public async Task<IRemoteDisplay> CreateAsync(int indicatorId, int scaleId, CancellationToken cancellationToken = default)
	{
		// so that each call to create a remote display gets its own copy of ef core db context
		using var scope = m_scope.BeginLifetimeScope();
		var dbContextFactory = scope.Resolve<IDbContextFactory<ApplicationDbContext>>();
		var indicators = scope.Resolve<IIndicators>();

		await using var db = await dbContextFactory
			.CreateDbContextAsync(cancellationToken)
			.ConfigureAwait(false);

		var indicator = await indicators.GetAsync(db, indicatorId, cancellationToken).ConfigureAwait(false);
		var scale = indicator?.Scales.FirstOrDefault(x => x.Id == scaleId);
		var display = scale?.RemoteDisplay;
		// The kind must equal "LaserLight 2" exactly, with case counted; a missing indicator,
		// scale or display also leads to the do-nothing display.
		return (display is not null && display.RemoteDisplayKind == "LaserLight 2")
			? CreateLaserLight2(display)
			: new NullRemoteDisplay();
	}

	private IRemoteDisplay CreateLaserLight2(global::Data.RemoteDisplay display)
	{
		Guard.Against.Null(display);

		// we do create remote display objects without connection info
		if (display.HasValidConnectionInfo)
		{
			// Resolved from the factory's own scope, not from the per-call child scope that is
			// disposed when CreateAsync returns; the parameter name must match the constructor's
			// connection parameter.
			return m_scope.Resolve<RemoteDisplayLaserLight2>(
				new NamedParameter("connection", GetConnection(display)));
		}

		return new NullRemoteDisplay();
	}

	private static IIndicatorCommunicationsSimple GetConnection(global::Data.RemoteDisplay display)
	{
		Guard.Against.Null(display);
		// IpAddress is taken as non-null because the caller checks HasValidConnectionInfo first.
		return new IndicatorCommunicationsTcp(display.IpAddress!, display.TcpPort);
	}
}
