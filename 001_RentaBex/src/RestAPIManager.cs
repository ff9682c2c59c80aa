/*
 * Holds one shared RestAPI and a set of modules built on it, exposed as static properties.
 * Initialize creates the RestAPI first and passes that same instance to every module, so they
 * share its tokens, verifier and settings; CommonRestAPIModule also receives the network
 * parameters. All properties stay null until Initialize runs, and calling it again replaces every
 * instance.
 */
using UnityEngine;

public static class RestAPIManager
{
    public static RentaBex.Common.Plugin.Network.RestAPI RestAPI { get; private set; }
    public static RentaBex.Common.Plugin.Network.CommonRestAPIModule CommonRestAPIModule { get; private set; }
    public static RentaBex.Common.Plugin.Network.AccountRestAPIModule AccountRestAPIModule { get; private set; }
    public static RentaBex.Common.Plugin.Network.SearchUserRestAPIModule SearchUserRestAPIModule { get; private set; }
    public static RentaBex.Common.Plugin.Network.GameDataRestAPIModule GameDataRestAPIModule { get; private set; }
    public static RentaBex.Common.Plugin.Network.AvatarRestAPIModule AvatarRestAPIModule { get; private set; }
    public static RentaBex.Common.Plugin.Network.AwardRestAPIModule AwardRestAPIModule { get; private set; }
    public static RentaBex.Common.Plugin.Network.LeaderboardRestAPIModule LeaderboardRestAPIModule { get; private set; }
    public static RentaBex.Common.Plugin.Network.CrossPromoRestAPIModule CrossPromoRestAPIModule { get; private set; }

    public static void Initialize(RentaBex.Common.Plugin.Domain.Data.NetworkParameters networkParameters, string gameId)
    {
        // The modules below take RestAPI as a constructor argument, so it must be assigned first.
        RestAPI = new RentaBex.Common.Plugin.Network.RestAPI(networkParameters, gameId);
        CommonRestAPIModule = new RentaBex.Common.Plugin.Network.CommonRestAPIModule(RestAPI, networkParameters);
        AccountRestAPIModule = new RentaBex.Common.Plugin.Network.AccountRestAPIModule(RestAPI);
        SearchUserRestAPIModule = new RentaBex.Common.Plugin.Network.SearchUserRestAPIModule(RestAPI);
        GameDataRestAPIModule = new RentaBex.Common.Plugin.Network.GameDataRestAPIModule(RestAPI);
        AvatarRestAPIModule = new RentaBex.Common.Plugin.Network.AvatarRestAPIModule(RestAPI);
        AwardRestAPIModule = new RentaBex.Common.Plugin.Network.AwardRestAPIModule(RestAPI);
        LeaderboardRestAPIModule = new RentaBex.Common.Plugin.Network.LeaderboardRestAPIModule(RestAPI);
        CrossPromoRestAPIModule = new RentaBex.Common.Plugin.Network.CrossPromoRestAPIModule(RestAPI);
    }
}
