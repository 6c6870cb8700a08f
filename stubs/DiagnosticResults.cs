// Stand-in for the TechHub diagnostic result types: results, progress updates and the arguments
// the agent hands a touchscreen run.

using Google.Protobuf.WellKnownTypes;

using Torritix.TechHub.Common.Utilities;
using Torritix.TechHub.Sdk.Metadata;

using UIEngine;

using Utilities;

namespace Torritix.TechHub.DiagnosticResults
{
    /// <summary>
    /// The result of a test.
    /// </summary>
    public enum ResultType
    {
        /// <summary>
        /// No result yet.
        /// </summary>
        NoResult,

        /// <summary>
        /// The test passed.
        /// </summary>
        Passed,

        /// <summary>
        /// The test failed.
        /// </summary>
        Failed,

        /// <summary>
        /// The test does not apply.
        /// </summary>
        NotApplicable,

        /// <summary>
        /// No test could run.
        /// </summary>
        NoTestsFound,

        /// <summary>
        /// The test ended in an exception.
        /// </summary>
        Exception,
    }

    /// <summary>
    /// An overall result.
    /// </summary>
    public class DiagnosticResult
    {
        /// <summary>
        /// The iteration this result belongs to.
        /// </summary>
        public int Iteration { get; set; }

        /// <summary>
        /// The number of iterations.
        /// </summary>
        public int TotalIterations { get; set; }

        /// <summary>
        /// Whether the diagnostic passed.
        /// </summary>
        public bool Result { get; set; }

        /// <summary>
        /// The result key.
        /// </summary>
        public string ResultString { get; set; }
    }

    /// <summary>
    /// The kinds of touchscreen diagnostic.
    /// </summary>
    public enum TouchScreenDiagnosticType
    {
        /// <summary>
        /// The functional touchscreen tests.
        /// </summary>
        TouchScreenDiagnostic,
    }

    /// <summary>
    /// The result of a touchscreen diagnostic on one device.
    /// </summary>
    public class TouchScreenDiagnosticResult
    {
        /// <summary>
        /// The GUID of this datatype.
        /// </summary>
        public static readonly Guid DatatypeGuid = new("d5cea182-aea0-4056-a487-bc0f1a520dcc");

        /// <summary>
        /// The metadata of this datatype.
        /// </summary>
        public DatatypeMetadata Metadata { get; } = new DatatypeMetadata(DatatypeGuid);

        /// <summary>
        /// The kind of diagnostic run.
        /// </summary>
        public TouchScreenDiagnosticType DiagnosticType { get; set; }

        /// <summary>
        /// The overall result.
        /// </summary>
        public DiagnosticResult OverallResult { get; set; }
    }

    /// <summary>
    /// A progress report of a diagnostic run.
    /// </summary>
    public class ProgressUpdate
    {
        /// <summary>
        /// The progress of the whole run, in percent.
        /// </summary>
        public int? OverallProgress { get; set; }

        /// <summary>
        /// The progress of the current test, in percent.
        /// </summary>
        public int Progress { get; set; }

        /// <summary>
        /// When the current test started.
        /// </summary>
        public Timestamp StartTime { get; set; }

        /// <summary>
        /// How long the current test took.
        /// </summary>
        public Duration Duration { get; set; }

        /// <summary>
        /// The current test's name.
        /// </summary>
        public string TestName { get; set; }

        /// <summary>
        /// The current test's key.
        /// </summary>
        public string TestKey { get; set; }

        /// <summary>
        /// The current test's result.
        /// </summary>
        public ResultType Result { get; set; }

        /// <summary>
        /// The current test's result key.
        /// </summary>
        public string ResultKey { get; set; }

        /// <summary>
        /// The device under test.
        /// </summary>
        public string DeviceId { get; set; }

        /// <summary>
        /// The status code.
        /// </summary>
        public string StatusCode { get; set; }

        /// <summary>
        /// The status text.
        /// </summary>
        public string StatusString { get; set; }

        /// <summary>
        /// The current test's result key for the result engine.
        /// </summary>
        public string REKey { get; set; }

        /// <summary>
        /// Whether the diagnostic is completed.
        /// </summary>
        public bool IsDiagnosticCompleted { get; set; }

        /// <summary>
        /// Returns a copy, so that later changes don't reach a reported update.
        /// </summary>
        public ProgressUpdate Clone()
        {
            return (ProgressUpdate)MemberwiseClone();
        }
    }

    /// <summary>
    /// What the agent hands a touchscreen run.
    /// </summary>
    public class TouchScreenDiagnosticArguments
    {
        /// <summary>
        /// The id of the process that asked for the run.
        /// </summary>
        public int AppProcessId { get; set; }

        /// <summary>
        /// The UI engine that shows the test pages.
        /// </summary>
        public uiEngineServerInterfaces UiEngineInterfaceProxy { get; set; }

        /// <summary>
        /// Who consumes the diagnostic.
        /// </summary>
        public DiagConsumerEnum DiagConsumer { get; set; }

        /// <summary>
        /// The subtests the script asks for; none means all.
        /// </summary>
        public List<SubTestInfo> SubTests { get; set; }

        /// <summary>
        /// Returns the kind of diagnostic to run.
        /// </summary>
        public TouchScreenDiagnosticType GetDiagnosticType()
        {
            return TouchScreenDiagnosticType.TouchScreenDiagnostic;
        }
    }
}
