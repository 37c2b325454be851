namespace Common
{
    using System.Collections.Concurrent;

    /// <summary>
    /// Provides concurrency control using a <see cref="ConcurrentDictionary{TKey,TValue}"/>.
    /// The Dictionary functions are all atomic and thread-safe, no locking is required.
    /// <remarks>A key is in the dictionary if a process is currently executing, otherwise the key is not in the dictionary.</remarks>
    /// </summary>
    /// <example>
    /// <code>
    /// var gatekeeper = new Gatekeeper();
    ///
    /// if (gatekeeper.TryAdd(key))
    /// {
    ///     // Do process here
    ///
    ///     gatekeeper.TryRemove(key);
    /// }
    /// </code>
    /// </example>
    /// <seealso cref="IGatekeeper" />
    public class Gatekeeper : IGatekeeper
    {
        /// <summary>
        /// The in progress dictionary, storing an unsigned byte is the smallest data type for fast retrieval.
        /// </summary>
        private readonly ConcurrentDictionary<string, byte> m_inProgress = new();

        /// <summary>
        /// Attempts to add the specified KeyValuePair.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <returns></returns>
        public bool TryAdd(string key)
        {
            // Returns false when the key is already present, which means a run for it is in
            // progress. The stored byte is never read. A null key throws ArgumentNullException.
            return this.m_inProgress.TryAdd(key, 1);
        }

        /// <summary>
        /// Attempts to remove and return the value that has the specified key.
        /// </summary>
        /// <param name="key">The key of the element to remove and return.</param>
        /// <returns>
        /// <b>True</b> if the object was removed successfully; otherwise, <b>false</b>.
        /// </returns>
        public bool TryRemove(string key)
        {
            // Must run when the work ends, including on failure. Otherwise the key stays and every
            // later TryAdd for it returns false. Returns false when the key was absent.
            return this.m_inProgress.TryRemove(key, out _);
        }
    }
}
