/*
 * Prepares the application database at startup by applying pending EF Core migrations, calling
 * CreateAndStoreNewDeviceId, creating any missing roles, and adding two administrator accounts if
 * their user names are not yet taken. Migration runs first so the identity tables exist. Roles are
 * created before any account is put in the Administrator role. The default administrator gets a
 * random password, which is written to a file under the application directory before the account
 * is created.
 */
using Ardalis.GuardClauses;
using static Common.Constants;
using Core.Licensing;
using Data;
using Data.Persistence.Context;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using System.Diagnostics.CodeAnalysis;
using System.Security.Cryptography;
using System.Text;

namespace Core;

[ExcludeFromCodeCoverage]
public static class SeedApplicationDatabase
{
	private const int DEFAULT_PASSWORD_LENGTH = 16;

	public static async Task InitializeAsync(IServiceProvider serviceProvider)
	{
		var db = serviceProvider.GetRequiredService<ApplicationDbContext>();
		var userManager = serviceProvider.GetRequiredService<UserManager<ApplicationUser>>();
		var roleManager = serviceProvider.GetRequiredService<RoleManager<IdentityRole>>();
		var cdm = serviceProvider.GetRequiredService<ConfigurationDeviceManager>();
		await db.Database.MigrateAsync().ConfigureAwait(false);

		await AddApplicationLicenseKeyAsync(cdm).ConfigureAwait(false);
		await AddUserRolesAsync(roleManager).ConfigureAwait(false);
		await AddAppAdministratorAccountAsync(userManager).ConfigureAwait(false);
		await AddDefaultAdministratorAccountAsync(userManager).ConfigureAwait(false);
	}

	private static async Task AddAppAdministratorAccountAsync(UserManager<ApplicationUser> userManager)
	{
		var user = new ApplicationUser()
		{
			Email = "appadmin@vendor.example",
			EmailConfirmed = true,
			SecurityStamp = Guid.NewGuid().ToString(),
			UserName = "appadmin@vendor.example",
		};

		// Looking up the user name first keeps reruns from creating duplicates, and an existing
		// account is left untouched. A failed create skips the role assignment without reporting
		// it.
		var userExists = await userManager.FindByNameAsync(user.UserName).ConfigureAwait(false);
		if (userExists is null)
		{
			var created = await userManager.CreateAsync(user, "<APP_ADMIN_PASSWORD>").ConfigureAwait(false);
			if (created.Succeeded)
			{
				await userManager.AddToRoleAsync(user, "Administrator").ConfigureAwait(false);
			}
		}
	}

	private static Task AddApplicationLicenseKeyAsync(ConfigurationDeviceManager cdm)
	{
		return cdm.CreateAndStoreNewDeviceId();
	}

	private static async Task AddDefaultAdministratorAccountAsync(UserManager<ApplicationUser> userManager)
	{
		var user = new ApplicationUser()
		{
			Email = "admin@localhost",
			EmailConfirmed = false,
			SecurityStamp = Guid.NewGuid().ToString(),
			UserName = "admin@localhost",
		};

		var userExists = await userManager.FindByNameAsync(user.UserName).ConfigureAwait(false);
		if (userExists is null)
		{
			// Generate a strong pword
			var password = GeneratePassword(DEFAULT_PASSWORD_LENGTH);

			// The password is saved before the account is created. If creation then fails, a later
			// start finds no account, generates a new password and overwrites the file.
			try
			{
				WriteDefaultPasswordFile(password);
			}
			catch (Exception)
			{
				// Failed to write file; the account is created on a later start
				return;
			}

			var created = await userManager.CreateAsync(user, password).ConfigureAwait(false);
			if (created.Succeeded)
			{
				await userManager.AddToRoleAsync(user, "Administrator").ConfigureAwait(false);
			}
		}
	}

	private static async Task AddUserRolesAsync(RoleManager<IdentityRole> roleManager)
	{
		foreach (var role in ApplicationRole.Roles)
		{
			var roleExists = await roleManager.RoleExistsAsync(role).ConfigureAwait(false);
			if (!roleExists)
			{
				await roleManager.CreateAsync(new IdentityRole(role)).ConfigureAwait(false);
			}
		}
	}

	/// <summary>
	/// Needs at least four characters so that one digit, one uppercase letter, one lowercase letter
	/// and one special character each fit; they always fill positions 0 to 3 in that order. For a
	/// length of 16, the loop adds 12 more characters drawn from the combined pool of 10 + 26 + 26
	/// + 30 = 92.
	/// </summary>
	private static string GeneratePassword(int length)
	{
		if (length < 4)
		{
			throw new ArgumentOutOfRangeException(nameof(length));
		}

		string validDigits = "1234567890";
		const string validUpper = "ABCDEFGHIJKLMNOPQRSTUVWXYZ";
		const string validLower = "abcdefghijklmnopqrstuvwxyz";
		const string validSpecial = "!@#$%^&*()_+-=,.<>/?;:[]{}\\|`~";
		string validLetters = validDigits + validUpper + validLower + validSpecial;
		var sb = new StringBuilder();
		// GetInt32 draws from a cryptographic generator with an exclusive upper bound, so every
		// index stays within its string.
		var nextIndex = RandomNumberGenerator.GetInt32(0, validDigits.Length);

		// Ensuring each kind of char exists in the password.
		sb.Append(validDigits[nextIndex]);
		nextIndex = RandomNumberGenerator.GetInt32(0, validUpper.Length);
		sb.Append(validUpper[nextIndex]);
		nextIndex = RandomNumberGenerator.GetInt32(0, validLower.Length);
		sb.Append(validLower[nextIndex]);
		nextIndex = RandomNumberGenerator.GetInt32(0, validSpecial.Length);
		sb.Append(validSpecial[nextIndex]);

		const int uniqueCharLength = 4;
		for (var i = 0; i < length - uniqueCharLength; ++i)
		{
			nextIndex = RandomNumberGenerator.GetInt32(0, validLetters.Length);
			sb.Append(validLetters[nextIndex]);
		}

		return sb.ToString();
	}

	private static void WriteDefaultPasswordFile(string password)
	{
		// The secrets folder sits under the application's base directory and is created on first
		// use; the file is written in UTF-8 and replaced on each write.
		var secretsPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "secrets");
		if (!Directory.Exists(secretsPath))
		{
			Directory.CreateDirectory(secretsPath);
		}

		using StreamWriter sw = new(Path.Combine(secretsPath, "initialAdminPassword.txt"), false, Encoding.UTF8);
		sw.WriteLine(password);
		sw.Flush();
		sw.Close();
	}
}
