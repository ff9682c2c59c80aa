/*
 * Matches GOG Galaxy DLC ownership against the saved purchase data, and sends purchases to the GOG
 * store page. Init starts WaitAllManagerIsReady, which, after the base wait, subscribes to the
 * user-connected event, records each installed DLC as bought through InitStoreGogSaveGame, and
 * only then sets _isInitialized. UpdateOwnership runs whenever the application regains focus; it
 * rechecks only items not yet bought and passes newly installed ones through UnlockContent to
 * GameManager. Every Galaxy query goes through IsDlcInstalled, which answers false when Galaxy is
 * not initialized or the query throws.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Galaxy.Api;

public class CarcaStore_GogManager : MonoSingleton<CarcaStore_GogManager>
{
  /// <summary>
  /// Set only at the end of WaitAllManagerIsReady; until then UpdateOwnership returns at once, so
  /// focus events during startup run no ownership checks before the save data has been seeded.
  /// </summary>
  private bool _isInitialized;

  protected override void Init()
  {
    StartCoroutine(WaitAllManagerIsReady());
  }

  protected override void OnDestroy()
  {
    base.OnDestroy();
  }

  protected override IEnumerator WaitAllManagerIsReady()
  {
    yield return base.WaitAllManagerIsReady();

    MonoSingleton<GenericEventManager>.Instance.AddListener(EGlobalEvent.OnUserIsConnected, OnUserIsConnected);

    InitStoreGogSaveGame();

    _isInitialized = true;
  }

  private void InitStoreGogSaveGame()
  {
    List<StoreItem> store_items = MonoSingleton<CarcaStoreDataManager>.Instance.StoreItems;

    for (int i = 0; i < store_items.Count; ++i)
    {
      if (ApplicationManager.useDebugLog)
      {
        Debug.Log("CarcaStore_GogStore::InitStoreGogSaveGame " + store_items[i].Item + " is buy:" + MonoSingleton<IglooSaveGameManager>.Instance.DataIAPStore.IsBuy(store_items[i].Item));
      }

      // Maps each cached item back to its GOG entry to get the Galaxy product ID, which relies on
      // StoreItems being built from the GOG list.
      StoreItem_Gog gog_item = MonoSingleton<CarcaStoreDataManager>.Instance.GetItemGog(store_items[i].Item);

      if (IsDlcInstalled(gog_item.productID))
      {
        if (ApplicationManager.useDebugLog)
        {
          Debug.Log("CarcaStore_GogStore::InitStoreGogSaveGame " + store_items[i].Item + " installed");
        }

        // An installed DLC goes straight into the save data through BuyItem, skipping the
        // GameManager unlock path that UpdateOwnership uses.
        MonoSingleton<IglooSaveGameManager>.Instance.DataIAPStore.BuyItem(store_items[i].Item);
      }
      else
      {
        if (ApplicationManager.useDebugLog)
        {
          Debug.Log("CarcaStore_GogStore::InitStoreGogSaveGame " + store_items[i].Item + " not installed");
        }
      }
    }
  }

  /// <summary>
  /// Returns false in three cases: Galaxy is not initialized, the DLC is not installed, or the
  /// query throws GalaxyInstance.Error; callers cannot tell a failed check from a missing DLC.
  /// </summary>
  public bool IsDlcInstalled(ulong productID)
  {
    if (!GogGalaxyManager.IsInitialized())
    {
      if (ApplicationManager.useDebugLog)
      {
        Debug.LogWarning(
          "Could not check is DLC " + productID + " installed for reason : GogGalaxyManager not initialized.");
      }

      return false;
    }

    bool result = false;

    if (ApplicationManager.useDebugLog)
    {
      Debug.Log("Checking is DLC " + productID + " installed");
    }

    try
    {
      result = GalaxyInstance.Apps().IsDlcInstalled(productID);

      if (ApplicationManager.useDebugLog)
      {
        Debug.Log("DLC " + productID + " installed " + result);
      }
    }
    catch (GalaxyInstance.Error exception)
    {
      if (ApplicationManager.useDebugLog)
      {
        Debug.LogWarning("Could not check is DLC " + productID + " installed for reason : " + exception);
      }
    }

    return result;
  }

  /// <summary>
  /// Grants content only when AsmodeeManager2 reports a login; each item flagged GiveWithDOWAccount
  /// goes to BuyNewContentSucess with false as the second argument, where the unlock paths pass
  /// true.
  /// </summary>
  public void CheckDefaultUnlock()
  {
    if (ApplicationManager.useDebugLog)
    {
      Debug.Log("CarcaStore_GogSotreManager::CheckDefaultUnlock");
    }

    if (MonoSingleton<AsmodeeManager2>.Instance.IsLoggedIn)
    {
      for (int nItemIdx = 0;
        nItemIdx < MonoSingleton<CarcaStoreDataManager>.Instance.StoreItems.Count;
        ++nItemIdx)
      {
        if (MonoSingleton<CarcaStoreDataManager>.Instance.StoreItems[nItemIdx].GiveWithDOWAccount)
        {
          if (ApplicationManager.useDebugLog)
          {
            Debug.Log("CarcaStore_GogSotreManager::CheckDefaultUnlock unlock " + MonoSingleton<CarcaStoreDataManager>.Instance.StoreItems[nItemIdx].Item);
          }

          MonoSingleton<GameManager>.Instance.BuyNewContentSucess(
            MonoSingleton<CarcaStoreDataManager>.Instance.StoreItems[nItemIdx].Item, false);
        }
      }
    }
  }

  /// <summary>
  /// Returns true once the store page URL is opened, not when a purchase completes; ownership is
  /// picked up later by UpdateOwnership when focus returns, while hidden or unknown items report
  /// failure through NoUnlockContent.
  /// </summary>
  public bool BuyProduct(EGameVersion aItem)
  {
    if (ApplicationManager.useDebugLog)
    {
      Debug.Log("CarcaStore_GogSotreManager::BuyProduct " + aItem);
    }

    if (MonoSingleton<CarcaStoreDataManager>.Instance.IsVisibleOnStore(aItem))
    {
      StoreItem_Gog gog_item = MonoSingleton<CarcaStoreDataManager>.Instance.GetItemGog(aItem);

      if (gog_item == null)
      {
        Debug.LogError("CarcaStore_GogSotreManager::BuyProduct item " + aItem + " not found");
        return false;
      }

      if (ApplicationManager.useDebugLog)
      {
        Debug.Log("CarcaStore_GogSotreManager::BuyProduct:DeepLink");
      }

      Application.OpenURL(GogGalaxyManager.Instance.GetStoreProductURL(gog_item.urlSlug));

      return true;
    }

    NoUnlockContent(aItem);

    return false;
  }

  protected void UnlockContent(EGameVersion aItem)
  {
    if (ApplicationManager.useDebugLog)
    {
      Debug.Log("CarcaStore_GogStoreManager::UnlockContent " + aItem);
    }

    MonoSingleton<GameManager>.Instance.BuyNewContentSucess(aItem, true);
  }

  protected void NoUnlockContent(EGameVersion aItem)
  {
    if (ApplicationManager.useDebugLog)
    {
      Debug.Log("CarcaStore_GogStoreManager::UnlockContent " + aItem);
    }

    MonoSingleton<GameManager>.Instance.BuyNewContentFail(aItem, true);
  }

  /// <summary>
  /// Coming back to the game, for example after the store page that BuyProduct opened, triggers a
  /// fresh ownership check; losing focus is ignored.
  /// </summary>
  private void OnApplicationFocus(bool hasFocus)
  {
    if (!hasFocus)
    {
      return;
    }

    UpdateOwnership();
  }

  public void UpdateOwnership()
  {
    if (!_isInitialized)
    {
      return;
    }

    List<StoreItem> nStoreItems = MonoSingleton<CarcaStoreDataManager>.Instance.StoreItems;

    for (int nItemIdx = 0; nItemIdx < nStoreItems.Count; ++nItemIdx)
    {
      // Skipping items already marked bought avoids repeat Galaxy queries and repeat unlock calls
      // for content the save data already holds.
      if (MonoSingleton<IglooSaveGameManager>.Instance.DataIAPStore.IsBuy(nStoreItems[nItemIdx].Item))
      {
        continue;
      }

      StoreItem_Gog gog_item = MonoSingleton<CarcaStoreDataManager>.Instance.GetItemGog(nStoreItems[nItemIdx].Item);

      if (IsDlcInstalled(gog_item.productID))
      {
        UnlockContent(nStoreItems[nItemIdx].Item);
      }
    }
  }

  /// <summary>
  /// Unlocks each account-reward version not yet bought, through the same UnlockContent path that
  /// focus-driven ownership checks use.
  /// </summary>
  private void OnUserIsConnected()
  {
    for (int nItemIdx = 0; nItemIdx < MonoSingleton<CarcaStoreDataManager>.Instance.IsUnlockWithAccount.Count; ++nItemIdx)
    {
      if (!MonoSingleton<IglooSaveGameManager>.Instance.DataIAPStore.IsBuy(MonoSingleton<CarcaStoreDataManager>.Instance.IsUnlockWithAccount[nItemIdx]))
      {
        UnlockContent(MonoSingleton<CarcaStoreDataManager>.Instance.IsUnlockWithAccount[nItemIdx]);
      }
    }
  }
}
