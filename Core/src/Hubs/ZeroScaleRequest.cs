namespace Core.Hubs
{
    /// <summary>
    /// Responsible as a data bag from a Hub.
    /// </summary>
    public class ZeroScaleRequest
    {
        /// <summary>
        /// Gets or sets the indicator id.
        /// </summary>
        public string? IndicatorId { get; set; }

        /// <summary>
        /// Gets or sets the scale id.
        /// </summary>
        public string? ScaleId { get; set; }
    }
}
