/*
 * Relays each ChangeLightsNotification published through MediatR to the remote queue's SetLights,
 * passing the indicator id, the scale id and the notification's light state; the work is
 * synchronous, so the handler returns an already completed task.
 */
using Ardalis.GuardClauses;
using MediatR;
using System.Diagnostics.CodeAnalysis;

using Core.Metrology.Engine.Messages;

namespace Core.Metrology.RemoteDisplay;

[ExcludeFromCodeCoverage]
public class ChangeLightsRequestHandler : INotificationHandler<ChangeLightsNotification>
{
	private readonly IRemoteQueue m_remoteQueue;

	public ChangeLightsRequestHandler(IRemoteQueue remoteQueue)
	{
		Guard.Against.Null(remoteQueue);

		m_remoteQueue = remoteQueue;
	}

	public Task Handle(ChangeLightsNotification notification, CancellationToken cancellationToken)
	{
		m_remoteQueue.SetLights(notification.IndicatorId, notification.ScaleId, notification.GetLightState());
		return Task.CompletedTask;
	}
}
