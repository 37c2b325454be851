/*
 * Starts the real Program through TestHost. It checks what a first start seeds in the database and
 * what a second start on the same file keeps. It also checks that IEmailer delivers to a local
 * netDumbster SMTP server only when EmailOptions enables it, and that BuildDate reports the server
 * assembly's file date. Each host gets its own database file, and the e-mail tests lay their
 * settings over the host defaults.
 */
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using Common;
using Core.Licensing;
using Core.Mail;
using Data;
using Microsoft.AspNetCore.Identity;
using Microsoft.Extensions.DependencyInjection;
using netDumbster.smtp;
using Tests.Support;

namespace Tests;

/// <summary>
/// The program's start, its e-mail and its build date, through the real Program.
/// </summary>
public class StartTests
{
    [Fact]
    public async Task FirstStartSeedsRolesAdminAndDeviceIdInTrialModeAndASecondStartKeepsThem()
    {
        var path = TestHost.NewDatabasePath();
        string deviceId;
        // The first host is disposed before the second opens the same file, so the second start
        // sees only what the first saved.
        using (var host = new TestHost(path))
        {
            using var scope = host.Services.CreateScope();
            var roles = scope.ServiceProvider.GetRequiredService<RoleManager<IdentityRole>>();
            var users = scope.ServiceProvider.GetRequiredService<UserManager<ApplicationUser>>();
            var admin = await users.FindByNameAsync(Constants.Accounts.DEFAULT_ACCT);
            // The seeded admin password is read from the output folder. Trim removes surrounding
            // whitespace before the 16-character check.
            var password = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "secrets", "initialAdminPassword.txt")).Trim();
            deviceId = await StoredDeviceIdAsync(scope);

            Assert.True(await roles.RoleExistsAsync(Constants.ApplicationRole.ADMIN));
            Assert.True(await roles.RoleExistsAsync(Constants.ApplicationRole.USER));
            Assert.Equal([Constants.ApplicationRole.ADMIN], await users.GetRolesAsync(admin));
            Assert.Equal(16, password.Length);
            Assert.True(await users.CheckPasswordAsync(admin, password));
            // The stored id has no spaces. It is sixteen characters from the same alphabet without
            // 0 and O that the grouped form uses.
            Assert.Matches("^[1-9A-NP-Z]{16}$", deviceId);
            Assert.True(host.Resolve<ILicenseManager>().IsTrialMode());
        }

        using (var host = new TestHost(path))
        {
            using var scope = host.Services.CreateScope();
            var users = scope.ServiceProvider.GetRequiredService<UserManager<ApplicationUser>>();

            // After the second start the default account is still the only user, so seeding did
            // not add another.
            Assert.Equal([Constants.Accounts.DEFAULT_ACCT], users.Users.Select(x => x.UserName));
            Assert.Equal(deviceId, await StoredDeviceIdAsync(scope));
        }
    }

    [Fact]
    public async Task EnabledEmailerDeliversToTheSmtpServerAndSkipsAnInvalidRecipient()
    {
        // The SMTP server listens on a port that was free a moment earlier.
        using var smtp = SimpleSmtpServer.Start(FreePort());
        using var host = new TestHost(settings: EmailSettings(true, smtp.Configuration.Port));
        using var scope = host.Services.CreateScope();
        var emailer = scope.ServiceProvider.GetRequiredService<IEmailer>();

        // An address that cannot be parsed is skipped without throwing, which is why the server
        // ends with a single mail.
        await emailer.SendEmailAsync("not an address", "Skipped", "<p>none</p>");
        // The attachment is a stream plus a file name, and the test looks for that name in the raw
        // message data.
        await emailer.SendEmailAsync("clerk@localhost", "Ticket 42", "<p>Gross 12.5 lb</p>", new MemoryStream("ticket 42"u8.ToArray()), "ticket.txt");

        var mail = Assert.Single(smtp.ReceivedEmail);
        Assert.Equal("Ticket 42", mail.Subject);
        Assert.Equal("clerk@localhost", mail.ToAddresses.Single().Address);
        Assert.Contains(mail.MessageParts, part => part.BodyData.Contains("<p>Gross 12.5 lb</p>"));
        Assert.Contains("ticket.txt", mail.Data);
    }

    [Fact]
    public async Task DisabledEmailerSendsNothing()
    {
        using var smtp = SimpleSmtpServer.Start(FreePort());
        using var host = new TestHost(settings: EmailSettings(false, smtp.Configuration.Port));
        using var scope = host.Services.CreateScope();

        await scope.ServiceProvider.GetRequiredService<IEmailer>().SendEmailAsync("clerk@localhost", "Ticket 42", "<p>Gross 12.5 lb</p>");

        // With Enabled false, the server receives nothing at all.
        Assert.Equal(0, smtp.ReceivedEmailCount);
    }

    [Fact]
    public void BuildDateIsTheDayTheServerWasBuilt()
    {
        var entryAssembly = Assembly.GetEntryAssembly();
        var server = typeof(Program).Assembly;
        // The entry assembly is set to the server's for the check and restored in finally, so
        // later tests see the runner's again.
        Assembly.SetEntryAssembly(server);
        try
        {
            // Only the date is compared, in yyyy-MM-dd form from the local last write time of the
            // server's file. Trim allows for padding around GetBuildDate's text.
            Assert.Equal(File.GetLastWriteTime(server.Location).ToString("yyyy-MM-dd"), new BuildDate().GetBuildDate().Trim());
        }
        finally
        {
            Assembly.SetEntryAssembly(entryAssembly);
        }
    }

    private static async Task<string> StoredDeviceIdAsync(IServiceScope scope)
    {
        var (_, data) = await scope.ServiceProvider.GetRequiredService<Core.Data.IConfiguration>().GetAsync();
        return data.LicenseKey;
    }

    /// <summary>
    /// TestHost copies these keys over its own defaults, and the keys belong to the EmailOptions
    /// section.
    /// </summary>
    private static Dictionary<string, string?> EmailSettings(bool enabled, int port) => new()
    {
        ["EmailOptions:Enabled"] = enabled.ToString(),
        ["EmailOptions:MailServer"] = "127.0.0.1",
        ["EmailOptions:MailPort"] = port.ToString(),
        ["EmailOptions:FromAddress"] = "scales@localhost",
    };

    /// <summary>
    /// Binding to port 0 lets the operating system choose a free port. The listener is stopped at
    /// once so the SMTP server can bind the same port.
    /// </summary>
    private static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        // The port is read before Stop, while the endpoint still holds the assigned number.
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }
}
