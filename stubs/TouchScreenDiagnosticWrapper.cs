// Stand-in for the native touchscreen diagnostic wrapper, a device-side library: its
// configuration and each device's subtests come from the machine file (STUB_MACHINE).

using Stubs;

using Torritix.Common.DiagWrapper.Helper;

namespace TouchScreenDiagnosticWrapper
{
    /// <summary>
    /// The native touchscreen diagnostic.
    /// </summary>
    public class DiagWrapper
    {
        /// <summary>
        /// Whether the running test was asked to stop.
        /// </summary>
        public bool CancelFlag { get; private set; }

        /// <summary>
        /// Returns the configuration lines joined with "\n".
        /// </summary>
        public string GetConfiguration()
        {
            return string.Join("\n", StubMachine.Load().TouchScreenConfiguration);
        }

        /// <summary>
        /// Returns the subtests supported on a wrapper device id; an unknown id has none.
        /// </summary>
        public List<DIAGNOSTIC_INFO> GetDiagnostics(string deviceId)
        {
            return StubMachine.Load().TouchScreenSubtests.GetValueOrDefault(deviceId) ?? new List<DIAGNOSTIC_INFO>();
        }

        /// <summary>
        /// Keeps the cancel flag.
        /// </summary>
        public void SetCancelFlag(bool cancel)
        {
            CancelFlag = cancel;
        }
    }
}
