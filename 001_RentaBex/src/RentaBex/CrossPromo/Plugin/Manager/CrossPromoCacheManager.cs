/*
 * Keeps the latest showcase banner and one showcase group per filter in static memory; the Save
 * methods overwrite these slots and the Load methods read them back.
 */
using System.Collections.Generic;
using RentaBex.CrossPromo.Plugin.Domain;

namespace RentaBex.CrossPromo.Plugin.Manager
{
    /// <summary>
    /// The last showcase answers, kept in memory so the views can be filled without a connection.
    /// </summary>
    public static class CrossPromoCacheManager
    {
        private static Product s_Banner;
        private static readonly Dictionary<MoreGamesFilters, GroupProduct> s_Groups = new Dictionary<MoreGamesFilters, GroupProduct>();

        public static void SaveBannerInCache(Product banner, bool useDiskSpace, bool clearPreviousCache)
        {
            // A null banner replaces the stored one only when clearPreviousCache is set, so
            // SaveBannerInCache(null, _, false) keeps the previous banner.
            if (banner != null || clearPreviousCache)
            {
                s_Banner = banner;
            }
        }

        public static void SaveGroupProductInCache(GroupProduct groupProduct, bool useDiskSpace)
        {
            if (groupProduct != null)
            {
                // Keyed by the group's own Filters, so a later group with the same filter replaces
                // the earlier one.
                s_Groups[groupProduct.Filters] = groupProduct;
            }
        }

        public static Product LoadBannerOffline()
        {
            return s_Banner;
        }

        public static GroupProduct LoadMoreGameOffline(int nbColumns, MoreGamesFilters filters)
        {
            GroupProduct group;
            // An unknown filter yields a new empty group carrying that filter, never null.
            return s_Groups.TryGetValue(filters, out group) ? group : new GroupProduct { Filters = filters };
        }

        /// <summary>Interstitials are the groups kept under no filter.</summary>
        public static GroupProduct LoadInterstitialOffline(int nbColumns)
        {
            return LoadMoreGameOffline(nbColumns, MoreGamesFilters.None);
        }
    }
}
