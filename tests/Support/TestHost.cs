using Core.Data;
using Core.Hubs;
using Core.Metrology.Engine;
using Core.Metrology.RemoteDisplay;
using Data;
using Data.Persistence.Context;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http.Connections;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests.Support;

/// <summary>
/// The real program on its own temporary SQLite file, with short rates and no licence file.
/// </summary>
public sealed class TestHost : WebApplicationFactory<Program>
{
    private readonly Dictionary<string, string?> m_settings;

    public TestHost(string? databasePath = null, Dictionary<string, string?>? settings = null)
    {
        m_settings = new()
        {
            ["ConnectionStrings:DefaultConnection"] = $"Data Source={databasePath ?? NewDatabasePath()}",
            ["LicenseFilePath"] = Path.Combine(Path.GetTempPath(), $"missing-{Guid.NewGuid():N}.lic"),
            ["Snapshots:PollRateMilliseconds"] = "200",
            ["Snapshots:PublishRateMilliseconds"] = "200",
            ["Snapshots:MaxSnapshotAgeSeconds"] = "2",
        };
        foreach (var (key, value) in settings ?? new())
        {
            m_settings[key] = value;
        }
    }

    public static string NewDatabasePath() => Path.Combine(Path.GetTempPath(), $"tests-{Guid.NewGuid():N}.db");

    /// <summary>
    /// A context on the file, migrated, for data a test stores before or while the host runs.
    /// </summary>
    public static ApplicationDbContext OpenDatabase(string path)
    {
        var context = new ApplicationDbContext(new DbContextOptionsBuilder<ApplicationDbContext>()
            .UseSqlite($"Data Source={path}").Options);
        context.Database.Migrate();
        return context;
    }

    public static Indicator NewIndicator(string type, int port, params Scale[] scales) =>
        new() { IpAddress = "127.0.0.1", TcpPort = port, IndicatorType = type, Scales = scales.ToList() };

    public T Resolve<T>() where T : notnull => Services.GetRequiredService<T>();

    /// <summary>
    /// Stores the indicator through the program's own store, on the file a host uses.
    /// </summary>
    public static Indicator Store(string path, Indicator indicator)
    {
        using var db = OpenDatabase(path);
        return new Indicators().Add(db, indicator);
    }

    /// <summary>
    /// A started SignalR client on /weightHub that keeps every scale status and snapshot message.
    /// </summary>
    public async Task<HubConnection> ConnectAsync(List<object> messages)
    {
        var connection = new HubConnectionBuilder()
            .WithUrl(new Uri(Server.BaseAddress, "weightHub"), options =>
            {
                options.HttpMessageHandlerFactory = _ => Server.CreateHandler();
                options.Transports = HttpTransportType.LongPolling;
            })
            .Build();
        connection.On<ScaleStatusMessage>(nameof(ScaleStatusMessage), message => { lock (messages) { messages.Add(message); } });
        connection.On<SnapshotMessage>(nameof(SnapshotMessage), message => { lock (messages) { messages.Add(message); } });
        await connection.StartAsync();
        return connection;
    }

    public static T[] Received<T>(List<object> messages)
    {
        lock (messages)
        {
            return messages.OfType<T>().ToArray();
        }
    }

    public static async Task<bool> UntilAsync(Func<bool> condition, int seconds = 15)
    {
        var end = DateTime.UtcNow.AddSeconds(seconds);
        while (DateTime.UtcNow < end && !condition())
        {
            await Task.Delay(50);
        }
        return condition();
    }

    protected override void ConfigureWebHost(IWebHostBuilder builder)
    {
        builder.ConfigureAppConfiguration(configuration => configuration.AddInMemoryCollection(m_settings));
    }

    public override async ValueTask DisposeAsync()
    {
        // The engine and the remote queue poll on timers of their own: stop them with the host.
        await Resolve<ISnapshots>().StopAsync();
        Resolve<IRemoteQueue>().Dispose();
        await base.DisposeAsync();
        SqliteConnection.ClearAllPools();
    }
}
