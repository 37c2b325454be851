using Core.Persistence;
using Microsoft.AspNetCore.Identity.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore;

namespace Data.Persistence.Context;

/// <summary>
/// The application database: accounts, indicators with their scales and displays, and settings.
/// </summary>
public class ApplicationDbContext : IdentityDbContext<ApplicationUser>, IApplicationDbContext
{
    public ApplicationDbContext(DbContextOptions<ApplicationDbContext> options) : base(options)
    {
    }

    public DbSet<ConfigurationSetting> ConfigurationSettings { get; set; } = null!;

    public DbSet<Indicator> Indicators { get; set; } = null!;
}
