/*
 * Holds the store catalog set in the Inspector for each platform, and answers lookups by game
 * version, by expansion or by unified mobile product name. Init builds m_StoreItems from
 * GogStoreItems, and the StoreItems getter rebuilds it whenever it is empty, so the GOG and mobile
 * managers iterate that cached list. The item, expansion and visibility lookups scan
 * GogStoreItems, and the platform getters cast whatever StoreItem those lookups return.
 * GetItemName is the one lookup that scans MobileStoreItems, mapping a unified product name back
 * to its EGameVersion.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;

public class CarcaStoreDataManager : MonoSingleton<CarcaStoreDataManager>
{
  [Header("_DEFAULT____________________________________________________________________________________________")]
  [Tooltip("selected by default on shop")]
  public EGameVersion DefaultMobileItem;

  [Header("_FORCE  EXPANSION UNLOCK______________________________________________________________________________")]
  public bool UseForceExpansionUnlock;
  public List<EGameVersion> ForceExpansionUnlock;

  [Header("_UNLOCK____________________________________________________________________________________________")]
  public List<EGameVersion> IsUnlockWithAccount;

  [Header("_MOBILE____________________________________________________________________________________________")]
  [SerializeField]
  private List<StoreItem_Mobile> MobileStoreItems;

  [Header("_STEAM____________________________________________________________________________________________")]
  [SerializeField]
  private List<StoreItem_Steam> SteamStoreItems;

  [Header("_EPIC____________________________________________________________________________________________")]
  [SerializeField]
  private List<StoreItem_Epic> EpicStoreItems;

  [Header("_GOG____________________________________________________________________________________________")]
  [SerializeField]
  private List<StoreItem_Gog> GogStoreItems;

  /// <summary>
  /// Cache that the shared StoreItems property exposes; it is filled from GogStoreItems and emptied
  /// in OnDestroy.
  /// </summary>
  private List<StoreItem> m_StoreItems;
  public List<StoreItem> StoreItems
  {
    get
    {
      // An empty cache counts as unbuilt, so an empty GOG list means a rebuild attempt on every
      // read; Init must run first, since m_StoreItems is null until then.
      if (m_StoreItems.Count <= 0)
      {
        InitCacheStoreItems();
      }

      return m_StoreItems;
    }
  }

  protected override void Init()
  {
    m_StoreItems = new List<StoreItem>();

    InitCacheStoreItems();
  }

  protected override void OnDestroy()
  {
    base.OnDestroy();

    m_StoreItems.Clear();
  }

  protected override IEnumerator WaitAllManagerIsReady()
  {
    yield return base.WaitAllManagerIsReady();
  }

  private void InitCacheStoreItems()
  {
    if (m_StoreItems == null)
    {
      m_StoreItems = new List<StoreItem>();
    }

    // Fills only an empty cache, so repeated calls never add duplicate entries.
    if (m_StoreItems.Count <= 0)
    {
      for (int nItemIdx = 0; nItemIdx < GogStoreItems.Count; ++nItemIdx)
      {
        m_StoreItems.Add(GogStoreItems[nItemIdx]);
      }
    }
  }

  /// <summary>
  /// Linear scan that returns the first GOG entry whose Item matches; with no match it logs an
  /// error and returns null, so callers must null-check.
  /// </summary>
  public StoreItem GetStoreItem(EGameVersion aItem)
  {
    for (int nStoreItemIdx = 0; nStoreItemIdx < GogStoreItems.Count; ++nStoreItemIdx)
    {
      if (GogStoreItems[nStoreItemIdx].Item == aItem)
      {
        return GogStoreItems[nStoreItemIdx];
      }
    }

    Debug.LogError("StoreConfiguration::GetStoreItem no found Store Item " + aItem.ToString());

    return null;
  }

  /// <summary>
  /// List.Find returns the first GOG entry whose Expansions contain the version, or null if none
  /// does; an expansion listed by two items resolves to the earlier one.
  /// </summary>
  public StoreItem GetStoreItemContainingExpansion(EGameVersion aExpansion)
  {
    var storeItem = GogStoreItems.Find(i => i.Expansions.Exists(e => e == aExpansion));

    return storeItem;
  }

  public StoreItem_Mobile GetItemMobile(EGameVersion aItem)
  {
    // Goes through the expansion lookup, so the result is the item whose Expansions list contains
    // aItem, not one whose Item equals it.
    return (StoreItem_Mobile)GetStoreItemContainingExpansion(aItem);
  }

  public StoreItem_Steam GetItemSteam(EGameVersion aItem)
  {
    // Reuses the GOG-backed lookup and casts its result; a null result casts to null.
    return (StoreItem_Steam)GetStoreItem(aItem);
  }

  public StoreItem_Epic GetItemEpic(EGameVersion aItem)
  {
    return (StoreItem_Epic)GetStoreItem(aItem);
  }

  public StoreItem_Gog GetItemGog(EGameVersion aItem)
  {
    return (StoreItem_Gog)GetStoreItem(aItem);
  }

  public StoreItem_Mobile GetItemContainingExpansionMobile(EGameVersion aExpansion)
  {
    return (StoreItem_Mobile)GetStoreItemContainingExpansion(aExpansion);
  }

  public StoreItem_Steam GetItemContainingExpansionSteam(EGameVersion aExpansion)
  {
    return (StoreItem_Steam)GetStoreItemContainingExpansion(aExpansion);
  }

  public StoreItem_Gog GetItemContainingExpansionGog(EGameVersion aExpansion)
  {
    return (StoreItem_Gog)GetStoreItemContainingExpansion(aExpansion);
  }

  public string GetPriceCurrencyCode()
  {
    return string.Empty;
  }

  /// <summary>
  /// Maps a unified mobile product name to its game version through MobileStoreItems; with no match
  /// it logs an error and falls back to EGameVersion.Classic instead of failing.
  /// </summary>
  public EGameVersion GetItemName(EIAP_Unified_Mobile aUnifiedName)
  {
    for (int nStoreItemIdx = 0; nStoreItemIdx < MobileStoreItems.Count; ++nStoreItemIdx)
    {
      if (MobileStoreItems[nStoreItemIdx].Product_Name_Unified == aUnifiedName)
      {
        return MobileStoreItems[nStoreItemIdx].Item;
      }
    }

    Debug.LogError("StoreConfiguration::GetItemName no found Item name " + aUnifiedName.ToString());

    return EGameVersion.Classic;
  }

  /// <summary>
  /// Returns false both for a hidden item and for one missing from the GOG list, so BuyProduct
  /// treats an unknown version as not purchasable.
  /// </summary>
  public bool IsVisibleOnStore(EGameVersion aItem)
  {
    for (int nStoreItemIdx = 0; nStoreItemIdx < GogStoreItems.Count; ++nStoreItemIdx)
    {
      if (GogStoreItems[nStoreItemIdx].Item == aItem)
      {
        return GogStoreItems[nStoreItemIdx].VisibleOnStore;
      }
    }

    return false;
  }

  public bool IsExpansionVisibleOnStore(EGameVersion aItem)
  {
    return GetStoreItemContainingExpansion(aItem).VisibleOnStore;
  }
}
