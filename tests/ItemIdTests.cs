/*
 * Checks how the plug-in derives item ids from configuration lines, and how its wrapper helper
 * validates a subtest query.
 */
using Torritix.Common.DiagWrapper.Helper;
using Torritix.TechHub.Metadata;

using static Tests.Host;

namespace Tests;

public class ItemIdTests
{
    [Fact]
    public void GetItemIds_TakesSecondToLastFieldOfEachConfigurationLine()
    {
        // "ELAN Touchscreen,04F3,DEV-A,10" yields "TouchScreen_DEV-A"; the two-field line is
        // expected to yield no id.
        var plugin = Plugin([], new[] { "ELAN Touchscreen,04F3,DEV-A,10", "Wacom Digitizer,056A,DEV-B,10", "Unfinished line,04F3" });

        Assert.Equal(new[] { "TouchScreen_DEV-A", "TouchScreen_DEV-B" }, plugin.GetItemIds(TouchScreenDiagnosticInfo.Guid));
    }

    [Fact]
    public void GetDiagnostics_RejectsOtherCommodityTypeAndBlankDeviceId()
    {
        var helper = Plugin([], subtests: new() { ["DEV-A"] = new[] { Calibration } }).TouchscreenDiagWrapperHelper;

        Assert.Single(helper.GetDiagnostics("", COMMODITY_TYPE.COMMODITY_TYPE_TOUCH_SCREEN, "DEV-A"));
        // Commodity type 0 and a whitespace device id must both throw.
        Assert.Throws<InvalidOperationException>(() => helper.GetDiagnostics("", (COMMODITY_TYPE)0, "DEV-A"));
        Assert.Throws<InvalidOperationException>(() => helper.GetDiagnostics("", COMMODITY_TYPE.COMMODITY_TYPE_TOUCH_SCREEN, " "));
    }
}
