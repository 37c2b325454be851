/*
 * Declares one read-only Boolean property, IsValid, for implementing types.
 */
using System;

namespace Common.Data.Base;

public interface IIsValid {
    Boolean IsValid { get; }
}
