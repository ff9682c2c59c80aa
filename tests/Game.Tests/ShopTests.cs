/*
 * Drives the program through a GameHost's commands to check the shop and expansion locking: the
 * shop lists the expansions and its buy button only prints a request to open a store page, the
 * expansion info popup gives way to its rules or to the shop, and an expansion cannot be selected
 * until its product is marked owned. IsOwned reads the saved purchase data and ProductOf maps an
 * expansion to its store item's product ID. Both tests that call MarkOwned mark the product not
 * installed again in a finally block, so the tests after them start with the expansion locked once
 * more.
 */
using System;
using System.IO;
using System.Linq;
using Galaxy.Api;
using UnityEngine;
using Xunit;

public class ShopTests
{
    /// <summary>
    /// True when the save data's purchase store counts the expansion as bought; the tests use it to
    /// show that neither the buy button nor the lock checks change what is owned.
    /// </summary>
    private static bool IsOwned(EGameVersion aVersion)
    {
        return MonoSingleton<IglooSaveGameManager>.Instance.DataIAPStore.IsBuy(aVersion);
    }

    /// <summary>
    /// The cast expects a StoreItem_Gog and throws InvalidCastException on any other store item
    /// type; Winter and Gingerbread come from one item, so they share one product ID.
    /// </summary>
    private static ulong ProductOf(EGameVersion aVersion)
    {
        return ((StoreItem_Gog)MonoSingleton<CarcaStoreDataManager>.Instance.GetStoreItemContainingExpansion(aVersion)).productID;
    }

    [Fact]
    public void ShopListsTheCatalogueAndBuyOnlyOpensTheStorePage()
    {
        // The server is needed here for the connectivity check the shop waits on below; Start
        // creates the web half and the game server only once per run.
        ServerHost.Start();
        using (GameHost vGame = GameHost.Start())
        {
            // Gives the program up to 30 seconds of frames; the result is not checked, so a shop
            // that never connects shows up in the assertions below instead.
            ServerHost.Until(vGame, () => MonoSingleton<ConnectivityManager>.Instance.HasConnectivity);
            vGame.Run("call MainMenuScreen.OnShopClick");
            Assert.StartsWith("screens: ShopScreen", vGame.Screens());
            // The listing joins the items' texts with " | " in the order the scroll list holds
            // them.
            Assert.Equal("show ShopScreen/m_ScollList: The Abbot | The River | Inns and Cathedrals | Traders and Builders | The Princess and the Dragon | Winter",
                vGame.Run("show ShopScreen/m_ScollList"));
            // Every shop item must have a sprite on its first child Image and must not be animated
            // as bought, since nothing is owned yet.
            foreach (ShopItem vItem in UnityEngine.Object.FindObjectsOfType<ShopItem>())
            {
                Assert.NotNull(vItem.GetComponentInChildren<UnityEngine.UI.Image>().sprite);
                Assert.False(vItem.GetComponent<Animator>().GetBool("ExpansionBought"));
            }
            // The shop's details end with the first item, the Abbot, and its Buy label while it is
            // not owned.
            Assert.EndsWith("The Abbot | An abbot for monasteries and gardens, taken back when you like. | Buy", vGame.Run("show ShopScreen"));

            TextWriter vConsole = Console.Out;
            StringWriter vPrinted = new StringWriter();
            // The program reports the page it would open by printing to the console, so output is
            // captured here to read that line; the finally restores the console even when a
            // command throws.
            Console.SetOut(vPrinted);
            try
            {
                vGame.Run("call ShopScreen.OnBuyClick");
                ServerHost.Until(vGame, () => vPrinted.ToString().Contains("OpenURL"));
            }
            finally
            {
                Console.SetOut(vConsole);
            }
            Assert.Contains("OpenURL: http://127.0.0.1/store/abbot", vPrinted.ToString());
            // Opening the store page alone must leave the Abbot unowned.
            Assert.False(IsOwned(EGameVersion.Abbot));

            // The tutorial declined leaves the shop usable; its rules open over it, and back from them the shop still goes back to the menu.
            vGame.Run("call ShopScreen.OnClickTuto");
            // Cancel declines the tutorial offer, which leaves the shop on screen.
            vGame.Run("click GenericPopup/Btn_Cancel");
            vGame.Run("call ShopScreen.OnRulesClick");
            // The rules screen is listed first because it opens on top of the shop.
            Assert.Equal("screens: RulesScreen, ShopScreen, BackGround", vGame.Screens());
            vGame.Run("call RulesScreen.OnBackButtonTriggered");
            Assert.Equal("screens: ShopScreen, BackGround", vGame.Screens());
            vGame.Run("call ShopScreen.OnBackClick");
            Assert.StartsWith("screens: MainMenuScreen", vGame.Screens());
        }
    }

