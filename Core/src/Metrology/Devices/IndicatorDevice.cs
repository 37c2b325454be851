/*
 * Base for an indicator device that owns one connection and a list of scale devices, and runs all
 * work on that connection through a small channel read by one background loop. Open brings the
 * connection up on demand and starts the reader loop, while RequestWeightAsync and ZeroScaleAsync
 * only enqueue work items that the loop runs one at a time. A successful item resets the failure
 * detector and a failed one counts towards it, and past the limit DeviceFailure is raised. Close
 * stops the loop, closes the connection and publishes an invalid snapshot for every scale.
 */
using Ardalis.GuardClauses;
using Common;
using Core.Connections.Communications;
using Core.Metrology.Data;
using Core.Metrology.Engine.Messages;
using MediatR;
using System.Threading.Channels;

namespace Core.Metrology.Devices
{
    public abstract class IndicatorDevice : IIndicatorDevice
    {
        private const int TIMEOUT_SECONDS = 3;

        private readonly IIndicatorCommunications m_communications;
        private readonly IDateTime m_dateTime;
        private readonly IFailureDetector m_failureDetector;
        private readonly IWeightDataParser m_parser;
        private readonly IPublisher m_publisher;
        private readonly List<IScaleDevice> m_scales = new();

        /// <summary>
        /// Holds at most two pending items, and writing a third drops the oldest pending one
        /// instead of waiting. A request, a zero and a second request queued while the loop is busy
        /// leave only the zero and the second request.
        /// </summary>
        private readonly Channel<ChannelItem> m_channel = Channel.CreateBounded<ChannelItem>(new BoundedChannelOptions(2)
        {
            FullMode = BoundedChannelFullMode.DropOldest
        });
        /// <summary>
        /// Replaced on each reopen of the link. Each reader loop keeps its own captured source, so
        /// cancelling one stops exactly that loop.
        /// </summary>
        private CancellationTokenSource? m_channelCancellationTokenSource;
        private Task? m_channelReaderTask;

        protected IndicatorDevice(IPublisher publisher, IDateTime dateTime, IIndicatorCommunications communications,
            IWeightDataParser parser, global::Data.Indicator indicator, IFailureDetector failureDetector)
        {
            m_dateTime = Guard.Against.Null(dateTime);
            Indicator = Guard.Against.Null(indicator);
            m_publisher = Guard.Against.Null(publisher);
            m_parser = Guard.Against.Null(parser);
            m_communications = Guard.Against.Null(communications);
            m_failureDetector = Guard.Against.Null(failureDetector);

            IsOpen = false;
        }

        public global::Data.Indicator Indicator { get; }

        public bool IsOpen { get; private set; }

        public event EventHandler<IndicatorDeviceFailureEventArgs>? DeviceFailure;

        public void Close()
        {
            // Remembered so that a close which throws leaves IsOpen as it was.
            var wasOpen = IsOpen;

            try
            {
                m_channelCancellationTokenSource?.Cancel();
                // Task.Dispose throws on a task that has not finished, so a loop that is still
                // running is left to end after the cancel.
                if (m_channelReaderTask?.Status is TaskStatus.RanToCompletion or TaskStatus.Faulted or TaskStatus.Canceled)
                {
                    m_channelReaderTask?.Dispose();
                }

                m_communications.Close();

                // A deliberate close resets the failure count, and then every scale gets an
                // invalid snapshot stamped with the current time.
                CommunicationsSuccess();
                PostInvalidSnapshotsForScales();

                IsOpen = false;
            }
            catch (Exception)
            {
                IsOpen = wasOpen;
            }
        }

        /// <summary>
        /// Called from derived constructors. Each added scale gets an invalid snapshot at once, so
        /// published state starts invalid until a weight is read.
        /// </summary>
        protected void AddScales(IEnumerable<IScaleDevice> scales)
        {
            m_scales.AddRange(scales);
            PostInvalidSnapshotsForScales();
        }

        protected IEnumerable<IScaleDevice> Devices => m_scales;

        /// <summary>
        /// Sets IsOpen from whether the link could be brought up. An exception from opening is
        /// swallowed, so it only leaves IsOpen false and counts no failure.
        /// </summary>
        public void Open()
        {
            try
            {
                TryOpenIfClosed();

                IsOpen = true;
            }
            catch (Exception)
            {
                IsOpen = false;
            }
        }

        /// <summary>
        /// The returned task completes once the item is queued, not when the weight is read, and
        /// snapshots arrive later as published notifications. Open swallows its own errors, so the
        /// catch counts only failures from queuing, such as a cancelled token.
        /// </summary>
        public async Task RequestWeightAsync(CancellationToken cancellationToken = new())
        {
            try
            {
                Open();

                if (IsOpen)
                {
                    await m_channel.Writer.WriteAsync(new ChannelItem(ChannelMessage.RequestWeight, TryRequestWeightImplAsync), cancellationToken)
                                          .ConfigureAwait(false);
                }
            }
            catch (Exception)
            {
                CommunicationsFailed();
            }
        }

