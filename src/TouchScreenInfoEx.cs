namespace Torritix.TechHub.Plugins;

/// <summary>
/// Extended model with additional metadata for TouchScreen devices.
/// </summary>
public class TouchScreenInfoEx
{
    /// <summary>
    /// Unique identifier for the TouchScreen item.
    /// </summary>
    public string ItemId { get; init; }

    /// <summary>
    /// The time the data was collected.
    /// </summary>
    public DateTimeOffset CollectionTime { get; init; }

    /// <summary>
    /// Indicates whether the device is testable.
    /// </summary>
    public bool IsTestable { get; init; }

    /// <summary>
    /// The metadata describing the TouchScreen device.
    /// </summary>
    public TechHub.TelemetryData.TouchScreenDeviceInfo Info { get; init; }
}
