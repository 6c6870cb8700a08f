/*
 * Runs the diagnostic end to end through Host.Run and checks per-device results, progress updates
 * and UI prompts. It covers present, absent and unconfigured devices, unknown or unsupported keys,
 * key case and remote sessions.
 */
using Torritix.Common.DiagWrapper.Helper;
using Torritix.TechHub.Common.Utilities;
using Torritix.TechHub.DiagnosticResults;
using Torritix.TechHub.Metadata;
using Torritix.TechHub.Plugins;

using static Tests.Host;

namespace Tests;

public class RunTests
{
    private static readonly DIAGNOSTIC_INFO Multitouch = new("Multitouch Test", "D1203", 3, "Touchscreen_Multitouch_D1203", true, "idiag.touchscreen.test.Multitouch");

    /// <summary>
    /// One present device A; the ids are queried once and discarded, so the run follows an id
    /// query, as in the multi-device test.
    /// </summary>
    private static TouchScreenDiagnostic OneDevice(string[] configuration, DIAGNOSTIC_INFO[] subtests, bool remoteSession = false)
    {
        var plugin = Plugin([Device("A", "ELAN Touchscreen", "", @"HID\VEN_04F3&DEV_3DC0&Col03")], configuration, new() { ["A"] = subtests }, remoteSession);
        plugin.GetItemIds(TouchScreenDiagnosticInfo.Guid);
        return plugin;
    }

    private static SubTestInfo Key(string key, params SubTestParameter[] parameters)
    {
        return new SubTestInfo { Key = key, Parameters = parameters.ToList() };
    }

    [Fact]
    public void Run_TestsEachPresentDeviceAndReportsTheAbsentOne()
    {
        // The configuration lists A, B and C, but only A and B are present; A has two subtests and
        // B has one.
        var plugin = Plugin(
            [Device("A", "ELAN Touchscreen", "", @"HID\VEN_04F3&DEV_3DC0&Col03"), Device("B", "HID device", "", @"HID\VID_056A&PID_5150&Col01", "HID_DEVICE_UP:000D_U:0004")],
            ["ELAN,04F3,A,10", "Wacom,056A,B,10", "Spare,1FD2,C,10"],
            new() { ["A"] = [Calibration, Coverage], ["B"] = [Multitouch] });

        // Verdict trace: A's two subtests read Passed then Failed, so A fails. B's subtest first
        // reads the empty line, which counts as no verdict and is asked again, then reads Passed,
        // giving four prompts in all.
        var (results, updates, ui) = Run(plugin, plugin.GetItemIds(TouchScreenDiagnosticInfo.Guid), "Passed\nFailed\n\nPassed\n");

        Assert.Equal(new[] { ("TouchScreen_A", "Failed", false), ("TouchScreen_B", "Passed", true) },
            results.Select(r => (r.ItemId, r.Data.OverallResult.ResultString, r.Data.OverallResult.Result)));
        Assert.Equal(4, ui.Split("verdict").Length - 1);
        // C is configured but absent, and must be the last update, complete at 100.
        var last = updates.Last();
        Assert.Equal(("TouchScreen_C", 100, true), (last.DeviceId, last.OverallProgress, last.IsDiagnosticCompleted));
    }

    [Fact]
    public void Run_RequestedKeyTheDeviceLacksAndUnknownKey_AreNotApplicable()
    {
        var plugin = OneDevice(["ELAN,04F3,A,10"], [Calibration]);

        // Coverage exists but A lacks it, and the bogus key is unknown; both must be reported as
        // NotSupported, the unknown one under the test name NotApplicable.
        var (results, updates, _) = Run(plugin, ["TouchScreen_A"], "",
            Key(Calibration.DiagTestKey), Key(Coverage.DiagTestKey), Key("idiag.touchscreen.test.Bogus"));

        Assert.Equal(new[] { ("Coverage Test", Coverage.DiagTestKey), ("NotApplicable", "idiag.touchscreen.test.Bogus") },
            updates.Where(u => u.StatusCode == "NotSupported").Select(u => (u.TestName, u.TestKey)));
        Assert.Equal("NotApplicable", results.Single().Data.OverallResult.ResultString);
    }

    [Fact]
    public void Run_KeyInOtherCase_RunsOnceWithItsParameters()
    {
        var plugin = OneDevice(["ELAN,04F3,A,10"], [Calibration, Coverage]);

        // The upper-cased key must still match Coverage, opening subtest 2 on page 0 exactly once
        // with Grid=4 passed through.
        var (results, updates, ui) = Run(plugin, ["TouchScreen_A"], "Passed\n",
            Key(Coverage.DiagTestKey.ToUpperInvariant(), new SubTestParameter { Name = "Grid", Value = "4" }));

        Assert.Equal("[UI] TouchscreenIDM opens subtest 2 page 0 Grid=4", Assert.Single(ui.Split('\n'), l => l.Contains("opens")).TrimEnd());
        Assert.DoesNotContain(updates, u => u.StatusCode == "NotSupported");
        Assert.Equal("Passed", results.Single().Data.OverallResult.ResultString);
    }

    [Fact]
    public void Run_InRemoteSession_TestsNoDevice()
    {
        var plugin = OneDevice(["ELAN,04F3,A,10"], [Calibration], remoteSession: true);

        var (results, updates, _) = Run(plugin, ["TouchScreen_A"], "Passed\n");

        // In a remote session no device gives a result, and a single NotSupported update is
        // reported.
        Assert.Empty(results);
        Assert.Equal("NotSupported", Assert.Single(updates).StatusCode);
    }

    [Fact]
    public void Run_PresentDeviceTheConfigurationLacks_EndsInException()
    {
        // Device A is present, but no configuration line names it, which must end the run as
        // Exception.
        var plugin = OneDevice([], [Calibration]);

        var (results, updates, _) = Run(plugin, ["TouchScreen_A"], "Passed\n");

        Assert.Equal("Exception", results.Single().Data.OverallResult.ResultString);
        Assert.Equal((ResultType.Exception, true), (updates.Last().Result, updates.Last().IsDiagnosticCompleted));
    }
}
