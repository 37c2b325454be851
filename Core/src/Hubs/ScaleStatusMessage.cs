namespace Core.Hubs
{
    /// <summary>
    /// Responsible as a data bag from a Hub.
    /// </summary>
    public class ScaleStatusMessage
    {
        /// <summary>
        /// Gets or sets the indicator id.
        /// </summary>
        public int IndicatorId { get; set; }

        /// <summary>
        /// Gets or sets a value indicating if the scale threshold is exceeded.
        /// </summary>
        public bool OverScaleThreshold { get; set; }

        /// <summary>
        /// Gets or sets the scale id.
        /// </summary>
        public int ScaleId { get; set; }

        /// <summary>
        /// Gets or sets the scale name.
        /// </summary>
        public string? ScaleName { get; set; }

        /// <summary>
        /// Gets or sets the weight units.
        /// </summary>
        public string? Units { get; set; }

        /// <summary>
        /// Indicates if the value of the scale is valid.
        /// </summary>
        public bool Valid { get; set; }

        /// <summary>
        /// Gets or sets the weight value.
        /// </summary>
        public string? Weight { get; set; }
    }
}
