// The stand-in machine: what Windows' device layer, terminal services and the native touchscreen
// wrapper would report, read from the JSON file named by STUB_MACHINE on each call.

using System.Text.Json;

using Torritix.Common.DiagWrapper.Helper;
using Torritix.TechHub.Sdk.Common.Utilities.Helpers.DeviceEnumeration;

namespace Stubs
{
    /// <summary>
    /// The contents of the machine file; unset means a machine with no devices.
    /// </summary>
    internal sealed class StubMachine
    {
        /// <summary>
        /// Whether the process runs in a remote session.
        /// </summary>
        public bool RemoteSession { get; set; }

        /// <summary>
        /// The devices, keyed by device class GUID as the code writes it.
        /// </summary>
        public Dictionary<string, List<DeviceInformation>> Devices { get; set; } = new();

        /// <summary>
        /// The lines of the native wrapper's configuration.
        /// </summary>
        public List<string> TouchScreenConfiguration { get; set; } = new();

        /// <summary>
        /// The subtests the native layer supports, keyed by wrapper device id.
        /// </summary>
        public Dictionary<string, List<DIAGNOSTIC_INFO>> TouchScreenSubtests { get; set; } = new();

        /// <summary>
        /// Reads the machine file named by STUB_MACHINE.
        /// </summary>
        public static StubMachine Load()
        {
            var path = Environment.GetEnvironmentVariable("STUB_MACHINE");
            return string.IsNullOrEmpty(path)
                ? new StubMachine()
                : JsonSerializer.Deserialize<StubMachine>(File.ReadAllText(path));
        }
    }
}
