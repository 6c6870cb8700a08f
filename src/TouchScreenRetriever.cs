/*
 * Finds touchscreens among the HID-class devices reported by device enumeration and turns each
 * into a common-format commodity record. GetAllTouchScreenData enumerates the class, and
 * GetTouchScreenDevices filters it by name, description or hardware ID. Each match becomes a
 * TouchScreenInfoEx whose vendor ID Extract pulls from its first hardware ID. CollectData then
 * wraps every entry with the touchscreen diagnostic result metadata. Any failure along the way
 * produces an empty list instead of an exception.
 */
using System.Diagnostics;

using Torritix.TechHub.Common;
using Torritix.TechHub.DiagnosticResults;
using Torritix.TechHub.Sdk.Common.Utilities.Helpers;
using Torritix.TechHub.Sdk.Common.Utilities.Helpers.DeviceEnumeration;
using Torritix.TechHub.Sdk.Common.Utilities.Logging;
using Torritix.TechHub.Sdk.Metadata;
using Torritix.TechHub.TelemetryData;

using Google.Protobuf.WellKnownTypes;

namespace Torritix.TechHub.Plugins;

/// <summary>
/// Provides methods to retrieve TouchScreen information.
/// </summary>
public class TouchScreenRetriever : DebugExProperty, ITouchScreenRetriever
{
    private readonly IDtpLog _log;
    /// <summary>
    /// Class GUID handed to device enumeration to list HID-class devices.
    /// </summary>
    private const string HIDClassGuid = "{745a17a0-74d3-11d0-b6fe-00a0c90f57da}";

    /// <summary>
    /// Initializes a new instance of the <see cref="TouchScreenRetriever"/> class.
    /// </summary>
    /// <param name="log">The logger instance.</param>
    public TouchScreenRetriever(IDtpLog log) : base(log)
    {
        _log = log;
    }

    /// <summary>
    /// Collects all TouchScreen information.
    /// </summary>
    /// <param name="cancellationToken">A token to cancel the operation.</param>
    /// <returns>
    /// List of <see cref="CommodityDataCommonFormat"/> containing collected TouchScreen data.
    /// </returns>
    public List<CommodityDataCommonFormat> CollectData(CancellationToken cancellationToken)
    {
        try
        {
            // Cancellation is checked once, before enumeration. The resulting
            // OperationCanceledException is caught below, so a cancelled call returns an empty
            // list rather than throwing.
            cancellationToken.ThrowIfCancellationRequested();

            var touchScreenData = GetAllTouchScreenData();

            // GetAllTouchScreenData returns null when no device matches, which is treated the same
            // as an empty list.
            if (touchScreenData is null || touchScreenData.Count == 0)
            {
                return new List<CommodityDataCommonFormat>();
            }

            var result = new List<CommodityDataCommonFormat>(touchScreenData.Count);

            // Get the metadata for diagnostic result
            var metadata = new TouchScreenDiagnosticResult().Metadata;

            foreach (var touchScreenInfo in touchScreenData)
            {
                var commonFormat = CommodityDataCommonFormat.GetCommonType(
                    metadata,
                    touchScreenInfo.Info,
                    touchScreenInfo.ItemId,
                    touchScreenInfo.IsTestable,
                    CommodityType.TouchScreen);

                result.Add(commonFormat);
            }

            return result;
        }
        catch (Exception ex)
        {
            // Every failure, including a single bad device entry, is logged and collapses the
            // whole collection to the empty list below.
            _log.Error(TouchScreenDiagnostic.CollectErrorMessage).Debug(ex);
        }
        return new List<CommodityDataCommonFormat>();
    }

    private List<TouchScreenInfoEx> GetAllTouchScreenData()
    {
        // Get all HID devices
        var hidDevices = new List<DeviceInformation>();
        DeviceEnumeration.GetAllDevInfoForClassGuid(HIDClassGuid, hidDevices);

        var touchScreenDevices = GetTouchScreenDevices(hidDevices);
        if (touchScreenDevices is null || touchScreenDevices.Count == 0)
        {
            return null;
        }

        var finalList = new List<TouchScreenInfoEx>(touchScreenDevices.Count);

        foreach (var device in touchScreenDevices)
        {
            var deviceInstanceId = device.DeviceId;

            // Only the first hardware ID is used. A device with no hardware IDs throws here, which
            // ends collection through CollectData's catch.
            var hardwareIdString = device.HardwareIds[0];

            // Extract vendor ID - Vendor id would be like
            // HID\VEN_04F3&DEV_3DC0&Col03 or HID\VID_1234&PID_5678&Col03
            var vendorId = Extract(hardwareIdString, "VEN_", '&')
                           ?? Extract(hardwareIdString, "VID_", '&')
                           ?? string.Empty;

            // The item ID prefixes the device instance ID with TouchScreen_, and every matched
            // device is marked testable. DriverDate is relabelled as UTC without conversion
            // because Timestamp.FromDateTime rejects non-UTC kinds.
            finalList.Add(new TouchScreenInfoEx
            {
                ItemId = "TouchScreen_" + deviceInstanceId,
                IsTestable = true,
                Info = new TouchScreenDeviceInfo()
                {
                    DeviceInstanceId = deviceInstanceId,
                    Name = device.Name,
                    Description = "Touchscreen",
                    HardwareId = hardwareIdString,
                    Manufacturer = device.Manufacturer,
                    DriverVersion = device.DriverVersion,
                    DriverProvider = device.DriverProvider,
                    InfName = device.InfFile,
                    DriverDate = Timestamp.FromDateTime(DateTime.SpecifyKind(device.DriverDate, DateTimeKind.Utc)),
                    VendorId = vendorId,
                    Capability = { "TouchScreen" },
                }
            });
        }
        return finalList;
    }

    private static string? Extract(string source, string searchTerm, char delimiter)
    {
        // For HID\VEN_04F3&DEV_3DC0&Col03 and the term VEN_, start moves just past VEN_, the slice
        // runs to the next &, and the result is 04F3.
        var start = source.IndexOf(searchTerm);
        if (start < 0)
        {
            return null;
        }

        start += searchTerm.Length;
        // IndexOf returns -1 when no delimiter follows, so a term near the end of the string
        // yields null rather than the remaining text.
        var end = source.IndexOf(delimiter, start);
        return end < start ? null : source[start..end];
    }

    private static List<DeviceInformation> GetTouchScreenDevices(List<DeviceInformation> devicesInfo)
    {
        // A device matches when its name or description contains touch screen or touchscreen,
        // ignoring case. It also matches when any hardware ID equals the listed ID exactly, apart
        // from case.
        return devicesInfo.Where(o =>
            o.Name.Contains("touch screen", StringComparison.OrdinalIgnoreCase) ||
                   o.Description.Contains("touch screen", StringComparison.OrdinalIgnoreCase) ||
                   o.Name.Contains("touchscreen", StringComparison.OrdinalIgnoreCase) ||
                   o.Description.Contains("touchscreen", StringComparison.OrdinalIgnoreCase) ||
                   o.HardwareIds.Any(hw => string.Equals(hw, "HID_DEVICE_UP:000D_U:0004", StringComparison.OrdinalIgnoreCase))
            ).ToList();
    }
}
