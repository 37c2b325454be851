using System.Threading.Tasks;
using Ardalis.GuardClauses;
using Core.Metrology.Engine.Messages;
using MediatR;
using Microsoft.AspNetCore.SignalR;

namespace Core.Hubs
{
    /// <summary>
    /// Responsible for receiving scale requests from clients. The hub provides a server-side abstraction to enable automated communication.
    /// </summary>
    public class WeightHub : Hub
    {
        private readonly IPublisher m_publisher;

        /// <summary>
        /// Class constructor.
        /// </summary>
        /// <param name="publisher">A MediatR mechanism for communication.</param>
        public WeightHub(IPublisher publisher)
        {
            Guard.Against.Null(publisher, nameof(publisher));
            m_publisher = publisher;
        }

        /// <summary>
        /// Sends the stop light request to the MediatR.
        /// </summary>
        /// <param name="request"></param>
        public async Task ChangeLights(StoplightRequest request)
        {
            // Ids and the lights value arrive as strings; if any of them is not an integer, the
            // request is dropped without an error to the client.
            if (int.TryParse(request.IndicatorId, out var indicatorId) &&
                int.TryParse(request.ScaleId, out var scaleId) &&
                int.TryParse(request.LightsValue, out var lightsValue))
            {
                // Published to every MediatR notification handler; the hub waits until they have
                // run.
                await m_publisher.Publish(new ChangeLightsNotification(indicatorId, scaleId, lightsValue)).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Sends the request to zero the scale to the MediatR.
        /// </summary>
        /// <param name="request"></param>
        public async Task ZeroScale(ZeroScaleRequest request)
        {
            // Both ids must parse as integers, or nothing is published.
            if (int.TryParse(request.IndicatorId, out var indicatorId) && int.TryParse(request.ScaleId, out var scaleId))
            {
                await m_publisher.Publish(new ZeroScaleNotification(indicatorId, scaleId)).ConfigureAwait(false);
            }
        }
    }
}
