/*
 * Exposes Now, Today and UtcNow as properties, so the current time comes through this interface.
 */
using System;

namespace Common;

public interface IDateTime {
    DateTime Now { get; }
    DateTime Today { get; }
    DateTime UtcNow { get; }
}
