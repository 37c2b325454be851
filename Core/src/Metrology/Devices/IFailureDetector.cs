/*
 * Declares a failure counter whose increments each take an Action, plus a Reset.
 */
using System;

namespace Core.Metrology.Devices;

public interface IFailureDetector
{
    void IncrementFailureCount(Action action);
    void Reset();
}
