/*
 * Runs a touchscreen functional diagnostic on each device and reports progress through IProgress.
 * It also supports telemetry collection and a check for remote sessions. GetItemIds builds the map
 * from "TouchScreen_"-prefixed device ids to wrapper item ids, and it must run before a
 * diagnostic, because the per-device run reads that map. RunTouchScreenDiagAsync asks the base
 * class which devices are present and runs them one after another through RunTouchScreenTestAsync.
 * That method gets the device's subtests from the wrapper, filters them by the script's SubTests,
 * and starts each one through the UI engine proxy, then polls the proxy for its status. The
 * instance fields lastOverallProgressReported, UiEngineInterfaceProxy and hasExceptionOccured
 * carry state between devices of one run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Torritix.Client.Framework.Common.Annotations;
using Torritix.Client.Framework.Interfaces;
using Torritix.Common.DiagWrapper.Helper;
using Torritix.TechHub.Common;
using Torritix.TechHub.Common.Utilities.BaseClasses;
using Torritix.TechHub.Common.Utilities.Extensions;
using Torritix.TechHub.Common.Utilities.Helpers;
using Torritix.TechHub.DiagnosticResults;
using Torritix.TechHub.Metadata;
using Google.Protobuf.WellKnownTypes;
using UIEngine;
using UIEngine.Utilities;
using static UIEngine.uiEngineServerInterfaces;
using Utilities;
using Torritix.TechHub.Common.Utilities;

namespace Torritix.TechHub.Plugins
{
    /// <summary>
    ///  TouchScreen Diagnostic Plugin
    /// </summary>
    [Plugin(Id, Name, Version = Version, Description = Description)]
    public class TouchScreenDiagnostic : BaseDiagnosticPlugin
    {
        private const string Id = "{aad8da73-40ee-4b98-8be1-311b6ec93ec2}";
        private const string Name = "TouchScreen Diagnostics Plugin";
        /// <summary>
        /// Log source id passed to the base constructor; the other constants feed the Plugin
        /// attribute.
        /// </summary>
        private const string LogId = "TchScrDi";
        private const string Version = "1.0.0.0";
        private const string Description = "Run TouchScreen diagnostic test";
        /// <summary>
        /// Backing field for TouchscreenDiagWrapperHelper, which creates the helper once, on first
        /// access.
        /// </summary>
        private IDiagWrapperHelper _touchScreenWrapper;

        /// <summary>
        /// enum to hold all touchscreen test parameters
        ///</summary>
        private enum TouchscreenTests
        {
            /// <summary>
            /// These numbers are passed as the subtest number in the fallback list built by
            /// GetDiagnosticscompleteSubtestsList, so changing them changes that list.
            /// </summary>
            CalibrationTest = 1,
            CoverageTest = 2,
            MultitouchTest = 3
        }

        /// <summary>
        ///Gets the TouchScreen Diagnostic Wrapper Helper instance.
        ///</summary>
        public IDiagWrapperHelper TouchscreenDiagWrapperHelper
            => LazyInitializer.EnsureInitialized(ref _touchScreenWrapper, () => new TouchScreenDiagWrapperHelper());
        internal const string CollectErrorMessage = "Failure executing the Touchscreen Telemetry Data Collection.";

        /// <summary>
        /// Logged at error level when a device run throws.
        /// </summary>
        internal const string ErrorMessage = "Failure during the TouchScreen diagnostic";
        /// <summary>
        /// Stays null until GetItemIds runs. Before that, GetItemIdMappedValue would fail with a
        /// NullReferenceException on .Value, which the device run's catch turns into an Exception
        /// result.
        /// </summary>
        private Lazy<Dictionary<string, string>> _itemIdMap;
        /// <summary>
        /// Set in the catch of a device run, then read and cleared again in that run's finally
        /// block.
        /// </summary>
        private bool hasExceptionOccured;
        private enum _SubTestId
        {
            Calibration = 1,
            Coverage = 2,
            Multitouch = 3,
        }
        /// <summary>
        /// Passed to InvokeUI as the module name for every subtest.
        /// </summary>
        internal const string IdmName = "TouchscreenIDM";
        /// <summary>
        /// Overall percentage already reached by earlier devices in the current run. It is reset at
        /// the start of each run, and each device adds its share on top of it.
        /// </summary>
        private int? lastOverallProgressReported = 0;
        /// <summary>
        /// Taken from the run arguments. When it is null, a device run starts no subtests.
        /// </summary>
        private uiEngineServerInterfaces UiEngineInterfaceProxy;
        /// <summary>
        /// Used only by CollectData.
        /// </summary>
        private ITouchScreenRetriever _retriever;
        /// <summary>
        /// Initializes a new instance of the <see cref="TouchScreenDiagnostic"/> class.
        /// </summary>
        public TouchScreenDiagnostic(IAgent agent) : base(LogId, TouchScreenDiagnosticInfo.Guid)
        {
            _retriever = new TouchScreenRetriever(_log);
            _log.Verbose("Constructed TouchScreenDiagnostic");
        }

        /// <summary>
        /// Maps the device element ids to the wrapper item ids.
        /// </summary>
        private Dictionary<string, string> CreateItemIdMap()
        {
            // Each wrapper id becomes a key with a prefix, for example "3" maps from
            // "TouchScreen_3". If the wrapper returns the same id twice, ToDictionary throws
            // ArgumentException.
            return TouchscreenDiagWrapperHelper.GetValidItemIds().ToDictionary(x => "TouchScreen_" + x, x => x);            
        }

        /// <summary>
        /// Returns the device element ids for the specified diagnostic.
        /// </summary>
        public override List<string> GetItemIds(Guid diagnosticId)
        {
            // A new Lazy is built on each call, so the map follows the wrapper's current ids; the
            // next line forces it at once.
            _itemIdMap = new Lazy<Dictionary<string, string>>(() => CreateItemIdMap());
            return _itemIdMap.Value?.Keys.ToList();            
        }

        /// <summary>
        /// Returns the wrapper item id mapped to the device element id.
        /// </summary>
        private string GetItemIdMappedValue(string dtpItemId)
        {                  
            // An unknown id throws here. Inside a device run this lands in the catch, and that
            // device is reported with an Exception result.
            if (!_itemIdMap.Value.ContainsKey(dtpItemId))
            {
                throw new InvalidOperationException("Invalid DTP item id " + dtpItemId);
            }
            return _itemIdMap.Value[dtpItemId];                  
        }
        /// <summary>
        ///Collects telemetry data.
        ///</summary>
        public override List<CommodityDataCommonFormat> CollectData(CancellationToken cancellationToken)
        {
            return _retriever.CollectData(cancellationToken);
        }

        /// <summary>
        /// Determines if the commodity diagnostic is supported or not
        /// </summary>
        public override bool IsCommodityDiagnosticsSupported(int ProcessID)
        {
            // Returns false when RDPHelper finds the given process in a remote session; otherwise
            // returns true.
            if (RDPHelper.IsRemoteSession(ProcessID))
            {
                _log.Verbose("Cannot run Touchscreen test in Remote session");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Run the TouchScreen Diagnostic 
        /// </summary>
        [DiagnosticMethod]
        private async Task<List<DiagnosticsDatatypeItem<TouchScreenDiagnosticResult>>> RunTouchScreenDiagAsync(List<string> itemIDs, TouchScreenDiagnosticArguments arguments, IProgress<ProgressUpdate> progress, CancellationToken cancellationToken)
        {
            // This instance is created only to read the datatype guid from its metadata.
            var touchScreenDiagnosticResult = new TouchScreenDiagnosticResult();
            var datatypeGuid = touchScreenDiagnosticResult.Metadata.GetDatatypeGuid();

            // Each entry pairs a device id (Item1) with a flag (Item2). Flagged devices are
            // tested, and the others only get a no-device progress update.
            var deviceStatuses = GetDeviceStatus(datatypeGuid, itemIDs, progress, GetTestName(), GetTestKey(), arguments.AppProcessId);
            // With no devices, the run returns an empty list and reports no progress.
            if (!deviceStatuses.Any())
            {
                return new List<DiagnosticsDatatypeItem<TouchScreenDiagnosticResult>>() ;
            }
            int deviceIndex = 1;
            int totalDeviceCount = deviceStatuses.Count();
            // Reset so that progress from an earlier run does not carry into this one.
            lastOverallProgressReported = 0 ;
            // Stored in a field because RunTouchScreenTestAsync reads the proxy from there, not
            // from its arguments.
            this.UiEngineInterfaceProxy = arguments.UiEngineInterfaceProxy;
            List<DiagnosticsDatatypeItem<TouchScreenDiagnosticResult>> results = new List<DiagnosticsDatatypeItem<TouchScreenDiagnosticResult>>();
            foreach (var device in deviceStatuses)
            {
                // Worked example: with 3 devices, the second gives (2 * 100.0) / 3 = 66.67, which
                // truncates to 66.
                int progressAfterDevice = (int)((deviceIndex * 100.0) / totalDeviceCount);
                if (device.Item2)
                {
                    // Devices are awaited one at a time, and only tested devices add a result. The
                    // timestamp is taken after that device's test finishes.
                    results.Add(new DiagnosticsDatatypeItem<TouchScreenDiagnosticResult>(
                     await RunTouchScreenTestAsync(arguments, device.Item1, progress, deviceIndex, totalDeviceCount, cancellationToken),
                         device.Item1, DateTimeOffset.UtcNow));
                }
                else
                {
                    SendNoDeviceProgressUpdate(progress, GetTestName(), GetTestKey(), device.Item1, progressAfterDevice);
                }
                deviceIndex++;
            }
            return results;
        }

        /// <summary>
        /// Name of the whole diagnostic. It is used in progress updates and to ask the wrapper for
        /// subtests.
        /// </summary>
        private string GetTestName()
        {
            return "TouchScreen - Functional Tests";
        }

        /// <summary>
        /// Key of the whole diagnostic; the subtest keys below extend it with a suffix.
        /// </summary>
        private string GetTestKey()
        {
            return "idiag.touchscreen.test";
        }
        /// <summary>
        /// Fixed list of the three known subtests. It is used only to find a display name for a
        /// subtest the script asked for that did not run on the device.
        /// </summary>
        private List<DIAGNOSTIC_INFO> GetDiagnosticscompleteSubtestsList()
        {
            try
            {
                return new List<DIAGNOSTIC_INFO>()
                { new DIAGNOSTIC_INFO("Calibration Test", "D1201", (int)TouchscreenTests.CalibrationTest, "Touchscreen_Calibration_D1201", true, "idiag.touchscreen.test.Calibration"), new DIAGNOSTIC_INFO("Coverage Test", "D1202", (int)TouchscreenTests.CoverageTest, "Touchscreen_Coverage_D1202", true, "idiag.touchscreen.test.Coverage"),
                    new DIAGNOSTIC_INFO("Multitouch Test", "D1203", (int)TouchscreenTests.MultitouchTest, "Touchscreen_Multitouch_D1203", true, "idiag.touchscreen.test.Multitouch")
                };
            }
            catch (Exception ex)
            {

                throw new ArgumentException($"GetDiagnosticscompleteSubtestsList crashed : {ex.StackTrace}");
            }
        }
        /// <summary>
        /// Only the TouchScreenDiagnostic type has a name. Any other type passes an empty string to
        /// GetDiagnostics.
        /// </summary>
        private string GetTestName(TouchScreenDiagnosticType diagnosticType)
        {
            switch (diagnosticType)
            {
                case TouchScreenDiagnosticType.TouchScreenDiagnostic: return  GetTestName();  
            }
            return string.Empty;
        }


        /// <summary>
        /// Tests one device and returns its result. If no subtest runs because the proxy is null,
        /// the result keeps its initial values: Result false and an empty ResultString.
        /// </summary>
        private async Task<TouchScreenDiagnosticResult> RunTouchScreenTestAsync(TouchScreenDiagnosticArguments arguments,string itemId, IProgress<ProgressUpdate> progress, int deviceIndex, int totalDeviceCount, CancellationToken cancellationToken)
        {
            var diagnosticType = arguments.GetDiagnosticType();
            var diagConsumer = arguments.DiagConsumer;
            var result = new TouchScreenDiagnosticResult()
            {
                DiagnosticType = diagnosticType,
                OverallResult = new Torritix.TechHub.DiagnosticResults.DiagnosticResult()
                {
                    Iteration = 1,
                    TotalIterations = 1,
                    Result = false,
                    ResultString = string.Empty
                }
            };
            // This one object is changed for each subtest and each report. Every Report sends a
            // Clone, so listeners keep the values as they were at that moment.
            var progressData = new DiagnosticResults.ProgressUpdate()
            {
                OverallProgress = 0,
                Progress = 0,
                StartTime = Timestamp.FromDateTimeOffset(DateTimeOffset.UtcNow),
                TestName = GetTestName(),
                TestKey = GetTestKey(),
                Result = ResultType.NoResult,
                ResultKey = GetMappedResultKey(ResultType.NoResult),
                DeviceId = itemId,
            };

            // The wrapper and proxy calls run on the thread pool. The token passed to Task.Run
            // only stops the work from starting if it is already cancelled.
            return await Task.Run(async () =>
            {
                // On cancellation the wrapper's cancel flag is set. Disposing the registration
                // when the lambda ends stops later cancellations from reaching the wrapper for
                // this device.
                using var registration = cancellationToken.Register(() =>
                {
                    TouchscreenDiagWrapperHelper.SetCancelFlag(true);
                });
                try
                {
                    progress?.Report(progressData.Clone());

                    _log.Debug($"{nameof(TouchScreenDiagnostic)}: Starting execution of {nameof(RunTouchScreenTestAsync)}: {progressData.OverallProgress}% done");
                    int subtestCount = 0;
                    var resultsKey = new List<string>();
                    var executedSubtestsKey = new List<string>();
                    bool progressComplete = false;

                    // Subtests the wrapper supports for this device, looked up by the mapped
                    // wrapper item id.
                    var subtests = TouchscreenDiagWrapperHelper.GetDiagnostics(GetTestName(diagnosticType), COMMODITY_TYPE.COMMODITY_TYPE_TOUCH_SCREEN, GetItemIdMappedValue(itemId));
                    var completeSubtestsList = GetDiagnosticscompleteSubtestsList();
                    // If GetDiagnostics returns null, the count is 0. Note that the filter below
                    // would then throw when a SubTests filter is given.
                    subtestCount =subtests?.Count?? 0;
                    // When the script names subtests, only supported subtests whose DiagTestKey
                    // matches a script key, ignoring case, are kept. For example, the script key
                    // "IDIAG.TOUCHSCREEN.TEST.COVERAGE" keeps the Coverage subtest.
                    if (arguments?.SubTests?.Count>0)
                    {
                        subtests = subtests.Where(supportedSubtest => arguments.SubTests.Any(subtestFromScript => string.Equals(subtestFromScript.Key, supportedSubtest.DiagTestKey, StringComparison.OrdinalIgnoreCase))).ToList();
                        subtestCount = subtests.Count;
                        _log.Info($"Applied filter on the SubTests. Supported SubTests count = {subtestCount}");

                        // Each script key left without a match after filtering gets a NotSupported
                        // progress update. Its name comes from the fixed list, or is
                        // "NotApplicable" when that list has no such key.
                        foreach (var subtestFromScript in arguments.SubTests)
                        {
                            // This compare ignores case, like the filter above.
                            if (!subtests.Where(s=>string.Equals(s.DiagTestKey, subtestFromScript.Key, StringComparison.OrdinalIgnoreCase)).ToList().Any()) 
                            {
                                _log.Debug($"TouchScreenDiagnostic : Subtest from script not getting excuted : {subtestFromScript.Key}");
                                List<DIAGNOSTIC_INFO> matchingSubtests = completeSubtestsList.Where(completeList => string.Equals(completeList.DiagTestKey, subtestFromScript.Key, StringComparison.OrdinalIgnoreCase)).ToList() ;
                                var statusCode = "NotSupported";
                                var statusString = "NotApplicable";
                                // The NotApplicable key joins the status strings of the subtests
                                // that ran, so it counts in the overall evaluation.
                                executedSubtestsKey.Add(GetMappedResultKey(ResultType.NotApplicable));
                                if (!matchingSubtests.Any() )
                                {
                                    SendNotSupportedProgressUpdate(progress, statusString, subtestFromScript.Key, statusCode, statusString);                                   
                                }
                                else
                                {
                                    SendNotSupportedProgressUpdate(progress, matchingSubtests.ElementAt(0).DiagTestName, subtestFromScript.Key, statusCode, statusString);                                   
                                }
                            }
                        }
                    }

                    // When the proxy is null, this whole block is skipped. The finally block still
                    // sends the closing report.
                    if (UiEngineInterfaceProxy != null)
                    {
                        int subTestIndex = 0;
                        foreach (DIAGNOSTIC_INFO subtest in subtests)
                        {
                            ++subTestIndex;
                            progressData.StartTime = Timestamp.FromDateTimeOffset(DateTimeOffset.UtcNow);
                            progressData.TestKey = subtest.DiagTestKey;
                            progressData.TestName = subtest.DiagTestName;
                            progressData.Progress = 0;
                            // Result, duration and progress are cleared so that the start report
                            // for this subtest carries no values from the previous one.
                            progressData.Result = default(ResultType);
                            progressData.Duration = null;
                            progressData.StatusCode = subtest.DiagId;
                            progressData.REKey = subtest.REKey;
                            progress?.Report(progressData.Clone());

                            // After cancellation, each remaining subtest still sends its start
                            // report but is not started. progressComplete is then only true if an
                            // earlier subtest ran.
                            if (cancellationToken.IsCancellationRequested)
                            {
                                continue;
                            }
                            List<SubTestParam> subtestParams = new List<SubTestParam>();
                            
                            // Parameters are built only for the service consumer; any other
                            // consumer starts subtests with an empty list.
                            if (diagConsumer == DiagConsumerEnum.Service)
                            {
                                if((arguments.SubTests?.Count?? 0 ) > 0)
                                {
                                    // Parameters are passed only for Coverage and Multitouch, and
                                    // only for the service consumer. Keys are matched without
                                    // regard to case, as in the filter.
                                    SubTestInfo subtestFromScript = arguments.SubTests?.SingleOrDefault(x => string.Equals(x.Key, subtest.DiagTestKey, StringComparison.OrdinalIgnoreCase));

                                    // These two key checks use ordinal, case-sensitive Equals.
                                    if(subtest.DiagTestKey.Equals("idiag.touchscreen.test.Coverage"))
                                    {
                                        foreach (var p in subtestFromScript.Parameters)
                                        {
                                            subtestParams.Add(new SubTestParam() { Name = p.Name, Value = p.Value });
                                        }
                                    }
                                    if (subtest.DiagTestKey.Equals("idiag.touchscreen.test.Multitouch"))
                                    {
                                        foreach (var p in subtestFromScript.Parameters)
                                        {
                                            subtestParams.Add(new SubTestParam() { Name = p.Name, Value = p.Value });
                                        }
                                    }
                                }
                                
                            }

                            // Starts the subtest in the UI engine, using the module name, the
                            // subtest number and "0", and passes the parameters and the token.
                            await UiEngineInterfaceProxy.InvokeUI(IdmName, (ushort)subtest.SubTestId, "0", subtestParams, cancellationToken);
                            // The loop keeps calling GetTestStatus until it returns a non-empty
                            // string. That string is the subtest's outcome and is mapped to a
                            // ResultType below.
                            string strCurTestState = "";
                            while ((strCurTestState = await UiEngineInterfaceProxy.GetTestStatus()) == "") { };


                            progressData.Result = GetMappedResultType(strCurTestState);
                            progressData.ResultKey = GetMappedResultKey(progressData.Result);
                            progressData.Duration = Timestamp.FromDateTimeOffset(DateTimeOffset.UtcNow) - progressData.StartTime;
                            progressData.Progress = 100;
                            // Integer math: with 3 subtests, 100 / 3 = 33, so the third gives 99.
                            // With 2 devices, 99 / 2 = 49 is added to lastOverallProgressReported,
                            // and the finally block later lifts the last device to 100.
                            int? finalProgressValue = subTestIndex * (100 / subtestCount);
                            progressData.OverallProgress = lastOverallProgressReported + (finalProgressValue/ totalDeviceCount);

                            // On the last subtest, completion is flagged when more devices follow
                            // or when the overall percentage has reached exactly 100.
                            if (subTestIndex == subtestCount)
                            {
                                if (deviceIndex < totalDeviceCount || progressData.OverallProgress == 100)
                                {
                                        progressData.IsDiagnosticCompleted = true;
                                }
                            }
                            // Holds the raw status strings of the subtests that ran, together with
                            // any NotApplicable keys added above.
                            executedSubtestsKey.Add(strCurTestState);
                            // A null list of error codes becomes an empty list.
                            List<string> errorcodes = await UiEngineInterfaceProxy.GetTestErrorCodes() ?? new List<string>();
                            resultsKey.AddRange(errorcodes);
                            progress?.Report(progressData.Clone());
                           
                            _log.Info($"{nameof(TouchScreenDiagnostic)}: Completed execution of {nameof(RunTouchScreenTestAsync)}: {progressData.OverallProgress}% done with result {progressData.ResultKey}");
                            progressComplete = true;
                        }
                        // Carries this device's percentage forward so the next device builds on
                        // it.
                        lastOverallProgressReported = progressData.OverallProgress;
                        // EvaluateOverallResult is called twice on the same keys: once for the
                        // text and once for the pass flag.
                        if (progressComplete && (executedSubtestsKey.Count > 0))
                        {
                            result.OverallResult.ResultString =
                               EvaluateOverallResult(executedSubtestsKey).resultStatus;
                            result.OverallResult.Result = EvaluateOverallResult(executedSubtestsKey).isPassed;
                        }
                        else
                        {
                            // Reached when no subtest ran, even if NotApplicable keys were
                            // recorded. Example: the script names only a subtest the device lacks,
                            // so the device reports NoTestsFound.
                            progressData.Result = ResultType.NoTestsFound;
                            progressData.ResultKey = GetMappedResultKey(progressData.Result);
                            // Moves progress to this device's share; for example, device 2 of 4
                            // gives 50.
                            lastOverallProgressReported = (int)((deviceIndex * 1.0) / totalDeviceCount * 100.0);
                            progressData.IsDiagnosticCompleted = true;
                            progress?.Report(progressData.Clone());
                            result.OverallResult.ResultString =
                            EvaluateOverallResult(new List<string>() { progressData.ResultKey }).resultStatus;
                            result.OverallResult.Result = EvaluateOverallResult(new List<string>() { progressData.ResultKey }).isPassed;
                        }
                    }
                }
                catch (Exception e)
                {
                    // Any exception in the run, including an unknown item id, gives this device an
                    // Exception result. Its progress is set to the device's share, as on the
                    // no-tests path.
                    progressData.Result = ResultType.Exception;
                    progressData.ResultKey = GetMappedResultKey(progressData.Result);
                    lastOverallProgressReported = (int)((deviceIndex * 1.0) / totalDeviceCount * 100.0);
                    hasExceptionOccured = true;
                    result.OverallResult.ResultString = EvaluateOverallResult(new List<string>() { progressData.ResultKey }).resultStatus;
                    result.OverallResult.Result = EvaluateOverallResult(new List<string>() { progressData.ResultKey }).isPassed;
                    _log.Error(TouchScreenDiagnostic.ErrorMessage).Debug($"The TouchScreen diagnostic failed: {e.Message}");
                    _log.Debug(e, $"The TouchScreen diagnostic failed: {e.Message}");
                }
                finally
                {
                    // For the last device without an exception, a final completed report at 100 is
                    // sent when the total fell short. For example, 99 from integer division
                    // becomes 100.
                    if (deviceIndex == totalDeviceCount)
                    {
                        if (!(progressData.OverallProgress == 100) && !hasExceptionOccured)
                        {
                            progressData.IsDiagnosticCompleted = true;
                            progressData.OverallProgress = 100;
                            progress?.Report(progressData.Clone());
                        }
                    }
                    // After an exception, a closing Exception report is sent at the progress saved
                    // in the catch.
                    if (hasExceptionOccured)
                    {
                        progressData.OverallProgress = lastOverallProgressReported;
                        progressData.Result = ResultType.Exception;
                        progressData.ResultKey = GetMappedResultKey(progressData.Result);
                        progressData.IsDiagnosticCompleted = true;
                        progress?.Report(progressData.Clone());
                    }
                    // Cleared so the next device starts without an exception recorded.
                    hasExceptionOccured = false;
                    _log.Info($"{nameof(TouchScreenDiagnostic)}: Completed execution of {nameof(RunTouchScreenTestAsync)}: {progressData.OverallProgress}% done with result {result.OverallResult.ResultString}");
                }
                return result;
            }, cancellationToken);
        }
    }
}
