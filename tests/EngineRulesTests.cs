/*
 * Unit checks of three small rules. FailureDetector runs its action only once failures pass its
 * limit. ChangeLightsNotification turns a number into a LightState. GroupingTextFormatter
 * upper-cases, filters and groups text.
 */
using Core.Licensing;
using Core.Metrology.Devices;
using Core.Metrology.Engine.Messages;
using Core.Metrology.RemoteDisplay;

namespace Tests;

/// <summary>
/// Small rules the live jobs rest on: failure counting, light values and key grouping.
/// </summary>
public class EngineRulesTests
{
    [Fact]
    public void FailureDetectorActsOnlyPastItsLimitUntilReset()
    {
        var actions = 0;
        // With a limit of 2, the first two failures do nothing and the third and fourth each run
        // the action. After Reset, the next failure is again within the limit.
        var detector = new FailureDetector(2);

        detector.IncrementFailureCount(() => actions++);
        detector.IncrementFailureCount(() => actions++);
        Assert.Equal(0, actions);
        detector.IncrementFailureCount(() => actions++);
        detector.IncrementFailureCount(() => actions++);
        Assert.Equal(2, actions);

        detector.Reset();
        detector.IncrementFailureCount(() => actions++);
        Assert.Equal(2, actions);
    }

    [Theory]
    [InlineData(1, LightState.Red)]
    [InlineData(2, LightState.Green)]
    [InlineData(0, LightState.Off)]
    [InlineData(3, LightState.Off)]
    [InlineData(-1, LightState.Off)]
    public void LightsValueMapsToALightState(int lightsValue, LightState expected)
    {
        Assert.Equal(expected, new ChangeLightsNotification(1, 1, lightsValue).GetLightState());
    }

    [Theory]
    [InlineData("abcd1234efgh", 4, "ABCD 1234 EFGH")]
    [InlineData("ab-cd12", 4, "ABCD 12")]
    [InlineData("abcd1234", 0, "ABCD1234")]
    public void GroupingFormatterUpperCasesKeepsLettersAndDigitsAndGroups(string data, int groupSize, string expected)
    {
        Assert.Equal(expected, new GroupingTextFormatter().Format(data, groupSize));
    }
}
