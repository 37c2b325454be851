namespace Common
{
    using System;

    /// <summary>
    /// Class DateRange.
    /// </summary>
    public class DateRange
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DateRange" /> class with the same start and end dates.
        /// </summary>
        /// <param name="date">The date of the range.</param>
        public DateRange(DateTime date)
        {
            this.StartDate = date;
            this.EndDate = date;
            // The expanded range spans the whole day: an input at 14:30 gives 00:00:00 through
            // 23:59:59 of that day.
            this.ExpandedStartDate = new DateTime(this.StartDate.Year, this.StartDate.Month, this.StartDate.Day);
            // Built without milliseconds, and with DateTimeKind.Unspecified whatever the Kind of
            // the input.
            this.ExpandedEndDate = new DateTime(this.EndDate.Year, this.EndDate.Month, this.EndDate.Day, 23, 59, 59);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DateRange" /> class.
        /// </summary>
        /// <param name="startDate">The start date.</param>
        /// <param name="endDate">The end date.</param>
        /// <param name="expandable"><strong>True</strong> to replace the Expanded Start and End Dates with their actual values,
        /// <strong>False</strong> to make the Expanded Start and End Dates equal to the Start and End Dates.</param>
        public DateRange(DateTime startDate, DateTime endDate, bool expandable = true)
        {
            // Without expansion, the expanded dates keep the exact times passed in. No check is
            // made that startDate is before endDate.
            this.ExpandedStartDate = this.StartDate = startDate;
            this.ExpandedEndDate = this.EndDate = endDate;
            if (expandable)
            {
                this.ExpandedStartDate = new DateTime(this.StartDate.Year, this.StartDate.Month, this.StartDate.Day);
                this.ExpandedEndDate = new DateTime(this.EndDate.Year, this.EndDate.Month, this.EndDate.Day, 23, 59, 59);
            }
        }

        /// <summary>
        /// Gets the end date.
        /// </summary>
        /// <value>The end date.</value>
        public DateTime EndDate { get; }

        /// <summary>
        /// Gets the expanded end date.
        /// </summary>
        /// <value>The expanded end date.</value>
        public DateTime ExpandedEndDate { get; }

        /// <summary>
        /// Gets the expanded start date.
        /// </summary>
        /// <value>The expanded start date.</value>
        public DateTime ExpandedStartDate { get; }

        /// <summary>
        /// Gets the start date.
        /// </summary>
        /// <value>The start date.</value>
        public DateTime StartDate { get; }
    }
}
