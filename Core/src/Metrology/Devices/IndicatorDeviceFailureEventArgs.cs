/*
 * Carries the indicator record of the device whose failure count passed its limit.
 */
namespace Core.Metrology.Devices
{
    public class IndicatorDeviceFailureEventArgs : EventArgs
    {
        public IndicatorDeviceFailureEventArgs(global::Data.Indicator indicator)
        {
            Indicator = indicator;
        }

        public global::Data.Indicator Indicator { get; }
    }
}
