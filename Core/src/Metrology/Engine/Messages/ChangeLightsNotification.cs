using Core.Metrology.RemoteDisplay;
using MediatR;

namespace Core.Metrology.Engine.Messages;

/// <summary>
/// A notification services to indicate a change in the scale lights.
/// </summary>
/// <param name="IndicatorId">The identify of the indicator.</param>
/// <param name="ScaleId">The identify of the scale for the indicator.</param>
/// <param name="LightsValue">The value that represents the states of the 3 lights.</param>
public record ChangeLightsNotification(int IndicatorId, int ScaleId, int LightsValue) : INotification
{
    /// <summary>
    /// Converts the incoming light value to a LightState.
    /// </summary>
    /// <returns>A LightState value.</returns>
    public LightState GetLightState()
    {
        // Only 1 (red) and 2 (green) light a colour. 0 and every other value, including negatives,
        // map to Off.
        return LightsValue switch
        {
            0 => LightState.Off,
            1 => LightState.Red,
            2 => LightState.Green,
            _ => LightState.Off
        };
    }
}
