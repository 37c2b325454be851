using Data;
using Microsoft.EntityFrameworkCore;

namespace Core.Persistence;

/// <summary>
/// The tables and saves that the stores work through.
/// </summary>
public interface IApplicationDbContext
{
    DbSet<ConfigurationSetting> ConfigurationSettings { get; }
    DbSet<Indicator> Indicators { get; }

    int SaveChanges();
    Task<int> SaveChangesAsync(CancellationToken cancellationToken = default);
}
