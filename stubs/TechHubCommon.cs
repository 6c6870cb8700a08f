// Stand-in for the TechHub common library: telemetry item types, metadata, the script's subtest
// info and the remote-session helper (terminal services answer from the machine file,
// STUB_MACHINE).

using Google.Protobuf.WellKnownTypes;

using Stubs;

using Torritix.TechHub.Sdk.Metadata;

namespace Torritix.TechHub.TelemetryData
{
    /// <summary>
    /// Telemetry of one touchscreen.
    /// </summary>
    public class TouchScreenDeviceInfo
    {
        /// <summary>
        /// The device instance id.
        /// </summary>
        public string DeviceInstanceId { get; set; }

        /// <summary>
        /// The friendly name.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// The description.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// The hardware id the vendor id is taken from.
        /// </summary>
        public string HardwareId { get; set; }

        /// <summary>
        /// The manufacturer.
        /// </summary>
        public string Manufacturer { get; set; }

        /// <summary>
        /// The driver version.
        /// </summary>
        public string DriverVersion { get; set; }

        /// <summary>
        /// The driver provider.
        /// </summary>
        public string DriverProvider { get; set; }

        /// <summary>
        /// The driver's INF name.
        /// </summary>
        public string InfName { get; set; }

        /// <summary>
        /// The driver date.
        /// </summary>
        public Timestamp DriverDate { get; set; }

        /// <summary>
        /// The vendor id.
        /// </summary>
        public string VendorId { get; set; }

        /// <summary>
        /// The device's capabilities.
        /// </summary>
        public List<string> Capability { get; } = new();
    }
}

namespace Torritix.TechHub.Common
{
    /// <summary>
    /// A telemetry item in the form common to all commodities.
    /// </summary>
    public class CommodityDataCommonFormat
    {
        /// <summary>
        /// The metadata of the item's datatype.
        /// </summary>
        public DatatypeMetadata Metadata { get; private init; }

        /// <summary>
        /// The commodity's own data.
        /// </summary>
        public object Info { get; private init; }

        /// <summary>
        /// The item id.
        /// </summary>
        public string ItemId { get; private init; }

        /// <summary>
        /// Whether the item can be tested.
        /// </summary>
        public bool IsTestable { get; private init; }

        /// <summary>
        /// The commodity type.
        /// </summary>
        public CommodityType CommodityType { get; private init; }

        /// <summary>
        /// Builds an item from its parts.
        /// </summary>
        public static CommodityDataCommonFormat GetCommonType(DatatypeMetadata metadata, object info, string itemId, bool isTestable, CommodityType commodityType)
        {
            return new CommodityDataCommonFormat
            {
                Metadata = metadata,
                Info = info,
                ItemId = itemId,
                IsTestable = isTestable,
                CommodityType = commodityType,
            };
        }
    }

    /// <summary>
    /// A diagnostic result of one item.
    /// </summary>
    public class DiagnosticsDatatypeItem<T>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DiagnosticsDatatypeItem{T}"/> class.
        /// </summary>
        public DiagnosticsDatatypeItem(T data, string itemId, DateTimeOffset time)
        {
            Data = data;
            ItemId = itemId;
            Time = time;
        }

        /// <summary>
        /// The result.
        /// </summary>
        public T Data { get; }

        /// <summary>
        /// The item id.
        /// </summary>
        public string ItemId { get; }

        /// <summary>
        /// When the result was made.
        /// </summary>
        public DateTimeOffset Time { get; }
    }
}

namespace Torritix.TechHub.Common.Utilities.Extensions
{
    /// <summary>
    /// Extensions of datatype metadata.
    /// </summary>
    public static class MetadataExtensions
    {
        /// <summary>
        /// Returns the datatype's GUID.
        /// </summary>
        public static Guid GetDatatypeGuid(this DatatypeMetadata metadata)
        {
            return metadata.DatatypeGuid;
        }
    }
}

namespace Torritix.TechHub.Common.Utilities.Helpers
{
    /// <summary>
    /// Tells remote desktop sessions apart.
    /// </summary>
    public static class RDPHelper
    {
        /// <summary>
        /// Whether the process runs in a remote session.
        /// </summary>
        public static bool IsRemoteSession(int processId)
        {
            return StubMachine.Load().RemoteSession;
        }
    }
}

namespace Torritix.TechHub.Common.Utilities
{
    /// <summary>
    /// A subtest the script asks for.
    /// </summary>
    public class SubTestInfo
    {
        /// <summary>
        /// The subtest's key.
        /// </summary>
        public string Key { get; set; }

        /// <summary>
        /// The parameters the script gives the subtest.
        /// </summary>
        public List<SubTestParameter> Parameters { get; set; } = new();
    }

    /// <summary>
    /// A parameter of a script's subtest.
    /// </summary>
    public class SubTestParameter
    {
        /// <summary>
        /// The parameter's name.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// The parameter's value.
        /// </summary>
        public string Value { get; set; }
    }
}

namespace Torritix.TechHub.Metadata
{
    /// <summary>
    /// Identifies the touchscreen diagnostic.
    /// </summary>
    public static class TouchScreenDiagnosticInfo
    {
        /// <summary>
        /// The diagnostic's GUID.
        /// </summary>
        public static readonly Guid Guid = new("1ee3a4be-9e62-412c-b5ad-3ff5ed04a959");
    }
}
