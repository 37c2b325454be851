/*
 * Declares one read-only Boolean property, IsTransientEntity, for implementing types.
 */
using System;

namespace Common.Data.Base;

public interface ITransientEntity {
    Boolean IsTransientEntity { get; }
}
