using System.Text.RegularExpressions;
using Common;
using Core.Connections;
using Core.Connections.Communications;
using Core.Hubs;
using Core.Metrology.Data;
using Core.Metrology.Devices;
using Core.Metrology.Engine.Messages;
using Data;
using DeviceStandIn;
using MediatR;
using Microsoft.AspNetCore.SignalR.Client;
using Tests.Support;

namespace Tests;

/// <summary>
/// The live jobs through the running program, against indicator and display stand-ins.
/// </summary>
public class LiveJobsTests
{
    /// <summary>
    /// This is the same frame GalbeTroStreamFormatter produces for 12.5 lb, gross, valid.
    /// </summary>
    private const string FRAME = "\x02    12.5LG \r\n";

    [Fact]
    public async Task HubClientsReceiveTheWeightUntilTheIndicatorFallsSilent()
    {
        // This StandIn is not under using, because the test disposes it midway to make the
        // indicator fall silent.
        var indicator = new StandIn(0, FRAME);
        var path = TestHost.NewDatabasePath();
        var stored = TestHost.Store(path, TestHost.NewIndicator("520", indicator.Port, new Scale { Name = "Hopper" }));
        await using var host = new TestHost(path);
        var messages = new List<object>();
        await using var hub = await host.ConnectAsync(messages);
        var scale = stored.Scales[0];

        // The tuple comparison checks all six fields at once; the weight arrives as the text 12.5
        // and the units as lb.
        Assert.True(await TestHost.UntilAsync(() => TestHost.Received<ScaleStatusMessage>(messages).Any(x =>
            (x.IndicatorId, x.ScaleId, x.ScaleName, x.Weight, x.Units, x.Valid) == (stored.Id, scale.Id, "Hopper", "12.5", "lb", true))));
        Assert.True(await TestHost.UntilAsync(() => TestHost.Received<SnapshotMessage>(messages).Any(x =>
            (x.IndicatorId, x.ScaleId, x.ScaleName, x.Weight, x.Units, x.Valid) == (stored.Id, scale.Id, "Hopper", "12.5", "lb", true))));

        indicator.Dispose();
        // The hub callbacks add under the same lock, so clearing cannot race them.
        lock (messages)
        {
            messages.Clear();
        }

        // After the clear, only messages sent since the indicator stopped are seen. Within 4
        // seconds a snapshot for the scale must arrive marked not valid.
        Assert.True(await TestHost.UntilAsync(() => TestHost.Received<SnapshotMessage>(messages).Any(x => x.ScaleId == scale.Id && !x.Valid), 4));
    }

    /// <summary>
    /// Each row gives the indicator type, the command the driver must send first, the StandIn's
    /// fixed reply, and the weight that reply must parse to.
    /// </summary>
    [Theory]
    [InlineData("520", "S\r", FRAME, "12.5")]
    [InlineData("920i", "SF#2\r", FRAME, "12.5")]
    [InlineData("Virtui2", "SC2.S\r", "\x02    12.5LNM\r\n", "12.5")]
    [InlineData("Cardinal 738", "\x05", " 0012.5 lb N mo\r", "12.5")]
    [InlineData("Avery Weigh-Tronix E1105", "\x07", "\x02   12.5GSlb  \x03\r", "12.5")]
    [InlineData("Avery Weigh-Tronix WI127", "\x07", "\x02  -12.5N0kg\x03\r", "-12.5")]
    [InlineData("Toledo 8530", "\x05", "\x02#  001250000000\r", "125")]
    [InlineData("SCT-2200", "READ\r", "01,ST,GS, 4000.00,lb\r\n", "4000.00")]
    public async Task EachDriverPollsItsIndicatorAndPublishesTheParsedWeight(string type, string command, string frame, string weight)
    {
        using var standIn = new StandIn(0, frame);
        var publisher = new CapturingPublisher();
        var indicator = TestHost.NewIndicator(type, standIn.Port, new Scale { Id = 4, IndicatorId = 9, Name = "Hopper", Channel = 2 });
        var device = new IndicatorDeviceFactory(new ConnectionFactory(), publisher, new DateTimeAdapter(), 3).Create(indicator);
        try
        {
            // One request is enough here. If the wait fails, the message shows the escaped bytes
            // the StandIn received.
            await device.RequestWeightAsync();

            Assert.True(await TestHost.UntilAsync(() => publisher.Snapshots.Any(x => Snapshot.IsValid(x) && x.Weight.Value == decimal.Parse(weight)), 5),
                StandIn.Escape(standIn.Received));
            // StartsWith checks the driver's first command. Channel 2 appears in the 920i and
            // Virtui2 commands.
            Assert.StartsWith(command, standIn.Received);
        }
        finally
        {
            // Closing in finally shuts the device even when an assertion fails.
            device.Close();
        }
    }

