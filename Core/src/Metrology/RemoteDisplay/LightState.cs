/*
 * Lists the light states used when setting remote display lights; Off is the default zero value.
 */
namespace Core.Metrology.RemoteDisplay;

public enum LightState
{
    Off,
    Red,
    Green
}
