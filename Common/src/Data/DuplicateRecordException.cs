using System;

namespace Common.Data;

/// <summary>
/// Exception thrown when a duplicate database record exists.
/// </summary>
public class DuplicateRecordException : Exception
{
    /// <summary>
    /// Uses an empty message rather than the default Exception message.
    /// </summary>
    public DuplicateRecordException() : base("")
    {
        // Do nothing
    }

    public DuplicateRecordException(string message) : base(message)
    {
        // Do nothing
    }

    public DuplicateRecordException(string message, Exception innerException) : base(message, innerException)
    {
        // Do nothing
    }
}
