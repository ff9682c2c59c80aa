/*
 * Runs mobile in-app purchases through Unity IAP by overriding InAppPurchase.InAppStore hooks.
 * InitializeStoreProducts registers each visible store item under its unified name, with
 * GooglePlay and AppleAppStore IDs, and LaunchStore turns on receipt validation. The unlock hooks
 * turn a product id back into an EGameVersion through CarcaStoreDataManager.GetItemName, then
 * report success or failure to GameManager. After the base readiness wait and two end-of-frame
 * yields, it subscribes to the user-connected event and grants account rewards through
 * CheckDefaultUnlock.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;

public class CarcaStore_MobileManager : InAppPurchase.InAppStore
{
    /// <summary>
    /// Package description keyed by unified product ID; because it is a struct, each lookup hands
    /// back a copy.
    /// </summary>
    public struct SPackageInfo
    {
        public string               mShopItemTemplateId;
        public int                  mCost;
        public bool                 mIsAvailableForPurchase;
        public int                  mQuantity;
        public string               mUnifiedProductID;
    };

    /// <summary>
    /// Keyed by unified product ID and read by GetPackageInfoFromUnifiedProductID.
    /// </summary>
    private Dictionary<string, SPackageInfo>                    mPackagesDict = new Dictionary<string, SPackageInfo>();

    protected override IEnumerator WaitAllManagerIsReady()
    {
        yield return base.WaitAllManagerIsReady();

        // These two waits delay listener registration and CheckDefaultUnlock by two more frames
        // after the base readiness wait.
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();

        MonoSingleton<GenericEventManager>.Instance.AddListener(EGlobalEvent.OnUserIsConnected, OnUserIsConnected);

        CheckDefaultUnlock();
    }

    /// <summary>
    /// Copies the matching package into aPackage and returns true; on a missing key it returns
    /// false and leaves aPackage as the caller passed it, since ref does not force assignment.
    /// </summary>
    public bool GetPackageInfoFromUnifiedProductID(string aUnifiedProductID, ref SPackageInfo aPackage)
    {
        if (ApplicationManager.useDebugLog)
        {
            InAppLog("CarcaStore_Mobile::GetPackageInfoFromUnifiedProductID " + aUnifiedProductID);
        }

        if (mPackagesDict.ContainsKey(aUnifiedProductID))
        {
            aPackage = mPackagesDict[aUnifiedProductID];

            return true;
        }

        return false;
    }

    protected override void InitializeStoreProducts()
    {
        if (ApplicationManager.useDebugLog)
        {
            InAppLog("CarcaStore_Mobile::InitializeStoreProducts ");
        }

        // Products are added only while the store is not ready, so a call after initialization
        // registers nothing.
        if (!IsReady)
        {
            for (int nItemIdx = 0;
                nItemIdx < MonoSingleton<CarcaStoreDataManager>.Instance.StoreItems.Count;
                ++nItemIdx)
            {
                // Hidden items are never registered with the purchasing system, so no store
                // product exists for them.
                if (MonoSingleton<CarcaStoreDataManager>.Instance.StoreItems[nItemIdx].VisibleOnStore == false)
                {
                    continue;
                }

                StoreItem_Mobile mobile_store_item =
                    (StoreItem_Mobile) MonoSingleton<CarcaStoreDataManager>.Instance.StoreItems[nItemIdx];

                // The unified enum name becomes the product id; the unlock hooks parse that id
                // back case-insensitively, so the two must stay in step.
                string productUnifiedName = mobile_store_item.Product_Name_Unified.ToString();

                ProductType productType = mobile_store_item.Product_Type;

                IDs tStoreIDs = new IDs();

                // Per-store IDs let one unified product stand for different Google Play and App
                // Store identifiers while purchases still resolve to that single unified id.
                tStoreIDs.Add(mobile_store_item.Product_Name_Android.ToString(), "GooglePlay");
                tStoreIDs.Add(mobile_store_item.Product_Name_IOS.ToString(), "AppleAppStore");

                AddProduct(productUnifiedName, productType, tStoreIDs);
            }
        }
    }

    protected override void LaunchStore()
    {
        if (ApplicationManager.useDebugLog)
        {
            InAppLog("CarcaStore_Mobile::LaunchStore ");
        }

        ActivateReceiptValidation(true);
    }

    protected override void UnlockContent(UnityEngine.Purchasing.Product aProduct, bool aNeedDisplay)
    {
        if (ApplicationManager.useDebugLog)
        {
            InAppLog("CarcaStore_Mobile::UnlockContent = " + aProduct.definition.id);
        }

        // Enum.Parse with ignoreCase true throws if the product id names no EIAP_Unified_Mobile
        // value; a valid name with no mobile entry falls to GetItemName's Classic fallback.
        EGameVersion gameVersion =
            MonoSingleton<CarcaStoreDataManager>.Instance.GetItemName(
                (EIAP_Unified_Mobile) Enum.Parse(typeof(EIAP_Unified_Mobile), aProduct.definition.id, true));

        MonoSingleton<GameManager>.Instance.BuyNewContentSucess(gameVersion, aNeedDisplay);
    }

    protected override void NoUnlockContent(UnityEngine.Purchasing.Product aProduct)
    {
        if (ApplicationManager.useDebugLog)
        {
            InAppLog("CarcaStore_Mobile::NoUnlockContent = " + aProduct.definition.id);
        }

        EGameVersion gameVersion =
            MonoSingleton<CarcaStoreDataManager>.Instance.GetItemName(
                (EIAP_Unified_Mobile) Enum.Parse(typeof(EIAP_Unified_Mobile), aProduct.definition.id, true));

        // Failures always pass true as the display flag, whereas success passes on the caller's
        // aNeedDisplay.
        MonoSingleton<GameManager>.Instance.BuyNewContentFail(gameVersion, true);
    }

    private void LoadCMSPackages()
    {

    }

    private void LoadPackages(List<UnityEngine.Object> tItemList)
    {

    }

    /// <summary>
    /// Unlike the GOG check of IsLoggedIn, this needs AsmodeeManager2 to exist and have an
    /// OnlineAccount; checking IsInstantiated first means a missing manager just skips the unlock.
    /// </summary>
    public override void CheckDefaultUnlock()
    {
        if (ApplicationManager.useDebugLog)
        {
            InAppLog("CarcaStore_Mobile::CheckDefaultUnlock");
        }

        if (MonoSingleton<AsmodeeManager2>.IsInstantiated
            && MonoSingleton<AsmodeeManager2>.Instance.OnlineAccount != null)
        {
            for (int nItemIdx = 0;
                nItemIdx < MonoSingleton<CarcaStoreDataManager>.Instance.StoreItems.Count;
                ++nItemIdx)
            {
                if (MonoSingleton<CarcaStoreDataManager>.Instance.StoreItems[nItemIdx].GiveWithDOWAccount)
                {
                    if (ApplicationManager.useDebugLog)
                    {
                        InAppLog("CarcaStore_Mobile::CheckDefaultUnlock unlock " + MonoSingleton<CarcaStoreDataManager>.Instance.StoreItems[nItemIdx].Item);
                    }

                    MonoSingleton<GameManager>.Instance.BuyNewContentSucess(
                        MonoSingleton<CarcaStoreDataManager>.Instance.StoreItems[nItemIdx].Item, false);
                }
            }
        }
    }

    /// <summary>
    /// For each account-reward version not yet bought, finds the mobile item containing it, turns
    /// its unified name into a Unity IAP Product through GetProductFromUnifiedID, and runs the
    /// normal UnlockContent path with display requested.
    /// </summary>
    private void OnUserIsConnected()
    {
        for (int nItemIdx = 0; nItemIdx < MonoSingleton<CarcaStoreDataManager>.Instance.IsUnlockWithAccount.Count; ++nItemIdx)
        {
            if (!MonoSingleton<IglooSaveGameManager>.Instance.DataIAPStore.IsBuy(MonoSingleton<CarcaStoreDataManager>.Instance.IsUnlockWithAccount[nItemIdx]))
            {
                UnlockContent(GetProductFromUnifiedID(MonoSingleton<CarcaStoreDataManager>.Instance.GetItemMobile(MonoSingleton<CarcaStoreDataManager>.Instance.IsUnlockWithAccount[nItemIdx]).Product_Name_Unified.ToString()), true);
            }
        }
    }
}
