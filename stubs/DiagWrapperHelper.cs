// Stand-in for the SDK's native diagnostic wrapper helper (Torritix.Common.DiagWrapper.Helper):
// the types the touchscreen helper builds on.

using System.Reflection;

namespace Torritix.Common.DiagWrapper.Helper
{
    /// <summary>
    /// The commodity types of the native diagnostics.
    /// </summary>
    public enum COMMODITY_TYPE
    {
        /// <summary>
        /// Touchscreens.
        /// </summary>
        COMMODITY_TYPE_TOUCH_SCREEN = 1,
    }

    /// <summary>
    /// A subtest that the native layer supports on a device.
    /// </summary>
    /// <param name="DiagTestName">The subtest's display name.</param>
    /// <param name="DiagId">The subtest's diagnostic id, e.g. "D1201".</param>
    /// <param name="SubTestId">The id that selects the subtest's UI page.</param>
    /// <param name="REKey">The subtest's result key.</param>
    /// <param name="IsInteractive">Whether the person takes part in the subtest.</param>
    /// <param name="DiagTestKey">The subtest's key, as the script names it.</param>
    public record DIAGNOSTIC_INFO(string DiagTestName, string DiagId, int SubTestId, string REKey, bool IsInteractive, string DiagTestKey);

    /// <summary>
    /// Reaches a native diagnostic wrapper.
    /// </summary>
    public interface IDiagWrapperHelper
    {
        /// <summary>
        /// Returns the wrapper's ids of the devices it knows.
        /// </summary>
        List<string> GetValidItemIds();

        /// <summary>
        /// Returns the subtests the native layer supports on a device.
        /// </summary>
        List<DIAGNOSTIC_INFO> GetDiagnostics(string diagType, COMMODITY_TYPE commodityType, string deviceId);

        /// <summary>
        /// Asks the native layer to stop the running test.
        /// </summary>
        void SetCancelFlag(bool cancel);
    }

    /// <summary>
    /// Creates the wrapper <typeparamref name="T"/> and finds its methods by reflection; a
    /// missing method leaves its field null.
    /// </summary>
    public abstract class BaseDiagWrapperHelper<T> : IDiagWrapperHelper where T : new()
    {
        /// <summary>
        /// The wrapper instance.
        /// </summary>
        protected readonly T _wrapper = new T();

        /// <summary>
        /// The wrapper's GetConfiguration().
        /// </summary>
        protected readonly MethodInfo _getConfiguration = typeof(T).GetMethod("GetConfiguration", Type.EmptyTypes);

        /// <summary>
        /// The wrapper's GetDiagnostics(deviceId).
        /// </summary>
        protected readonly MethodInfo _getDiagnostics = typeof(T).GetMethod("GetDiagnostics", new[] { typeof(string) });

        private readonly MethodInfo _setCancelFlag = typeof(T).GetMethod("SetCancelFlag", new[] { typeof(bool) });

        /// <inheritdoc/>
        public abstract List<string> GetValidItemIds();

        /// <inheritdoc/>
        public abstract List<DIAGNOSTIC_INFO> GetDiagnostics(string diagType, COMMODITY_TYPE commodityType, string deviceId);

        /// <inheritdoc/>
        public virtual void SetCancelFlag(bool cancel)
        {
            _setCancelFlag?.Invoke(_wrapper, new object[] { cancel });
        }
    }
}
