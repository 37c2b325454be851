/*
 * Declares a started flag, a TimeSpan period, a Start taking a Task-returning work delegate, and
 * an awaitable StopAsync.
 */
using System;
using System.Threading.Tasks;

namespace Common;

public interface IPeriodic {
    Boolean IsStarted { get; }
    TimeSpan Period { get; }
    void Start(Func<Task> workAction);
    Task StopAsync();
}