        public async Task ZeroScaleAsync(int scaleId, CancellationToken cancellationToken = new())
        {
            // An unknown scale id does nothing: no link is opened and no failure is counted.
            var scaleDevice = m_scales.FirstOrDefault(x => x.ScaleId == scaleId);
            if (scaleDevice != null)
            {
                try
                {
                    Open();

                    if (IsOpen)
                    {
                        await m_channel.Writer.WriteAsync(new ChannelItem(ChannelMessage.Zero, () => TryZeroScaleAsync(scaleDevice)), cancellationToken)
                                              .ConfigureAwait(false);
                    }
                }
                catch (Exception)
                {
                    CommunicationsFailed();
                }
            }
        }

        protected virtual void OnDeviceFailure(object? sender, IndicatorDeviceFailureEventArgs e)
        {
            DeviceFailure?.Invoke(sender, e);
        }

        protected void PostInvalidSnapshotsForScales()
        {
            foreach (var scale in m_scales)
            {
                m_publisher.Publish(new SnapshotNotification(Snapshot.Invalid(m_dateTime.Now, scale.Scale)));
            }
        }

        /// <summary>
        /// Polls the scales one after another, each with a three-second timeout, and publishes each
        /// snapshot before asking the next. The reader loop calls this without a token.
        /// </summary>
        protected virtual async Task RequestWeightImplAsync(CancellationToken cancellationToken = new())
        {
            foreach (var scale in m_scales)
            {
                var snapshot = await scale.RequestAsync(m_communications, m_parser, TimeSpan.FromSeconds(TIMEOUT_SECONDS), cancellationToken)
                                          .ConfigureAwait(false);

                await m_publisher.Publish(new SnapshotNotification(snapshot), cancellationToken)
                                 .ConfigureAwait(false);
            }
        }

        private void CommunicationsFailed()
        {
            // Past the detector's limit, each further failure raises DeviceFailure once, until a
            // success resets the count.
            m_failureDetector.IncrementFailureCount(NotifyFailure);
        }

        private void CommunicationsSuccess()
        {
            m_failureDetector.Reset();
        }

        private void NotifyFailure()
        {
            OnDeviceFailure(this, new IndicatorDeviceFailureEventArgs(Indicator));
        }

        /// <summary>
        /// Runs only when the link itself is closed. It then resets the failure count, cancels and
        /// replaces the token source and starts a new reader loop.
        /// </summary>
        private void TryOpenIfClosed()
        {
            if (!m_communications.IsOpen)
            {
                m_communications.Open();
                CommunicationsSuccess();

                // The reader loop of the link that dropped is cancelled, so one loop serves the link.
                m_channelCancellationTokenSource?.Cancel();
                m_channelCancellationTokenSource?.Dispose();
                var cancellationTokenSource = m_channelCancellationTokenSource = new CancellationTokenSource();

                // The loop captures the local source rather than the field. A later reopen that
                // replaces the field therefore cancels this loop, which never sees the new token.
                m_channelReaderTask = Task.Factory.StartNew(async () =>
                {
                    await foreach (var item in m_channel.Reader.ReadAllAsync(cancellationTokenSource.Token))
                    {
                        // Stops before running an item dequeued after cancellation of this loop's
                        // own token source.
                        if (cancellationTokenSource.IsCancellationRequested)
                        {
                            return;
                        }

                        // An item's exception is only written to the console, so the loop keeps
                        // serving later items.
                        try
                        {
                            await item.Task()
                                      .ConfigureAwait(false);
                        }
                        catch (Exception)
                        {
                            Console.WriteLine("Indicator Device Channel Reader Item Failed:" + item.Message.ToString());
                        }
                    }
                }, cancellationTokenSource.Token);
            }
        }

        private async Task TryRequestWeightImplAsync()
        {
            try
            {
                await RequestWeightImplAsync()
                    .ConfigureAwait(false);

                CommunicationsSuccess();
            }
            catch (Exception)
            {
                CommunicationsFailed();
            }
        }

        private async Task TryZeroScaleAsync(IScaleDevice scaleDevice)
        {
            try
            {
                await scaleDevice.ZeroAsync(m_communications)
                                 .ConfigureAwait(false);

                CommunicationsSuccess();
            }
            catch (Exception)
            {
                CommunicationsFailed();
            }
        }

        /// <summary>
        /// Message is used only to label the console line when the item fails.
        /// </summary>
        private record ChannelItem(ChannelMessage Message, Func<Task> Task)
        {
        } // record

        private enum ChannelMessage
        {
            Zero,
            RequestWeight
        } // enum
    } // class
}
