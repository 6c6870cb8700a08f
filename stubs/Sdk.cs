// Stand-in for the TechHub SDK's logging, helpers and metadata, and for Windows' device layer
// (DeviceEnumeration), whose devices come from the machine file (STUB_MACHINE).

using Stubs;

using Torritix.TechHub.Sdk.Common.Utilities.Logging;

namespace Torritix.TechHub.Sdk.Common.Utilities.Logging
{
    /// <summary>
    /// A log whose calls chain, e.g. <c>_log.Error(..).Debug(..)</c>.
    /// </summary>
    public interface IDtpLog
    {
        /// <summary>
        /// Logs a verbose message.
        /// </summary>
        IDtpLog Verbose(string message);

        /// <summary>
        /// Logs a debug message.
        /// </summary>
        IDtpLog Debug(string message);

        /// <summary>
        /// Logs an exception.
        /// </summary>
        IDtpLog Debug(Exception exception);

        /// <summary>
        /// Logs an exception with a message.
        /// </summary>
        IDtpLog Debug(Exception exception, string message);

        /// <summary>
        /// Logs an information message.
        /// </summary>
        IDtpLog Info(string message);

        /// <summary>
        /// Logs an error message.
        /// </summary>
        IDtpLog Error(string message);
    }

    /// <summary>
    /// Writes each entry to standard error, tagged with the log id.
    /// </summary>
    public class DtpLog : IDtpLog
    {
        private readonly string _logId;

        /// <summary>
        /// Initializes a new instance of the <see cref="DtpLog"/> class.
        /// </summary>
        public DtpLog(string logId)
        {
            _logId = logId;
        }

        /// <inheritdoc/>
        public IDtpLog Verbose(string message) => Write("VERBOSE", message);

        /// <inheritdoc/>
        public IDtpLog Debug(string message) => Write("DEBUG", message);

        /// <inheritdoc/>
        public IDtpLog Debug(Exception exception) => Write("DEBUG", exception.ToString());

        /// <inheritdoc/>
        public IDtpLog Debug(Exception exception, string message) => Write("DEBUG", message + Environment.NewLine + exception);

        /// <inheritdoc/>
        public IDtpLog Info(string message) => Write("INFO", message);

        /// <inheritdoc/>
        public IDtpLog Error(string message) => Write("ERROR", message);

        private IDtpLog Write(string level, string message)
        {
            Console.Error.WriteLine($"[{_logId}] {level} {message}");
            return this;
        }
    }
}

namespace Torritix.TechHub.Sdk.Common.Utilities.Helpers
{
    /// <summary>
    /// Base of the SDK's data retrievers.
    /// </summary>
    public abstract class DebugExProperty
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DebugExProperty"/> class. The retriever
        /// keeps its own log; the SDK's debug helpers built on it are not called.
        /// </summary>
        protected DebugExProperty(IDtpLog log)
        {
        }
    }
}

namespace Torritix.TechHub.Sdk.Common.Utilities.Helpers.DeviceEnumeration
{
    /// <summary>
    /// A device as Windows' device layer describes it.
    /// </summary>
    public class DeviceInformation
    {
        /// <summary>
        /// The device instance id.
        /// </summary>
        public string DeviceId { get; set; }

        /// <summary>
        /// The hardware ids, most specific first.
        /// </summary>
        public List<string> HardwareIds { get; set; } = new();

        /// <summary>
        /// The friendly name.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// The device description.
        /// </summary>
        public string Description { get; set; }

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
        /// The driver's INF file.
        /// </summary>
        public string InfFile { get; set; }

        /// <summary>
        /// The driver date.
        /// </summary>
        public DateTime DriverDate { get; set; }
    }

    /// <summary>
    /// Enumerates the machine's devices.
    /// </summary>
    public static class DeviceEnumeration
    {
        /// <summary>
        /// Adds the machine's devices of a device class to <paramref name="devices"/>.
        /// </summary>
        public static void GetAllDevInfoForClassGuid(string classGuid, List<DeviceInformation> devices)
        {
            if (StubMachine.Load().Devices.TryGetValue(classGuid, out var found))
            {
                devices.AddRange(found);
            }
        }
    }
}

namespace Torritix.TechHub.Sdk.Metadata
{
    /// <summary>
    /// The commodity types of telemetry items.
    /// </summary>
    public enum CommodityType
    {
        /// <summary>
        /// Touchscreens.
        /// </summary>
        TouchScreen = 1,
    }

    /// <summary>
    /// Describes a datatype by its GUID.
    /// </summary>
    public class DatatypeMetadata
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DatatypeMetadata"/> class.
        /// </summary>
        public DatatypeMetadata(Guid datatypeGuid)
        {
            DatatypeGuid = datatypeGuid;
        }

        /// <summary>
        /// The datatype's GUID.
        /// </summary>
        public Guid DatatypeGuid { get; }
    }
}
