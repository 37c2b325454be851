/*
 * Mediator notification that names a scale by its indicator id and scale id.
 */
using MediatR;

namespace Core.Metrology.Engine.Messages
{
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public record ZeroScaleNotification(int IndicatorId, int ScaleId) : INotification { }
}
