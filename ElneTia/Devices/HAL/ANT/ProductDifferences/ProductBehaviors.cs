using System;
using System.Linq;

namespace ElneTia.Devices.HAL.ANT.ProductDifferences
{
    /// <summary>
    /// Handlers are tried in array order and the first CanHandle match wins, so any overlap is
    /// decided by position.
    /// </summary>
    public class ProductBehaviors
    {
        // I considered a could/handle, and return a boolean to indicate if processed
        // This would allow multiple handlers. No use case at the moment though.
        private static readonly IProductBehavior[] _handlers =
        {
            new EliteProductBehavior(), new TacxProductBehavior(), new BkoolProductBehavior(), new KickrProductBehavior(),
            new PowerbeamProProductBehavior(), new AntSimulatorProductBehavior()
        };

        /// <summary>
        /// This shared instance reports no calibration support, unlike the fallback returned by
        /// Find.
        /// </summary>
        public static readonly DefaultProductBehavior Default = new DefaultProductBehavior(false);

        public static IProductBehavior Find(ManufacturerDataPageContent manufacturerData)
        {
            if (manufacturerData == null) throw new ArgumentNullException(nameof(manufacturerData));

            // Every unmatched lookup allocates a new default that reports calibration supported.
            return _handlers.FirstOrDefault(x => x.CanHandle(manufacturerData)) ?? new DefaultProductBehavior(true);
        }
    }
}
