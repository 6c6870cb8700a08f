// The example host: does the TechHub agent's part. It finds the [Plugin] class, constructs it,
// and calls each job as the agent would, the private [DiagnosticMethod] by reflection.
// Usage: dotnet run --project example -- [KEY[:NAME=VALUE]...]

using System.Reflection;

using Torritix.Client.Framework.Common.Annotations;
using Torritix.TechHub.Common;
using Torritix.TechHub.Common.Utilities;
using Torritix.TechHub.Common.Utilities.BaseClasses;
using Torritix.TechHub.DiagnosticResults;
using Torritix.TechHub.Metadata;
using Torritix.TechHub.TelemetryData;

using UIEngine;

using Utilities;

// Finds the one type in the TouchScreenDiagnostic assembly that carries PluginAttribute, builds it
// and calls its jobs in turn: the support check, telemetry collection, item ids for the
// touchscreen diagnostic GUID, and then the non-public method marked DiagnosticMethodAttribute.
// That method receives the item ids, arguments built from the command line, a console progress
// sink and a token that Ctrl+C cancels. The host prints its results, or a cancellation.
var pluginType = Assembly.Load("TouchScreenDiagnostic").GetTypes()
    .Single(type => type.GetCustomAttribute<PluginAttribute>() is not null);
var attribute = pluginType.GetCustomAttribute<PluginAttribute>();
Console.WriteLine($"Plugin {attribute.Name} {attribute.Version} {attribute.Id}: {attribute.Description}");

// The array holds one null element, so the one-parameter constructor receives null where the agent
// would pass itself.
var plugin = (BaseDiagnosticPlugin)Activator.CreateInstance(pluginType, new object[] { null });
using var cancellation = new CancellationTokenSource();
Console.CancelKeyPress += (_, e) =>
{
    // Keeps Ctrl+C from ending the process, so the run sees the cancelled token and the host
    // prints "Cancelled".
    e.Cancel = true;
    cancellation.Cancel();
};

Console.WriteLine($"Supported: {plugin.IsCommodityDiagnosticsSupported(Environment.ProcessId)}");

foreach (var item in plugin.CollectData(cancellation.Token))
{
    var info = (TouchScreenDeviceInfo)item.Info;
    Console.WriteLine($"Telemetry: {item.ItemId} testable={item.IsTestable} name=\"{info.Name}\" vendor={info.VendorId} " +
        $"hardware={info.HardwareId} driver={info.DriverVersion} date={info.DriverDate.ToDateTime():yyyy-MM-dd}");
}

var itemIds = plugin.GetItemIds(TouchScreenDiagnosticInfo.Guid);
itemIds.ForEach(id => Console.WriteLine($"Item id: {id}"));

var arguments = new TouchScreenDiagnosticArguments
{
    AppProcessId = Environment.ProcessId,
    UiEngineInterfaceProxy = new uiEngineServerInterfaces(Console.In, Console.Out),
    DiagConsumer = DiagConsumerEnum.Service,
    SubTests = args.Select(ParseSubTest).ToList(),
};
// Single throws unless exactly one non-public instance method carries the attribute, and the
// invoke array must follow its parameter order.
var method = pluginType.GetMethods(BindingFlags.Instance | BindingFlags.NonPublic)
    .Single(m => m.GetCustomAttribute<DiagnosticMethodAttribute>() is not null);
var progress = new ConsoleProgress();
try
{
    var results = await (Task<List<DiagnosticsDatatypeItem<TouchScreenDiagnosticResult>>>)method.Invoke(
        plugin, new object[] { itemIds, arguments, progress, cancellation.Token });
    foreach (var result in results)
    {
        Console.WriteLine($"Result: {result.ItemId} {result.Data.OverallResult.ResultString} passed={result.Data.OverallResult.Result}");
    }
}
catch (OperationCanceledException)
{
    Console.WriteLine("Cancelled");
}

static SubTestInfo ParseSubTest(string argument)
{
    // For example, "K:a=1=2:b" gives key K, a parameter a with value "1=2" (split at the first
    // equals sign only), and a parameter b with a null value.
    var parts = argument.Split(':');
    return new SubTestInfo
    {
        Key = parts[0],
        Parameters = parts.Skip(1)
            .Select(p => p.Split('=', 2))
            .Select(p => new SubTestParameter { Name = p[0], Value = p.ElementAtOrDefault(1) })
            .ToList(),
    };
}

/// <summary>
/// Prints each progress update as it is reported, so the updates stay in order.
/// </summary>
internal class ConsoleProgress : IProgress<ProgressUpdate>
{
    /// <inheritdoc/>
    public void Report(ProgressUpdate update)
    {
        // Null parts are dropped: code "C" with text "T" prints "C/T", one part alone prints
        // without a slash, and neither gives an empty status.
        var status = string.Join("/", new[] { update.StatusCode, update.StatusString }.Where(s => s is not null));
        Console.WriteLine($"Progress: device={update.DeviceId} test=\"{update.TestName}\" ({update.TestKey}) " +
            $"progress={update.Progress} overall={update.OverallProgress} result={update.ResultKey} status={status} completed={update.IsDiagnosticCompleted}");
    }
}
