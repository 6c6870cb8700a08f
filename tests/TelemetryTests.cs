/*
 * Checks device enumeration for telemetry: which present devices count as touchscreens, the vendor
 * id read from each, cancellation, and the remote-session support check.
 */
using Torritix.TechHub.Sdk.Metadata;
using Torritix.TechHub.TelemetryData;

using static Tests.Host;

namespace Tests;

public class TelemetryTests
{
    [Fact]
    public void CollectData_ListsTouchScreensByNameDescriptionOrDigitizerId()
    {
        // A matches by name, B by description and C only by its extra hardware id; the keyboard K
        // must be left out.
        var plugin = Plugin(
        [
            Device("A", "ELAN Touchscreen", "HID-compliant device", @"HID\VEN_04F3&DEV_3DC0&Col03"),
            Device("B", "HID-compliant device", "HID-compliant touch screen", @"HID\VID_056A&PID_5150&Col01"),
            Device("C", "HID-compliant device", "HID-compliant device", @"HID\VID_1FD2&PID_6007&Col01", "HID_DEVICE_UP:000D_U:0004"),
            Device("K", "HID Keyboard Device", "HID Keyboard Device", @"HID\VID_046D&PID_C31C&MI_00"),
        ]);

        var items = plugin.CollectData(CancellationToken.None);

        Assert.Equal(new[] { "TouchScreen_A", "TouchScreen_B", "TouchScreen_C" }, items.Select(i => i.ItemId));
        // Vendor ids come from the VEN_ or VID_ field of the hardware id; for example, VID_1FD2
        // gives 1FD2.
        Assert.Equal(new[] { "04F3", "056A", "1FD2" }, items.Select(i => ((TouchScreenDeviceInfo)i.Info).VendorId));
        Assert.All(items, i => Assert.True(i.IsTestable && i.CommodityType == CommodityType.TouchScreen));
    }

    [Fact]
    public void CollectData_CancelledToken_GivesEmptyList()
    {
        var plugin = Plugin([Device("A", "ELAN Touchscreen", "", @"HID\VEN_04F3&DEV_3DC0&Col03")]);

        // An already cancelled token must give an empty list rather than throw.
        Assert.Empty(plugin.CollectData(new CancellationToken(true)));
    }

    [Fact]
    public void IsCommodityDiagnosticsSupported_IsFalseInRemoteSession()
    {
        Assert.False(Plugin([], remoteSession: true).IsCommodityDiagnosticsSupported(Environment.ProcessId));
        // Outside a remote session, support holds even for a device with no hardware ids.
        Assert.True(Plugin([Device("A", "ELAN Touchscreen", "")]).IsCommodityDiagnosticsSupported(Environment.ProcessId));
    }
}
