/*
 * Sets up and drives the touchscreen plug-in for the tests. Plugin writes devices, configuration
 * lines, per-device subtests and the remote-session flag as JSON to a temp file named by
 * STUB_MACHINE. Run invokes the plug-in's diagnostic method by reflection, with a UI engine that
 * reads verdicts from a string. That file and variable are process-wide, so each Plugin call
 * replaces the machine for every plug-in, and test parallelization is disabled for the assembly.
 */
using System.Reflection;
using System.Text.Json;

using Torritix.Client.Framework.Common.Annotations;
using Torritix.Common.DiagWrapper.Helper;
using Torritix.TechHub.Common;
using Torritix.TechHub.Common.Utilities;
using Torritix.TechHub.DiagnosticResults;
using Torritix.TechHub.Plugins;
using Torritix.TechHub.Sdk.Common.Utilities.Helpers.DeviceEnumeration;

using UIEngine;

using Utilities;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests;

/// <summary>
/// Does the agent's part for the tests: writes the machine file, builds the plug-in and runs it.
/// </summary>
internal static class Host
{
    /// <summary>
    /// Shared subtests: the third argument is the id the UI page opens with (Coverage opens as
    /// subtest 2), and the last is the key a request names.
    /// </summary>
    internal static readonly DIAGNOSTIC_INFO Calibration = new("Calibration Test", "D1201", 1, "Touchscreen_Calibration_D1201", true, "idiag.touchscreen.test.Calibration");
    internal static readonly DIAGNOSTIC_INFO Coverage = new("Coverage Test", "D1202", 2, "Touchscreen_Coverage_D1202", true, "idiag.touchscreen.test.Coverage");

    internal static DeviceInformation Device(string id, string name, string description, params string[] hardwareIds)
    {
        return new DeviceInformation { DeviceId = id, Name = name, Description = description, HardwareIds = hardwareIds.ToList() };
    }

    internal static TouchScreenDiagnostic Plugin(DeviceInformation[] devices, string[] configuration = null, Dictionary<string, DIAGNOSTIC_INFO[]> subtests = null, bool remoteSession = false)
    {
        // Null configuration or subtests become empty, so every device then has no configuration
        // line and no subtests.
        var machine = new
        {
            RemoteSession = remoteSession,
            Devices = new Dictionary<string, DeviceInformation[]> { ["{745a17a0-74d3-11d0-b6fe-00a0c90f57da}"] = devices },
            TouchScreenConfiguration = configuration ?? Array.Empty<string>(),
            TouchScreenSubtests = subtests ?? new(),
        };
        // The name carries the process id, so separate test processes do not overwrite each
        // other's machine.
        var path = Path.Combine(Path.GetTempPath(), $"touchscreen-machine-{Environment.ProcessId}.json");
        File.WriteAllText(path, JsonSerializer.Serialize(machine));
        Environment.SetEnvironmentVariable("STUB_MACHINE", path);
        return new TouchScreenDiagnostic(null);
    }

    /// <summary>
    /// Each line of verdicts answers one verdict prompt in order; once the string runs out, the
    /// reader yields null.
    /// </summary>
    internal static (List<DiagnosticsDatatypeItem<TouchScreenDiagnosticResult>> Results, List<ProgressUpdate> Updates, string Ui) Run(
        TouchScreenDiagnostic plugin, List<string> itemIds, string verdicts, params SubTestInfo[] subTests)
    {
        var updates = new List<ProgressUpdate>();
        var ui = new StringWriter();
        var arguments = new TouchScreenDiagnosticArguments
        {
            AppProcessId = Environment.ProcessId,
            UiEngineInterfaceProxy = new uiEngineServerInterfaces(new StringReader(verdicts), ui),
            DiagConsumer = DiagConsumerEnum.Service,
            SubTests = subTests.ToList(),
        };
        // Single throws unless exactly one non-public instance method carries
        // DiagnosticMethodAttribute.
        var method = typeof(TouchScreenDiagnostic).GetMethods(BindingFlags.Instance | BindingFlags.NonPublic)
            .Single(m => m.GetCustomAttribute<DiagnosticMethodAttribute>() is not null);
        var run = (Task<List<DiagnosticsDatatypeItem<TouchScreenDiagnosticResult>>>)method.Invoke(
            plugin, new object[] { itemIds, arguments, new Recorder(updates), CancellationToken.None });
        return (run.GetAwaiter().GetResult(), updates, ui.ToString());
    }

    private sealed class Recorder(List<ProgressUpdate> updates) : IProgress<ProgressUpdate>
    {
        public void Report(ProgressUpdate value) => updates.Add(value);
    }
}
