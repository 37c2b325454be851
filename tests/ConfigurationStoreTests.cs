/*
 * Checks Configuration, which keeps ConfigurationData as JSON in ConfigurationSettings rows, and
 * ConfigurationDeviceManager, which stores its device id through that Configuration. Every step
 * uses a new instance on its own context over the same SQLite file, so each check sees only what
 * reached the file.
 */
using Core.Data;
using Core.Data.Converters;
using Core.Licensing;
using Data;
using Microsoft.Extensions.Logging.Abstractions;
using Tests.Support;

namespace Tests;

/// <summary>
/// The configuration stored as JSON in the database, and the device id kept in it.
/// </summary>
public class ConfigurationStoreTests
{
    /// <summary>
    /// Each call opens a new migrated context, so no state is carried between instances except
    /// through the database file.
    /// </summary>
    private static Configuration NewConfiguration(string path) => new(NullLogger<Configuration>.Instance,
        new ConfigurationSettings(TestHost.OpenDatabase(path)), new JsonSerializerAdapter<ConfigurationData>(), new ConfigurationData());

    [Fact]
    public async Task StoredDataIsReadBackByANewInstance()
    {
        var path = TestHost.NewDatabasePath();

        Assert.True(await NewConfiguration(path).SetAsync(new ConfigurationData { LicenseKey = "FIRST" }));
        Assert.True(await NewConfiguration(path).SetAsync(new ConfigurationData { LicenseKey = "SECOND" }));
        var (result, data) = await NewConfiguration(path).GetAsync();

        Assert.True(result);
        Assert.Equal("SECOND", data.LicenseKey);
        // Two writes through different instances leave one row holding the second value, so
        // SetAsync replaces the stored record instead of adding one.
        Assert.Equal(1, new ConfigurationSettings(TestHost.OpenDatabase(path)).Count());
    }

    [Fact]
    public async Task UnreadableStoredDataReadsAsTheDefaults()
    {
        var path = TestHost.NewDatabasePath();
        // This row's Data is not valid JSON, yet GetAsync still reports success and returns the
        // defaults of a new ConfigurationData, where LicenseKey is empty.
        new ConfigurationSettings(TestHost.OpenDatabase(path)).Add(new ConfigurationSetting { Data = "{ not json" });

        var (result, data) = await NewConfiguration(path).GetAsync();

        Assert.True(result);
        Assert.Equal("", data.LicenseKey);
    }

    [Fact]
    public async Task DeviceManagerCreatesTheKeyOnceAndShowsItInGroups()
    {
        var path = TestHost.NewDatabasePath();
        var manager = new ConfigurationDeviceManager(NewConfiguration(path), new GroupingTextFormatter());

        await manager.CreateAndStoreNewDeviceId();
        var deviceId = manager.GetDeviceId();
        var again = new ConfigurationDeviceManager(NewConfiguration(path), new GroupingTextFormatter());
        // A second manager on the same file keeps the key the first one stored and does not make a
        // new one.
        await again.CreateAndStoreNewDeviceId();

        // The key is sixteen characters from an alphabet without 0 and O, shown as four groups of
        // four.
        Assert.Matches("^[1-9A-NP-Z]{4}( [1-9A-NP-Z]{4}){3}$", deviceId);
        Assert.Equal(deviceId, again.GetDeviceId());
    }
}
