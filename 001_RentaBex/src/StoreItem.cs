/*
 * Serializable store entries: shared title, description, image and availability flags, plus the
 * expansions the item grants, with subclasses adding product identifiers for the mobile stores,
 * Steam, Epic and GOG.
 */
using System.Collections.Generic;
using InAppPurchase;
using UnityEngine;
using UnityEngine.Purchasing;

[System.Serializable]
public class StoreItem
{
    // General
    [Header("General")]
    public string TitleKey;
    public string DescKey;
    public Sprite Img;
    public bool CanBePurchased;
    public bool CanBeBorrowed = true;
    public bool VisibleOnStore; // Is visible on store
    public bool GiveWithDOWAccount;

    // Datas
    public List<EGameVersion> Expansions;
    /// <summary>
    /// Requires at least one entry in Expansions; the first listed expansion stands for the whole
    /// item.
    /// </summary>
    public EGameVersion Item { get { return Expansions[0]; } }
}

[System.Serializable]
public class StoreItem_Mobile : StoreItem
{
    // Mobile specifics
    [Header("Mobile")]
    public EIAP_Unified_Mobile Product_Name_Unified;
    public EIAP_IOS_Mobile Product_Name_IOS;
    public EIAP_Android_Mobile Product_Name_Android;

    /// <summary>
    /// Defaults to Consumable unless it is changed in the inspector.
    /// </summary>
    public ProductType Product_Type = ProductType.Consumable;
}

[System.Serializable]
public class StoreItem_Steam : StoreItem
{
    public EIAP_SteamAppID Steam_AppID;
    public EIAP_SteamPackageID Steam_PackageID;
    public string Steam_Key;
}

[System.Serializable]
public class StoreItem_Epic : StoreItem
{
    public string entitlementID;
    public string offerID;
}

[System.Serializable]
public class StoreItem_Gog : StoreItem
{
    public ulong productID;
    public string urlSlug;
}
