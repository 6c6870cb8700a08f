/*
 * Adapts a touchscreen diagnostic wrapper to the base helper's contract. It derives valid item IDs
 * from the wrapper's configuration text. It forwards diagnostic requests for a single device only
 * after checking the commodity type and the device ID.
 */
using System.Text.RegularExpressions;

using Torritix.Common.DiagWrapper.Helper;
using Torritix.TechHub.Common.Utilities.Helpers;

namespace Torritix.TechHub.Plugins
{
    /// <inheritdoc/>
    public class TouchScreenDiagWrapperHelper : BaseDiagWrapperHelper<TouchScreenDiagnosticWrapper.DiagWrapper>
    {
        /// <inheritdoc/>
        public override List<string> GetValidItemIds()
        {
            // Without a configuration accessor no IDs can be derived, so the call fails instead of
            // returning an empty list.
            if (_getConfiguration is null)
            {
                throw new NotImplementedException();
            }

            var configurationDetails = _getConfiguration.Invoke(_wrapper, null);
            // A null or non-string result leaves configurationLines null, and blank lines between
            // entries are dropped by RemoveEmptyEntries.
            var configurationLines = (configurationDetails as string)?.Split("\n", StringSplitOptions.RemoveEmptyEntries);

            if (configurationLines?.Any() ?? false)
            {
                // The greedy match makes group 1 the second-to-last comma field, so
                // "a,b,ID,c" yields "ID"; lines with fewer than two commas yield nothing and are
                // dropped.
                var validDeviceIds = configurationLines
                    .Select(config => new Regex(@".*,(.*),.*")
                        .Matches(config)
                        .Select(m => m.Groups[1]?.Value)
                        .FirstOrDefault()).Where(id => !string.IsNullOrWhiteSpace(id))
                    .ToList();

                return validDeviceIds;
            }

            // Reached when the configuration is missing or has no non-empty lines.
            return new List<string>();
        }

        /// <inheritdoc/>
        public override List<DIAGNOSTIC_INFO> GetDiagnostics(string diagType, COMMODITY_TYPE commodityType, string deviceId)
        {
            if (commodityType != COMMODITY_TYPE.COMMODITY_TYPE_TOUCH_SCREEN)
            {
                throw new InvalidOperationException($"Invalid commodity type {commodityType}");
            }

            if (string.IsNullOrWhiteSpace(deviceId))
            {
                throw new InvalidOperationException("Invalid device ID " + deviceId);
            }

            // The wrapper's result is cast directly, so a non-null result of any other type throws
            // InvalidCastException.
            return (List<DIAGNOSTIC_INFO>)_getDiagnostics.Invoke(_wrapper, new object[] { deviceId });
        }
    }
}
