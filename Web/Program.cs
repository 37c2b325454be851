/*
 * Wires up and starts the web host that serves weight updates over SignalR. Framework services are
 * registered on the default collection, then Autofac becomes the container, so those services and
 * the Autofac registrations resolve from one provider. Several constructor parameters are filled
 * from configuration at resolve time through FromSettings. After the build, the database is seeded
 * in a scope of its own, the license manager is initialised, snapshots are started, and only then
 * is the hub mapped and the host run.
 */
using Autofac;
using Autofac.Core;
using Autofac.Extensions.DependencyInjection;
using Common;
using Core;
using Core.Connections;
using Core.Data;
using Core.Data.Converters;
using Core.Data.Factory;
using Core.Hubs;
using Core.Licensing;
using Core.Mail;
using Core.Metrology.Devices;
using Core.Metrology.Engine;
using Core.Metrology.RemoteDisplay;
using Core.Options;
using Core.Persistence;
using Data;
using Data.Persistence.Context;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using Settings = Microsoft.Extensions.Configuration.IConfiguration;

var builder = WebApplication.CreateBuilder(args);

builder.Services.AddSignalR();
builder.Services.AddMediatR(configuration => configuration.RegisterServicesFromAssemblyContaining<WeightHub>());
// The connection string is looked up only when a context is created; this call also registers
// ApplicationDbContext as a scoped service, which the next line resolves.
builder.Services.AddDbContextFactory<ApplicationDbContext>((services, options) =>
    options.UseSqlite(services.GetRequiredService<Settings>().GetConnectionString("DefaultConnection")));
// The interface forwards to the scoped context, so Identity's stores and code using
// IApplicationDbContext within one scope share a single context and change tracker.
builder.Services.AddScoped<IApplicationDbContext>(services => services.GetRequiredService<ApplicationDbContext>());
builder.Services.AddIdentityCore<ApplicationUser>()
    .AddRoles<IdentityRole>()
    .AddEntityFrameworkStores<ApplicationDbContext>();
builder.Services.Configure<EmailOptions>(builder.Configuration.GetSection(EmailOptions.SECTION_NAME));

builder.Host.UseServiceProviderFactory(new AutofacServiceProviderFactory());
builder.Host.ConfigureContainer<ContainerBuilder>(container =>
{
    // One parameter object serves both queues; its delegate runs on every resolve, so
    // SnapshotQueue and RemoteQueue each get their own Periodic rather than a shared timer.
    var publishTrigger = FromSettings("trigger", settings => new Periodic(Milliseconds(settings, "Snapshots:PublishRateMilliseconds")));
    var maxSnapshotAge = FromSettings("maxSnapshotAgeSeconds", settings =>
        settings.GetValue("Snapshots:MaxSnapshotAgeSeconds", Constants.Snapshots.DEFAULT_SNAPSHOT_AGE_SECONDS));

    container.RegisterType<DateTimeAdapter>().As<IDateTime>().SingleInstance();
    container.RegisterType<Periodic>().As<IPeriodic>();
    container.RegisterType<PeriodicFactory>().As<IPeriodicFactory>().SingleInstance();
    container.RegisterType<ConnectionFactory>().As<IConnectionFactory>().SingleInstance();
    // GetValue<int> yields 0 when the key is missing.
    container.RegisterType<IndicatorDeviceFactory>().As<IIndicatorDeviceFactory>().SingleInstance()
        .WithParameter(FromSettings("indicatorDeviceMaxErrors", settings => settings.GetValue<int>("Snapshots:IndicatorDeviceMaxErrors")));
    container.RegisterType<IndicatorPollerFactory>().As<IIndicatorPollerFactory>().SingleInstance();
    container.RegisterType<IndicatorPoller>();
    container.RegisterType<Indicators>().As<IIndicators>();
    container.RegisterType<IndicatorsFactory>().As<IIndicatorsFactory>();
    container.RegisterType<Snapshots>().As<ISnapshots>().SingleInstance()
        .WithParameter(FromSettings("triggerRate", settings => Milliseconds(settings, "Snapshots:PollRateMilliseconds")));
    // Anything resolving ISnapshots, including the StartAsync call below, receives the decorator
    // wrapping the single Snapshots instance.
    container.RegisterDecorator<LicensableSnapshotsDecorator, ISnapshots>();
    container.RegisterType<SnapshotQueue>().As<ISnapshotQueue>().SingleInstance().WithParameter(publishTrigger).WithParameter(maxSnapshotAge);
    container.RegisterType<RemoteQueue>().As<IRemoteQueue>().SingleInstance().WithParameter(publishTrigger).WithParameter(maxSnapshotAge);
    container.RegisterType<RemoteDisplayFactory>().As<IRemoteDisplayFactory>().SingleInstance();
    container.RegisterType<RemoteDisplayLaserLight2>();
    container.RegisterType<GalbeTroStreamFormatter>().As<IStreamFormatter>().SingleInstance();
    container.RegisterType<LicenseManager>().As<ILicenseManager>().SingleInstance();
    // A missing LicenseFilePath becomes an empty path rather than null.
    container.RegisterType<LicenseFileReader>().As<ILicenseFile>()
        .WithParameter(FromSettings("licenseFilePath", settings => settings["LicenseFilePath"] ?? string.Empty));
    // AsSelf lets the concrete ConfigurationDeviceManager be resolved as well as IDeviceManager.
    container.RegisterType<ConfigurationDeviceManager>().As<IDeviceManager>().AsSelf();
    container.RegisterType<GroupingTextFormatter>().As<IGroupingTextFormatter>().SingleInstance();
    container.RegisterType<Configuration>().As<Core.Data.IConfiguration>();
    container.RegisterType<ConfigurationData>();
    container.RegisterType<JsonSerializerAdapter<ConfigurationData>>().As<ISerializer<ConfigurationData>>();
    container.RegisterType<ConfigurationSettings>().As<IConfigurationSettings>();
    container.RegisterType<ConfigurationFactory>().As<IConfigurationFactory>();
    container.RegisterType<Emailer>().As<IEmailer>();
});

var app = builder.Build();

// Seeding runs in its own scope so the scoped context it uses is disposed before the host starts.
using (var scope = app.Services.CreateScope())
{
    await SeedApplicationDatabase.InitializeAsync(scope.ServiceProvider);
}

// Both calls are awaited before Run, so a failure here stops startup and the hub is not served
// until the license manager is initialised and snapshots have started.
await app.Services.GetRequiredService<ILicenseManager>().InitAsync();
await app.Services.GetRequiredService<ISnapshots>().StartAsync();

app.MapHub<WeightHub>("/weightHub");

app.Run();

// Settings are read when a class is resolved, so settings added after this file runs still apply.
static ResolvedParameter FromSettings(string parameterName, Func<Settings, object> read) =>
    new((parameter, _) => parameter.Name == parameterName, (_, context) => read(context.Resolve<Settings>()));

// Missing keys read as 0 and give TimeSpan.Zero; a value of 250 gives a quarter of a second.
static TimeSpan Milliseconds(Settings settings, string key) => TimeSpan.FromMilliseconds(settings.GetValue<int>(key));
