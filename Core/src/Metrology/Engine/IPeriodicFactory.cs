/*
 * Declares a factory that creates an IPeriodic for a given time period.
 */
using Common;
using System;

namespace Core.Metrology.Engine;

public interface IPeriodicFactory
{
    IPeriodic Create(TimeSpan period);
}
