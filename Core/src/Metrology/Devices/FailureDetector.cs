/*
 * Counts failures and invokes the passed callback once the count exceeds the limit. With a limit
 * of 2, the third call and each later one invoke it until Reset zeroes the count.
 */
namespace Core.Metrology.Devices
{
    public class FailureDetector : IFailureDetector
    {
        private readonly int m_maxFailures;
        private int m_failureCounter = 0;

        public FailureDetector(int maxFailures)
        {
            m_maxFailures = maxFailures;
        }

        public void Reset()
        {
            m_failureCounter = 0;
        }

        public void IncrementFailureCount(Action action)
        {
            m_failureCounter++;

            if (m_failureCounter > m_maxFailures)
            {
                action.Invoke();
            }
        }
    }
}
