namespace Core.Hubs
{
    /// <summary>
    /// Responsible as a data bag from a Hub.
    /// </summary>
    public class SnapshotMessage
    {
        /// <summary>
        /// Indicates if the weight can be used for a weighment.
        /// </summary>
        public bool CanUseForWeighment { get; set; }

        /// <summary>
        /// Gets or sets the indicator id.
        /// </summary>
        public int IndicatorId { get; set; }

        /// <summary>
        /// Gets or sets if the mode of the scale will prevent updating or writing.
        /// </summary>
        public bool IsInhibited { get; set; }

        /// <summary>
        /// Gets or sets the scale id.
        /// </summary>
        public int ScaleId { get; set; }

        /// <summary>
        /// Gets or sets the scale name.
        /// </summary>
        public string? ScaleName { get; set; }

        /// <summary>
        /// Gets or sets the weight status text.
        /// </summary>
        public string? StatusText { get; set; }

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
