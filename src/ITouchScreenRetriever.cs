/*
 * Contract for collecting touchscreen data as common-format commodity records.
 */
using Torritix.TechHub.Common;

namespace Torritix.TechHub.Plugins;
public interface ITouchScreenRetriever
{
    List<CommodityDataCommonFormat> CollectData(CancellationToken cancellationToken);
}
