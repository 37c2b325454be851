/*
 * Passes the system clock's local, UTC and date-only readings through IDateTime.
 */
using System;

namespace Common
{
    public class DateTimeAdapter : IDateTime
    {
        public DateTime Now => DateTime.Now;

        public DateTime UtcNow => DateTime.UtcNow;

        public DateTime Today => DateTime.Today;
    }
}
