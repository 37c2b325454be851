/*
 * Exercises Common helpers directly: the key gate, date ranges, string trimming and padding,
 * editable and validated entities, value equality, deep copies, enum attribute text, the Periodic
 * loop and a guard clause. Each test builds its inputs inline; Box and Values at the end are
 * minimal subclasses of Entity and ValueObject.
 */
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using Ardalis.GuardClauses;
using Common;
using Common.Data.Base;
using Common.Data.Extensions;
using Common.Extensions;
using Core.Metrology.Data;
using Newtonsoft.Json.Linq;

namespace Tests;

/// <summary>
/// Helpers of Common that callers use directly and no program job reaches.
/// </summary>
public class CommonHelpersTests
{
    [Fact]
    public void GatekeeperAdmitsAKeyOnceUntilItIsRemoved()
    {
        var gatekeeper = new Gatekeeper();

        // A key is admitted once, refused while present, and admitted again only after it has been
        // removed.
        Assert.True(gatekeeper.TryAdd("scale"));
        Assert.False(gatekeeper.TryAdd("scale"));
        Assert.True(gatekeeper.TryRemove("scale"));
        Assert.False(gatekeeper.TryRemove("scale"));
        Assert.True(gatekeeper.TryAdd("scale"));
    }

    [Fact]
    public void DateRangeExpandsToWholeDaysUnlessTold()
    {
        var start = new DateTime(2026, 3, 4, 14, 30, 0);
        var end = new DateTime(2026, 3, 6, 8, 15, 0);

        var day = new DateRange(start);
        var expanded = new DateRange(start, end);
        var exact = new DateRange(start, end, false);

        // A single date spans 00:00:00 to 23:59:59 of that day; two dates widen 14:30 on the 4th
        // and 08:15 on the 6th to midnight on the 4th and 23:59:59 on the 6th, while passing false
        // keeps both times as given.
        Assert.Equal((new DateTime(2026, 3, 4), new DateTime(2026, 3, 4, 23, 59, 59)), (day.ExpandedStartDate, day.ExpandedEndDate));
        Assert.Equal((new DateTime(2026, 3, 4), new DateTime(2026, 3, 6, 23, 59, 59)), (expanded.ExpandedStartDate, expanded.ExpandedEndDate));
        Assert.Equal((start, end), (exact.ExpandedStartDate, exact.ExpandedEndDate));
    }

    [Fact]
    public void StringExtensionsRemoveCutAndPad()
    {
        // Every '-' is removed, and null gives an empty string.
        Assert.Equal("12345", "1-23-45".Sanitize('-'));
        Assert.Equal("", ((string)null).Sanitize('-'));
        Assert.Equal("abc", "abcdef".SubstringMax(3));
        // SubstringMax cuts to the length or pads spaces on the right; ZeroPadLeftSubstringMax
        // pads zeros on the left, and when cutting keeps the first characters, so "12345" with 3
        // gives "123".
        Assert.Equal("ab  ", "ab".SubstringMax(4));
        Assert.Equal("00042", "42".ZeroPadLeftSubstringMax(5));
        Assert.Equal("123", "12345".ZeroPadLeftSubstringMax(3));
    }

    [Fact]
    public void EntityEditCanBeCancelledAndValidatesItsAttributes()
    {
        var box = new Box { Name = "first", Count = 1 };

        // CancelEdit restores the values held at BeginEdit, but after EndEdit a later CancelEdit
        // leaves "fourth" unreverted only as far as the last committed "third".
        box.BeginEdit();
        box.Name = "second";
        box.Count = 2;
        box.CancelEdit();
        Assert.Equal(("first", 1), (box.Name, box.Count));

        box.Name = "third";
        box.EndEdit();
        box.Name = "fourth";
        box.CancelEdit();
        Assert.Equal("third", box.Name);
        Assert.True(box.IsValid);

        box.Name = null;
        Assert.False(box.IsValid);
        // A new Box has no Name, so it fails the Required check, and the IDataErrorInfo indexer
        // returns that message for "Name".
        Assert.False(new Box().IsValid);
        Assert.Equal("The Name field is required.", ((IDataErrorInfo)new Box())["Name"]);
        // Id is still 0, so the entity is transient; transient entities differ even with equal
        // names, while two with Id 5 are equal.
        Assert.True(box.IsTransientEntity);
        Assert.NotEqual(box, new Box { Name = "third" });
        Assert.Equal(new Box { Id = 5 }, new Box { Id = 5 });
    }

