using System;
using System.IO;
using System.Linq;
using Galaxy.Api;
using UnityEngine;
using Xunit;

public class ShopTests
{
    private static bool IsOwned(EGameVersion aVersion)
    {
        return MonoSingleton<IglooSaveGameManager>.Instance.DataIAPStore.IsBuy(aVersion);
    }

    /// <summary>
    /// Runs short waits with real pauses between them, so replies over the network arrive within the game's time-outs.
    /// </summary>
    public static void WaitUntil(GameHost aGame, Func<bool> aDone)
    {
        for (int i = 0; i < 300 && !aDone(); i++)
        {
            System.Threading.Thread.Sleep(10);
            aGame.Run("wait 0.1");
        }
    }

    [Fact]
    public void ShopListsTheCatalogueAndBuyOnlyOpensTheStorePage()
    {
        using (GameHost vGame = GameHost.Start())
        {
            WaitUntil(vGame, () => MonoSingleton<AsmodeeManager2>.Instance.ConnectionManager.HasConnectivity);
            vGame.Run("call MainMenuScreen.OnShopClick");
            Assert.StartsWith("screens: ShopScreen", vGame.Screens());

            ShopItem[] vItems = UnityEngine.Object.FindObjectsOfType<ShopItem>();
            Assert.Equal(new[] { EGameVersion.Abbot, EGameVersion.River, EGameVersion.InnsAndCathedrals, EGameVersion.TradersAndBuilders,
                EGameVersion.PrincessAndDragon, EGameVersion.Winter }, vItems.Select(i => i.GameExpansion).OrderBy(v => v));
            foreach (ShopItem vItem in vItems)
            {
                Assert.NotEmpty(vItem.GetComponentInChildren<TMPro.TextMeshProUGUI>().text);
                Assert.NotNull(vItem.GetComponentInChildren<UnityEngine.UI.Image>().sprite);
                Assert.False(vItem.GetComponent<Animator>().GetBool("ExpansionBought"));
            }

            TextWriter vConsole = Console.Out;
            StringWriter vPrinted = new StringWriter();
            Console.SetOut(vPrinted);
            try
            {
                vGame.Run("call ShopScreen.OnBuyClick");
                WaitUntil(vGame, () => vPrinted.ToString().Contains("OpenURL"));
                EngineLoop.SendApplicationEvent("OnApplicationFocus", true);
            }
            finally
            {
                Console.SetOut(vConsole);
            }
            Assert.Contains("OpenURL: http://127.0.0.1/store/abbot", vPrinted.ToString());
            Assert.False(IsOwned(EGameVersion.Abbot));
        }
    }

    [Fact]
    public void EachExpansionStaysLockedUntilATestMarksItsDlcInstalled()
    {
        using (GameHost vGame = GameHost.Start())
        {
            CarcaStoreDataManager vStore = MonoSingleton<CarcaStoreDataManager>.Instance;
            CarcGameInfo vGameInfo = MonoSingleton<GameManager>.Instance.GameInfo;
            Assert.Equal(EGameVersion.Winter, vStore.GetStoreItemContainingExpansion(EGameVersion.Gingerbread).Item);
            foreach (EGameVersion vVersion in Enum.GetValues(typeof(EGameVersion)))
            {
                if (vVersion != EGameVersion.Classic && vVersion != EGameVersion.Last)
                {
                    Assert.False(IsOwned(vStore.GetStoreItemContainingExpansion(vVersion).Item));
                    vGameInfo.AddExpansion(vVersion);
                    Assert.False(vGameInfo.GameVersions.HasFlag((int)vVersion));
                }
            }

            ulong vRiver = ((StoreItem_Gog)vStore.GetStoreItem(EGameVersion.River)).productID;
            GalaxyInstance.Apps().SetDlcInstalledForTest(vRiver, true);
            try
            {
                EngineLoop.SendApplicationEvent("OnApplicationFocus", true);
                Assert.True(IsOwned(EGameVersion.River));
                Assert.False(IsOwned(EGameVersion.Abbot));
                vGameInfo.AddExpansion(EGameVersion.River);
                Assert.True(vGameInfo.GameVersions.HasFlag((int)EGameVersion.River));
            }
            finally
            {
                GalaxyInstance.Apps().SetDlcInstalledForTest(vRiver, false);
            }
        }
    }
}
