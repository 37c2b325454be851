/*
 * Runs an async action on each tick of a fixed-period timer until stopped. Start launches one
 * background loop, and StopAsync cancels it, waits for it, then resets state so Start can run
 * again. The action is awaited before the next tick is awaited, so runs never overlap.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Common;

public class Periodic : IPeriodic
{
    private CancellationTokenSource m_cancellationTokenSource = new();
    private readonly PeriodicTimer m_timer;
    private Func<Task>? m_action;
    private Task? m_timerTask;

    public Periodic(TimeSpan period)
    {
        this.Period = period;

        this.m_timer = new PeriodicTimer(this.Period);
    }

    public bool IsStarted { get; private set; }

    public TimeSpan Period { get; }

    public void Start(Func<Task> workAction)
    {
        // A second Start while a loop is running is ignored, keeping the first action.
        if (this.m_timerTask is not null)
        {
            return;
        }

        this.m_action = workAction;

        this.m_cancellationTokenSource = new CancellationTokenSource();
        this.IsStarted = true;

        // Not awaited; the task is held so StopAsync can wait on it and observe its exceptions.
        this.m_timerTask = this.DoWorkAsync();
    }

    public async Task StopAsync()
    {
        if (this.m_timerTask is null)
        {
            return;
        }

        this.m_cancellationTokenSource.Cancel();

        try
        {
            await this.m_timerTask.ConfigureAwait(false);
        }
        finally
        {
            // Reset even when the action's exception is rethrown, so Start works again.
            this.m_cancellationTokenSource.Dispose();
            this.m_cancellationTokenSource = new CancellationTokenSource();
            this.m_timerTask = null;
            this.IsStarted = false;
        }
    }

    private async Task DoWorkAsync()
    {
        try
        {
            // WaitForNextTickAsync returns false only once the timer is disposed; cancellation
            // throws instead, ending the loop through the catch below.
            while (await this.m_timer.WaitForNextTickAsync(this.m_cancellationTokenSource.Token).ConfigureAwait(false))
            {
                if (this.m_action is not null)
                {
                    await this.m_action().ConfigureAwait(false);
                }
            }
        }
        catch (OperationCanceledException) when (this.m_cancellationTokenSource.IsCancellationRequested)
        {
            // Expected when cancellation token is triggered
            // Task cancelled, nothing to do here. The action's own cancellation is not caught, so
            // StopAsync rethrows it like any other exception.
        }
    }
}
