using System;
using UnityEngine;

using TMPro;
using UnityEngine.UI;

public class ShopItem : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI m_Title;

    [SerializeField] private Image m_Image;

    private bool m_ItemInit = false;
    private Animator m_Animator;
    private EGameVersion m_GameExpansion;
    private Action<EGameVersion> m_CallBackSelecteItem;

    public EGameVersion GameExpansion { get { return m_GameExpansion; } }

    #region Callbacks Procedures
    public void OnDestroy()
    {
        if (ApplicationManager.useDebugLog)
        {
            Debug.Log("ShopItem::OnDestroy ");
        }

        m_Image = null;
        m_Animator = null;
        m_CallBackSelecteItem = null;
    }
    #endregion

    #region Public Methods
    public void SetInfos(StoreItem aStoreItem, Action<EGameVersion> aSelectItem)
    {
        if (ApplicationManager.useDebugLog)
        {
            Debug.Log("ShopItem::SetInfos " + aStoreItem.ToString());
        }

        m_Animator = GetComponentInChildren<Animator>();
        if (m_Animator == null)
        {
            Debug.LogError("ShopItem::UpdateStatus Animator is Null !!");
        }

        m_GameExpansion = aStoreItem.Item;
        m_Title.text = LocalizationUtil.LocalizeString(ELocalizationSection.UI_HUD, aStoreItem.TitleKey);
        m_Image.sprite = aStoreItem.Img;
        m_CallBackSelecteItem += aSelectItem;

#if UNITY_STANDALONE_OSX
#elif UNITY_STANDALONE_WIN
        SetInfos_Steam();
#elif UNITY_ANDROID || UNITY_IOS
        SetInfos_Mobile();
#elif UNITY_EPIC_IAP
        SetInfos_Epic();
#elif UNITY_GOG_IAP
        SetInfos_Gog();
#endif
        UpdateStatus();
    }

    void SetInfos_Mobile()
    {
        m_ItemInit = true;
    }

    void SetInfos_Steam()
    {
        m_ItemInit = true;
    }

    void SetInfos_Epic()
    {
        m_ItemInit = true;
    }

    void SetInfos_Gog()
    {
        m_ItemInit = true;
    }
    #endregion

    #region Events Procedures
    public void OnSelectItemClick()
    {
        if (ApplicationManager.useDebugLog)
        {
            Debug.Log("ShopItem::OnSelectItemClick " + m_GameExpansion.ToString());
        }

        if (m_ItemInit)
        {
            m_CallBackSelecteItem.SafeInvoke(m_GameExpansion);
        }

        if (m_Animator != null)
        {
            m_Animator.SetBool("SelectedInfos", true);
        }
        else
        {
            if (ApplicationManager.useDebugLog)
            {
                Debug.LogError("ShopItem::UpdateStatus Animator is Null !!");
            }
        }
    }

    public void OnClickOtherItem()
    {
        if (m_Animator != null)
        {
            m_Animator.SetBool("SelectedInfos", false);
        }
        else
        {
            if (ApplicationManager.useDebugLog)
            {
                Debug.LogError("ShopItem::UpdateStatus Animator is Null !!");
            }
        }
    }

    public void UpdateStatus()
    {
        if (ApplicationManager.useDebugLog) { Debug.Log("ShopItem::UpdateStatus "); }

        if (m_Animator != null)
        {
            if (IglooSaveGameManager.Instance.DataIAPStore.IsBuy(m_GameExpansion))
            {
                m_Animator.SetTrigger("ExpansionBought");
            }
        }
        else
        {
            if (ApplicationManager.useDebugLog)
            {
                Debug.LogError("ShopItem::UpdateStatus Animator is Null !!");
            }
        }
    }
    #endregion
}