    /// <summary>
    /// The expansion info popup goes away when its rules or its buy button take its place.
    /// </summary>
    [Fact]
    public void TheExpansionInfoPopupGivesWayToItsRulesAndToTheShop()
    {
        using (GameHost vGame = GameHost.Start())
        {
            // Child 1 of the expansion parent is the River, as the locking test's listing
            // confirms.
            const string RIVER_INFO = "call ExpansionSelectionScreen/m_ClassicExpansionParent/1.OnInfoClick true";
            vGame.Run("call MainMenuScreen.OnLocalClick");
            vGame.Run("call PlayerSelectionScreen.OnNextClick");
            vGame.Run(RIVER_INFO);
            vGame.Run("call ExpansionInformationPopup.OnRulesClick");
            vGame.Run("call RulesScreen.OnBackButtonTriggered");
            Assert.Equal("screens: ExpansionSelectionScreen", vGame.Screens());
            vGame.Run(RIVER_INFO);
            vGame.Run("call ExpansionInformationPopup.OnBuyClick");
            Assert.Equal("screens: ShopScreen, BackGround", vGame.Screens());
        }
    }

    [Fact]
    public void ALockedExpansionIsRefusedUntilATestMarksItsDlcInstalled()
    {
        using (GameHost vGame = GameHost.Start())
        {
            const string RIVER = "ExpansionSelectionScreen/m_ClassicExpansionParent/1";
            CarcGameInfo vGameInfo = MonoSingleton<GameManager>.Instance.GameInfo;
            vGame.Run("call MainMenuScreen.OnLocalClick");
            vGame.Run("call PlayerSelectionScreen.OnNextClick");
            Assert.Equal("show " + RIVER + ": The River", vGame.Run("show " + RIVER));
            vGame.Run("call " + RIVER + ".SetSelectClick true");
            // The select click is refused while the River is not owned, so its flag stays clear.
            Assert.False(vGameInfo.GameVersions.HasFlag((int)EGameVersion.River));

            try
            {
                vGame.MarkOwned(EGameVersion.River);
                vGame.Run("call ExpansionSelectionScreen.OnNextClick");
                vGame.Run("call GameplayOptionsScreen.OnNextClick");
                // Goes back from the overview to the selection screen so the River can be selected
                // again, now that it is owned.
                vGame.Run("call GameOverviewScreen.OnExpansionSelectionClick");
                vGame.Run("call " + RIVER + ".SetSelectClick true");
                Assert.True(vGameInfo.GameVersions.HasFlag((int)EGameVersion.River));
                vGame.Run("call ExpansionSelectionScreen.OnNextClick");
                vGame.Run("call GameplayOptionsScreen.OnNextClick");
                vGame.Run("call GameOverviewScreen.OnGoClick");
                Assert.NotNull(MonoSingleton<GameManager>.Instance.Game);
                // The River flag must survive the start of the game.
                Assert.True(vGameInfo.GameVersions.HasFlag((int)EGameVersion.River));
            }
            finally
            {
                GalaxyInstance.Apps().SetDlcInstalledForTest(ProductOf(EGameVersion.River), false);
            }
        }
    }

    [Fact]
    public void EachExpansionIsLockedUntilItsProductIsOwned()
    {
        using (GameHost vGame = GameHost.Start())
        {
            CarcGameInfo vGameInfo = MonoSingleton<GameManager>.Instance.GameInfo;
            foreach (EGameVersion vVersion in Enum.GetValues(typeof(EGameVersion)))
            {
                // Classic and Last are skipped; each other version must be unowned, and
                // AddExpansion must refuse it.
                if (vVersion != EGameVersion.Classic && vVersion != EGameVersion.Last)
                {
                    Assert.False(IsOwned(MonoSingleton<CarcaStoreDataManager>.Instance.GetStoreItemContainingExpansion(vVersion).Item));
                    vGameInfo.AddExpansion(vVersion);
                    Assert.False(vGameInfo.GameVersions.HasFlag((int)vVersion));
                }
            }

            // Both come from one product, so owning Winter must unlock Gingerbread while River
            // stays locked.
            Assert.Equal(ProductOf(EGameVersion.Winter), ProductOf(EGameVersion.Gingerbread));
            try
            {
                vGame.MarkOwned(EGameVersion.Winter);
                vGameInfo.AddExpansion(EGameVersion.Gingerbread);
                vGameInfo.AddExpansion(EGameVersion.River);
                Assert.True(vGameInfo.GameVersions.HasFlag((int)EGameVersion.Gingerbread));
                Assert.False(vGameInfo.GameVersions.HasFlag((int)EGameVersion.River));
            }
            finally
            {
                GalaxyInstance.Apps().SetDlcInstalledForTest(ProductOf(EGameVersion.Winter), false);
            }
        }
    }
}
