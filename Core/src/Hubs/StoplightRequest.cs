namespace Core.Hubs
{
    /// <summary>
    /// Responsible as a data bag from a Hub.
    /// </summary>
    public class StoplightRequest
    {
        /// <summary>
        /// Gets or sets the indicator id.
        /// </summary>
        public string? IndicatorId { get; set; }

        /// <summary>
        /// Gets or sets the signal lights request value.
        /// </summary>
        public string? LightsValue { get; set; }

        /// <summary>
        /// Gets or sets the scale id.
        /// </summary>
        public string? ScaleId { get; set; }
    }
}
