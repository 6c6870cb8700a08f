// Stand-in for the TechHub SDK's base of diagnostic plug-ins: device status, the shared progress
// updates, and the mapping and evaluation of result keys, written from the plug-in's calls.

using Torritix.TechHub.Common;
using Torritix.TechHub.Common.Utilities.Extensions;
using Torritix.TechHub.DiagnosticResults;
using Torritix.TechHub.Sdk.Common.Utilities.Logging;

namespace Torritix.TechHub.Common.Utilities.BaseClasses
{
    /// <summary>
    /// The base of a diagnostic plug-in.
    /// </summary>
    public abstract class BaseDiagnosticPlugin
    {
        /// <summary>
        /// The plug-in's log.
        /// </summary>
        protected readonly IDtpLog _log;

        /// <summary>
        /// Initializes a new instance of the <see cref="BaseDiagnosticPlugin"/> class. The agent
        /// keys the plug-in by its diagnostic GUID; nothing here reads it.
        /// </summary>
        protected BaseDiagnosticPlugin(string logId, Guid diagnosticGuid)
        {
            _log = new DtpLog(logId);
        }

        /// <summary>
        /// Returns the item ids the diagnostic knows.
        /// </summary>
        public abstract List<string> GetItemIds(Guid diagnosticId);

        /// <summary>
        /// Collects telemetry data.
        /// </summary>
        public abstract List<CommodityDataCommonFormat> CollectData(CancellationToken cancellationToken);

        /// <summary>
        /// Whether the diagnostic can run for the process.
        /// </summary>
        public abstract bool IsCommodityDiagnosticsSupported(int processId);

        /// <summary>
        /// Returns each item id with whether a testable device of the datatype holds it; none,
        /// after a not-supported update, when the diagnostic can't run for the process.
        /// </summary>
        protected List<(string ItemId, bool IsPresent)> GetDeviceStatus(Guid datatypeGuid, List<string> itemIds, IProgress<ProgressUpdate> progress, string testName, string testKey, int appProcessId)
        {
            if (!IsCommodityDiagnosticsSupported(appProcessId))
            {
                SendNotSupportedProgressUpdate(progress, testName, testKey, "NotSupported", GetMappedResultKey(ResultType.NotApplicable));
                return new List<(string, bool)>();
            }

            var devices = CollectData(CancellationToken.None)
                .Where(item => item.IsTestable && item.Metadata.GetDatatypeGuid() == datatypeGuid)
                .Select(item => item.ItemId)
                .ToHashSet();
            return itemIds.Select(id => (id, devices.Contains(id))).ToList();
        }

        /// <summary>
        /// Reports that a device is absent; an overall progress of 100 completes the diagnostic.
        /// </summary>
        protected void SendNoDeviceProgressUpdate(IProgress<ProgressUpdate> progress, string testName, string testKey, string deviceId, int overallProgress)
        {
            progress?.Report(new ProgressUpdate
            {
                TestName = testName,
                TestKey = testKey,
                DeviceId = deviceId,
                OverallProgress = overallProgress,
                IsDiagnosticCompleted = overallProgress == 100,
            });
        }

        /// <summary>
        /// Reports that a test is not supported.
        /// </summary>
        protected void SendNotSupportedProgressUpdate(IProgress<ProgressUpdate> progress, string testName, string testKey, string statusCode, string statusString)
        {
            progress?.Report(new ProgressUpdate
            {
                TestName = testName,
                TestKey = testKey,
                StatusCode = statusCode,
                StatusString = statusString,
            });
        }

        /// <summary>
        /// Returns the key of a result type; the UI engine's verdicts are the same words.
        /// </summary>
        protected string GetMappedResultKey(ResultType resultType)
        {
            return resultType.ToString();
        }

        /// <summary>
        /// Returns the result type of a key; an unknown or null key is NoResult.
        /// </summary>
        protected ResultType GetMappedResultType(string resultKey)
        {
            return Enum.GetValues<ResultType>().FirstOrDefault(type => GetMappedResultKey(type) == resultKey, ResultType.NoResult);
        }

        /// <summary>
        /// Evaluates result keys: Failed if any failed, else Exception if any, else Passed if
        /// any passed, else the first key; passed only when Passed.
        /// </summary>
        protected (string resultStatus, bool isPassed) EvaluateOverallResult(List<string> resultKeys)
        {
            var status = new[] { ResultType.Failed, ResultType.Exception, ResultType.Passed }
                .Select(GetMappedResultKey)
                .FirstOrDefault(resultKeys.Contains, resultKeys.FirstOrDefault());
            return (status, status == GetMappedResultKey(ResultType.Passed));
        }
    }
}
