using System;
using System.Threading;
using System.Threading.Tasks;

namespace Core.Connections.Communications
{
    /// <summary>
    /// An interface that manages communication to and from the electronic indicator
    /// that is connected to the system.
    /// </summary>
    public interface IIndicatorCommunicationsSimple : IDisposable
    {
        /// <summary>
        /// Gets a value indicating whether this instance for this description is open.
        /// </summary>
        /// <value><c>true</c> if this instance for this description is open; otherwise, <c>false</c>.</value>
        bool IsOpen { get; }

        /// <summary>
        /// Closes for this description.
        /// </summary>
        void Close();

        /// <summary>
        /// Opens for this description.
        /// </summary>
        void Open();

        /// <summary>
        /// Sends the data to the electronic indicator using the specified data.
        /// </summary>
        /// <param name="data">A string which contains the
        /// data to be sent to the attached electronic indicator.</param>
        /// <returns>A string which is the response which is
        /// returned from the attached electronic indicator.</returns>
        string SendData(string data, int characterDelay);

        /// <summary>
        /// Sends the data asynchronously to the electronic indicator using the specified data.
        /// </summary>
        /// <param name="data">A string which contains the data to be sent to the attached electronic
        /// indicator.</param>
        /// <returns>
        /// A string which is the response that is returned from the attached electronic
        /// indicator.
        /// </returns>
        Task<string> SendDataAsync(
                string            data,
                int               characterDelay,
                CancellationToken token = default);

        /// <summary>
        /// Waits at most 250 ms for the lock on this instance. If the wait times out, the result is
        /// an empty string.
        /// </summary>
        public string OpenAndSendData(string data, int characterDelay = 0)
        {
            // Other code that locks the same object competes for this lock.
            if (Monitor.TryEnter(this, TimeSpan.FromMilliseconds(250)))
            {
                try
                {
                    // The connection is opened lazily, only when it is not already open.
                    if (!IsOpen)
                    {
                        Open();
                    }

                    // Any exception from Open or SendData is caught, and the method then returns
                    // an empty string. A timeout, a failure and an empty reply therefore look the
                    // same to the caller.
                    return SendData(data, characterDelay);
                }
                catch (Exception)
                {
                }
                finally
                {
                    // ensure that the lock is released
                    Monitor.Exit(this);
                }
            }

            return string.Empty;
        }
    }
}