    [Fact]
    public void ValueObjectsAreEqualByTheirValuesInOrder()
    {
        // Values compare in order, null equals null, and lists of different lengths are unequal in
        // both directions.
        Assert.Equal(new Values(12.5m, "USD"), new Values(12.5m, "USD"));
        Assert.Equal(new Values(12.5m, "USD").GetHashCode(), new Values(12.5m, "USD").GetHashCode());
        Assert.NotEqual(new Values(12.5m, "USD"), new Values(12.5m, "EUR"));
        Assert.NotEqual(new Values(12.5m, null), new Values(12.5m, "EUR"));
        Assert.Equal(new Values(12.5m, null), new Values(12.5m, null));
        Assert.False(new Values(12.5m, "USD").Equals(new Values(12.5m)));
        Assert.False(new Values(12.5m).Equals(new Values(12.5m, "USD")));
    }

    [Fact]
    public void DeepCopySharesNothingAndReadsWholeNumbersAsInt()
    {
        // The copy shares nothing: 3L comes back as int 3 and the array as a JArray, while a typed
        // List<long> keeps its element type.
        var values = new Dictionary<string, object> { ["count"] = 3L, ["sizes"] = new[] { 1, 2 }, ["name"] = "Hopper" };
        var list = new List<int> { 1 };

        var valuesCopy = values.DeepCopy();
        var listCopy = list.DeepCopy();
        values["count"] = 4L;
        list.Add(2);

        Assert.Equal(3, Assert.IsType<int>(valuesCopy["count"]));
        Assert.Equal([1, 2], Assert.IsType<JArray>(valuesCopy["sizes"]).Select(x => (int)x));
        Assert.Equal("Hopper", valuesCopy["name"]);
        Assert.Equal([1], listCopy);
        Assert.Equal([5L], new List<long> { 5 }.DeepCopy());
    }

    [Fact]
    public void EnumTextIsReadFromTheFieldOfTheValue()
    {
        Assert.Equal(("kg", "Kilogram"), (EnumAbbreviationAttribute.FromType(WeightUnit.Kilogram), EnumDescriptionAttribute.FromType(WeightUnit.Kilogram)));
        // An undefined value such as 9 yields empty strings rather than throwing.
        Assert.Equal(("", ""), (EnumAbbreviationAttribute.FromType((WeightUnit)9), EnumDescriptionAttribute.FromType((WeightUnit)9)));
    }

    [Fact]
    public async Task PeriodicStopsAfterTheActionFailsAndCanStartAgain()
    {
        // A throwing action ends the 10 ms loop, StopAsync rethrows that exception, IsStarted
        // turns false, and the same instance can be started again.
        var periodic = new Periodic(TimeSpan.FromMilliseconds(10));

        periodic.Start(() => throw new TimeoutException());
        await Task.Delay(200);
        await Assert.ThrowsAsync<TimeoutException>(periodic.StopAsync);
        Assert.False(periodic.IsStarted);

        periodic.Start(() => throw new OperationCanceledException());
        await Task.Delay(200);
        await Assert.ThrowsAnyAsync<OperationCanceledException>(periodic.StopAsync);
        Assert.False(periodic.IsStarted);
    }

    [Fact]
    public void FirstIsGreaterThanSecondLetsEqualValuesPass()
    {
        // Equal values pass; only a first value above the second throws, with the message checked
        // below.
        Guard.Against.FirstIsGreaterThanSecond(5, 5, "first", "second");

        var error = Assert.Throws<ArgumentException>(() => Guard.Against.FirstIsGreaterThanSecond(6, 5, "first", "second"));
        Assert.Equal("first must be less than or equal to second", error.Message);
    }

    /// <summary>
    /// Keeps its properties through the base class's GetValue and SetValue, keyed by the property
    /// expression, which the edit and validation checks above act on.
    /// </summary>
    private class Box : Entity<int>
    {
        [Required]
        public string Name
        {
            get => GetValue(() => Name);
            set => SetValue(() => Name, value);
        }

        public int Count
        {
            get => GetValue(() => Count);
            set => SetValue(() => Count, value);
        }
    }

    /// <summary>
    /// Equality rests on the constructor's values, in the order given.
    /// </summary>
    private class Values(params object[] values) : ValueObject
    {
        protected override IEnumerable<object> GetAtomicValues() => values;
    }
}
