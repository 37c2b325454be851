/*
 * Checks LicenseManager, LicensableSnapshotsDecorator and DeviceManager. Three kinds of licence
 * file leave the manager in trial mode with no features: an absent file, text that is not base64,
 * and a licence signed by a newly generated RSA key. In a trial run with a 20 ms Periodic, the
 * decorator stops the wrapped ISnapshots once and then keeps later starts and restarts from
 * reaching it. The machine device id is checked for stability and shape.
 */
using System.Security.Cryptography;
using System.Text;
using Common;
using Core.Licensing;
using Core.Metrology.Engine;
using Microsoft.Extensions.Logging.Abstractions;
using Newtonsoft.Json;
using Tests.Support;

namespace Tests;

public class LicensingTests
{
    private const string DEVICE_ID = "ABCD 1234 EFGH 5678";

    /// <summary>
    /// For the empty entry, no file is written at all.
    /// </summary>
    public static TheoryData<string> UnusableLicenceFiles => new()
    {
        "",
        "not base64\r\nat all\r\n",
        SignedByAnotherKey(),
    };

    [Theory]
    [MemberData(nameof(UnusableLicenceFiles))]
    public async Task MissingGarbledOrForeignLicenceLeavesTrialModeAndNoFeature(string contents)
    {
        // A new name for each case keeps the runs from reading each other's files.
        var path = Path.Combine(Path.GetTempPath(), $"licence-{Guid.NewGuid():N}.lic");
        if (contents.Length > 0)
        {
            await File.WriteAllTextAsync(path, contents);
        }
        var manager = new LicenseManager(new FixedDeviceManager(), new LicenseFileReader(path));

        await manager.InitAsync();

        Assert.True(manager.IsTrialMode());
        Assert.False(manager.IsFeatureLicensed(Constants.LicenseFeatures.BASE));
        Assert.Empty(manager.License.Features);
    }

    [Fact]
    public async Task TrialStopsTheEngineWhenItsPeriodEndsAndRefusesItAfterwards()
    {
        // Nothing in this test writes none.lic, so the manager starts in trial mode.
        var manager = new LicenseManager(new FixedDeviceManager(), new LicenseFileReader(Path.Combine(Path.GetTempPath(), "none.lic")));
        await manager.InitAsync();
        var engine = new CountingSnapshots();
        // Whatever period the decorator asks for, the timer it gets runs every 20 ms.
        var decorator = new LicensableSnapshotsDecorator(NullLogger<LicensableSnapshotsDecorator>.Instance, manager, new ShortPeriodicFactory(), engine);

        await decorator.StartAsync();
        Assert.True(await TestHost.UntilAsync(() => engine.Stops == 1, 5));
        await decorator.StartAsync();

        Assert.False(await decorator.RestartAsync());
        // The pair is (1, 0): the engine was started once and never restarted, so both calls after
        // the stop were held back before reaching it.
        Assert.Equal((1, 0), (engine.Starts, engine.Restarts));
    }

    [Fact]
    public void MachineDeviceIdIsStableGroupedAndUpperCase()
    {
        var manager = new DeviceManager(NullLogger<DeviceManager>.Instance, new GroupingTextFormatter());

        var deviceId = manager.GetDeviceId();

        Assert.Equal(deviceId, manager.GetDeviceId());
        Assert.Equal(deviceId.ToUpperInvariant(), deviceId);
        // The pattern requires groups of one to four upper-case letters or digits, with at least
        // one dot splitting the id into parts.
        Assert.Matches("^([0-9A-Z]{1,4} )*[0-9A-Z]{1,4}(\\.([0-9A-Z]{1,4} )*[0-9A-Z]{1,4})+$", deviceId);
    }

    /// <summary>
    /// Builds a two-line base64 text for the fixed device id with BASE enabled. The payload is
    /// UTF-16 JSON, as Encoding.Unicode gives. The signature uses SHA-1 with PKCS#1 padding from a
    /// newly generated 1024-bit key.
    /// </summary>
    private static string SignedByAnotherKey()
    {
        var data = new LicenseData { DeviceId = DEVICE_ID };
        data.Features[Constants.LicenseFeatures.BASE] = true;
        var payload = Encoding.Unicode.GetBytes(JsonConvert.SerializeObject(data));
        using var rsa = RSA.Create(1024);
        var signature = rsa.SignData(payload, HashAlgorithmName.SHA1, RSASignaturePadding.Pkcs1);
        return $"{Convert.ToBase64String(payload)}\r\n{Convert.ToBase64String(signature)}\r\n";
    }

    private class FixedDeviceManager : IDeviceManager
    {
        public string GetDeviceId() => DEVICE_ID;
    }

    private class ShortPeriodicFactory : IPeriodicFactory
    {
        public IPeriodic Create(TimeSpan period) => new Periodic(TimeSpan.FromMilliseconds(20));
    }

    private class CountingSnapshots : ISnapshots
    {
        public int Starts, Stops, Restarts;

        /// <summary>
        /// The counters are bumped inside the returned expressions, so RestartAsync reports true
        /// whenever it is reached.
        /// </summary>
        public Task<bool> RestartAsync(CancellationToken token = default) => Task.FromResult(++Restarts > 0);

        public Task StartAsync(CancellationToken token = default) => Task.FromResult(++Starts);

        public Task StopAsync() => Task.FromResult(++Stops);

        public void ZeroScale(int indicatorId, int scaleId)
        {
        }
    }
}
