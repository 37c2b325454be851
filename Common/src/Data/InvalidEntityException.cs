using System;

namespace Common.Data
{
    /// <summary>
    /// Exception thrown when an invalid entity is added to a db context.
    /// </summary>
    [Serializable]
    public class InvalidEntityException : Exception
    {
        /// <summary>
        /// The parameterless form sets an empty message instead of the default text from Exception.
        /// </summary>
        public InvalidEntityException() : base("")
        {
            // Do nothing
        }

        public InvalidEntityException(string message) : base(message)
        {
            // Do nothing
        }

        public InvalidEntityException(string message, Exception innerException) : base(message, innerException)
        {
            // Do nothing
        }
    }
}