    [Fact]
    public async Task ALinkThatDropsIsReopenedWithASingleReaderOfTheRequests()
    {
        using var standIn = new StandIn(0, FRAME);
        // Each publish takes 300 ms, which is long enough for overlapping readers to show up in
        // MostAtOnce.
        var publisher = new CapturingPublisher { Delay = TimeSpan.FromMilliseconds(300) };
        var clock = new DateTimeAdapter();
        var link = new IndicatorCommunicationsTcp("127.0.0.1", standIn.Port);
        // The device is built by hand so the test holds the link itself and can close it under the
        // device.
        var device = new Core.Metrology.Devices.Rlws.SingleScale.Indicator(publisher, link, new Core.Metrology.Devices.Rlws.Base.Parser(clock), clock,
            new Core.Metrology.Devices.Rlws.SingleScale.ScaleDeviceFactory(), TestHost.NewIndicator("520", standIn.Port, new Scale { Name = "Hopper" }), new FailureDetector(3));
        try
        {
            await device.RequestWeightAsync();
            Assert.True(await TestHost.UntilAsync(() => publisher.Snapshots.Any(Snapshot.IsValid), 5));

            // The link is closed without the device being told, so the next two requests must
            // reopen it.
            link.Close();
            await device.RequestWeightAsync();
            await device.RequestWeightAsync();

            Assert.True(await TestHost.UntilAsync(() => publisher.Snapshots.Count(Snapshot.IsValid) == 3, 5));
            // Three valid snapshots arrive, yet never more than one valid publish is in flight at
            // a time, so the reopened link has a single reader.
            Assert.Equal(1, publisher.MostAtOnce);
        }
        finally
        {
            device.Close();
        }
    }

    [Fact]
    public async Task ZeroScaleSendsEachTypesZeroCommandAndIgnoresIdsThatAreNotNumbers()
    {
        // Each case pairs an indicator type and scale channel with its StandIn's reply and the
        // zero command expected. The 920i and Virtui2 commands carry the channel, 3 and 2.
        var cases = new (string Type, int Channel, string Frame, string Zero)[]
        {
            ("520", 1, FRAME, "KZERO\r"),
            ("920i", 3, FRAME, "KBASE\rK3\rKENTER\rKZERO\rKENTER\r"),
            ("Virtui2", 2, "\x02    12.5LNM\r\n", "SC2.ZERO\r\n"),
            ("SCT-2200", 1, "ST,GS, 4000.00,lb\r\n", "Z\r\n"),
        };
        var path = TestHost.NewDatabasePath();
        // There is one StandIn per case, and all are disposed in the finally block because none is
        // under using.
        var standIns = cases.Select(x => new StandIn(0, x.Frame)).ToArray();
        var stored = cases.Select((x, i) => TestHost.Store(path, TestHost.NewIndicator(x.Type, standIns[i].Port, new Scale { Name = x.Type, Channel = x.Channel }))).ToArray();
        try
        {
            await using var host = new TestHost(path);
            await using var hub = await host.ConnectAsync(new List<object>());

            // Ids that are not numbers are ignored. Because of that, the later check finds KZERO
            // only once on the first indicator, from the valid request in the loop.
            await hub.InvokeAsync(nameof(WeightHub.ZeroScale), new ZeroScaleRequest { IndicatorId = "first", ScaleId = stored[0].Scales[0].Id.ToString() });
            await hub.InvokeAsync(nameof(WeightHub.ZeroScale), new ZeroScaleRequest { IndicatorId = stored[0].Id.ToString(), ScaleId = "1st" });
            foreach (var indicator in stored)
            {
                await hub.InvokeAsync(nameof(WeightHub.ZeroScale), new ZeroScaleRequest { IndicatorId = indicator.Id.ToString(), ScaleId = indicator.Scales[0].Id.ToString() });
            }

            for (var i = 0; i < cases.Length; i++)
            {
                // The lambda reads i, but each await finishes before i changes, so every wait
                // checks its own case.
                Assert.True(await TestHost.UntilAsync(() => standIns[i].Received.Contains(cases[i].Zero)), cases[i].Type);
            }
            Assert.Single(Regex.Matches(standIns[0].Received, "KZERO"));
        }
        finally
        {
            Array.ForEach(standIns, x => x.Dispose());
        }
    }

