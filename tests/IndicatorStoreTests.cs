/*
 * Exercises the Indicators store against a migrated SQLite file. It writes through one context and
 * reads through others, so each check sees what was saved and not what a context tracks. One test
 * walks records through add, lookup by id and by scale, search, ordered paging, update and delete.
 * The other checks three refusals: an address and port that are already stored, an empty address,
 * and an update whose id differs from the record's.
 */
using Common.Data;
using Core.Data;
using Data;
using Tests.Support;

namespace Tests;

/// <summary>
/// The indicator store against a temporary SQLite file.
/// </summary>
public class IndicatorStoreTests
{
    private readonly Indicators m_indicators = new();

    [Fact]
    public async Task AddsFindsSearchesPagesUpdatesAndDeletesIndicators()
    {
        var path = TestHost.NewDatabasePath();
        using var db = TestHost.OpenDatabase(path);
        var hopper = await m_indicators.AddAsync(db, TestHost.NewIndicator("520", 5001, new Scale { Name = "Hopper" }));
        var trucks = await m_indicators.AddAsync(db, TestHost.NewIndicator("920i", 5002,
            new Scale { Name = "Truck In", Channel = 1 }, new Scale { Name = "Truck Out", Channel = 2 }));

        // A second context on the same file reads only what the first one saved.
        using var other = TestHost.OpenDatabase(path);
        Assert.Equal(["Hopper"], m_indicators.Get(other, hopper.Id).Scales.Select(x => x.Name));
        Assert.Equal(trucks.Id, (await m_indicators.FindByScaleIdAsync(other, trucks.Scales[1].Id)).Id);
        Assert.Equal(hopper.Id, (await m_indicators.FindByScaleNameAsync(other, "Hopper")).Id);
        // Lookup by scale name is exact, so Truck matches neither Truck In nor Truck Out.
        Assert.Null(await m_indicators.FindByScaleNameAsync(other, "Truck"));

        var search = new Indicators.SearchCriteria { SearchText = " Truck " };
        // The padded text still finds the trucks indicator, and only once, although two of its
        // scales contain the word.
        Assert.Equal([trucks.Id], (await m_indicators.PagedSearchAsync(other, search, 0, 10, "")).Select(x => x.Id));
        var all = new Indicators.SearchCriteria();
        // With an empty ordering, the later-added trucks indicator comes first.
        Assert.Equal([trucks.Id, hopper.Id], (await m_indicators.OrderedDescendingPagedSearchAsync(other, all, 0, 10, "")).Select(x => x.Id));
        // The numeric arguments act as skip and take. Ordered by TcpPort descending the list is
        // 5002 then 5001, and skipping one leaves the hopper.
        Assert.Equal([hopper.Id], (await m_indicators.OrderedDescendingPagedSearchAsync(other, all, 1, 5, "TcpPort")).Select(x => x.Id));
        // Ordered by IndicatorType ascending, 520 sorts before 920i, so skipping one and taking
        // one gives the trucks indicator.
        Assert.Equal([trucks.Id], m_indicators.PagedAll(other, 1, 1, "IndicatorType").Select(x => x.Id));

        var changed = m_indicators.Get(other, hopper.Id);
        changed.TcpPort = 5003;
        await m_indicators.UpdateAsync(other, changed.Id, changed);
        // A third context confirms the new port reached the file.
        using (var third = TestHost.OpenDatabase(path))
        {
            Assert.Equal(5003, m_indicators.Get(third, hopper.Id).TcpPort);
        }

        await m_indicators.DeleteAsync(other, hopper.Id);
        Assert.Null(await m_indicators.GetAsync(other, hopper.Id));
        Assert.Equal(1, await m_indicators.CountAsync(other));
    }

    [Fact]
    public async Task RefusesAnIndicatorAtAStoredAddressAndPortOrWithoutAnAddress()
    {
        using var db = TestHost.OpenDatabase(TestHost.NewDatabasePath());
        var stored = await m_indicators.AddAsync(db, TestHost.NewIndicator("520", 5001));

        await Assert.ThrowsAsync<DuplicateRecordException>(() => m_indicators.AddAsync(db, TestHost.NewIndicator("Virtui2", 5001)));
        Assert.Throws<InvalidEntityException>(() => m_indicators.Add(db, new Indicator { IpAddress = "", IndicatorType = "520", TcpPort = 5009 }));
        Assert.Throws<InvalidEntityException>(() => m_indicators.Update(db, stored.Id + 1, stored));
        // None of the refused calls left a row behind.
        Assert.Equal(1, m_indicators.Count(db));
    }
}