    [Fact]
    public async Task RemoteDisplayShowsTheWeightAndThenTheStoplights()
    {
        using var indicator = new StandIn(0, FRAME);
        // The reply is null; the test only reads what the display receives.
        using var display = new StandIn(0, null);
        var path = TestHost.NewDatabasePath();
        var stored = TestHost.Store(path, TestHost.NewIndicator("520", indicator.Port,
            new Scale { Name = "Hopper", RemoteDisplay = new RemoteDisplay { IpAddress = "127.0.0.1", TcpPort = display.Port } }));
        await using var host = new TestHost(path);
        await using var hub = await host.ConnectAsync(new List<object>());

        // The display receives the same frame the indicator sent.
        Assert.True(await TestHost.UntilAsync(() => display.Received.Contains(FRAME)));

        // Each lights value has its own command, using the mapping EngineRulesTests checks: 1 red,
        // 2 green, 0 off.
        foreach (var (lights, command) in new[] { ("1", "|00DO3!"), ("2", "|00DO2!"), ("0", "|00DO0!") })
        {
            var request = new StoplightRequest { IndicatorId = stored.Id.ToString(), ScaleId = stored.Scales[0].Id.ToString(), LightsValue = lights };
            await hub.InvokeAsync(nameof(WeightHub.ChangeLights), request);
            // Each command must appear five times back to back in what the display received.
            Assert.True(await TestHost.UntilAsync(() => display.Received.Contains(string.Concat(Enumerable.Repeat(command, 5)))), command);
        }
    }

    [Fact]
    public async Task ConfigurationUpdatePollsAnIndicatorAddedWhileRunning()
    {
        using var standIn = new StandIn(0, FRAME);
        var path = TestHost.NewDatabasePath();
        await using var host = new TestHost(path);
        var messages = new List<object>();
        await using var hub = await host.ConnectAsync(messages);

        // The indicator is stored after the host started. The 500 ms pause with nothing received
        // shows the running engine does not pick it up by itself.
        TestHost.Store(path, TestHost.NewIndicator("520", standIn.Port, new Scale { Name = "Added" }));
        await Task.Delay(500);
        Assert.Empty(standIn.Received);

        // Sending DeviceConfigurationUpdate through MediatR makes the engine poll the new
        // indicator, after which its snapshots reach the hub.
        Assert.True(await host.Resolve<IMediator>().Send(new DeviceConfigurationUpdate()));
        Assert.True(await TestHost.UntilAsync(() => TestHost.Received<SnapshotMessage>(messages).Any(x => x.ScaleName == "Added" && x.Valid && x.Weight == "12.5")));
    }

    /// <summary>
    /// An IPublisher that keeps every snapshot and tracks the largest number of valid snapshots
    /// being published at the same moment.
    /// </summary>
    private class CapturingPublisher : IPublisher
    {
        private readonly List<Snapshot> m_snapshots = new();
        private int m_publishing;

        /// <summary>
        /// How long each publish takes; MostAtOnce counts the valid snapshots published at once.
        /// </summary>
        public TimeSpan Delay { get; init; }

        public int MostAtOnce { get; private set; }

        public Snapshot[] Snapshots
        {
            get { lock (m_snapshots) { return m_snapshots.ToArray(); } }
        }

        /// <summary>
        /// The non-generic overload casts, so any notification other than a SnapshotNotification
        /// throws InvalidCastException.
        /// </summary>
        public Task Publish(object notification, CancellationToken cancellationToken = default) =>
            Publish((SnapshotNotification)notification, cancellationToken);

        public async Task Publish<TNotification>(TNotification notification, CancellationToken cancellationToken = default)
            where TNotification : INotification
        {
            var snapshot = ((SnapshotNotification)(object)notification).Snapshot;
            var valid = Snapshot.IsValid(snapshot);
            lock (m_snapshots)
            {
                // Only valid snapshots count toward the in-flight total. The count and MostAtOnce
                // change under the list's lock, so concurrent publishes see consistent values.
                m_publishing += valid ? 1 : 0;
                MostAtOnce = Math.Max(MostAtOnce, m_publishing);
            }
            // The snapshot is added only after the delay, so Snapshots lists a publish only once
            // it has finished.
            await Task.Delay(Delay);
            lock (m_snapshots)
            {
                m_publishing -= valid ? 1 : 0;
                m_snapshots.Add(snapshot);
            }
        }
    }
}
