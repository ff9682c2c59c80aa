/*
 * Shows the legal pages as three tabs: credits, terms of use and privacy policy. On Start it
 * selects the credits tab and fills the credits scroll list with pooled text entries, one per item
 * of the CreditsDataHandler list. Each entry's prefab is chosen by its type. The pooled objects
 * are tracked in m_CreditObjects and handed back to the pool when the screen is destroyed. Tab
 * clicks are reported to analytics, then SetTab switches the visible panel and the tab highlight.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TMPro;

public class LegalScreen : allalor.screenmanager.BaseScreen
{
    /// <summary>
    /// The values double as indices into m_Animators. Count is a sentinel and not a real tab.
    /// </summary>
    private enum ELegalTab : int
    {
        Credit,
        TermOfUse,
        PrivacyPolicy,
        Count
    }

    [SerializeField]
    private GameObject m_CreditsTab;

    [SerializeField]
    private GameObject m_CreditScrollContent;

    [SerializeField]
    private GameObject m_TermsOfUseTab;
    [SerializeField]
    private GameObject m_PrivacyTab;
    [SerializeField]
    private CreditsDataHandler m_CreditsData;

    public ELocalizationSection m_Section;

    /// <summary>
    /// Tab button animators, ordered like ELegalTab: 0 credits, 1 terms of use, 2 privacy policy.
    /// </summary>
    public Animator[] m_Animators;

    /// <summary>
    /// Starting at the Count sentinel means the first SetTab call from Start is never skipped as a
    /// repeat.
    /// </summary>
    private ELegalTab m_CurTab = ELegalTab.Count;

    /// <summary>
    /// Every pooled credit object taken in SetData, so OnDestroy can give each one back.
    /// </summary>
    private List<GameObject> m_CreditObjects = new List<GameObject>();

    void Start()
    {
        SetTab(ELegalTab.Credit);

        SetData();
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        for(int i = 0; i < m_CreditObjects.Count; ++i)
        {
            // Unity's null check also catches objects that have already been destroyed, so those
            // are not handed to the pool.
            if (m_CreditObjects[i] != null)
            {
                MonoSingleton<GameManager>.Instance.PoolCreatorMenu.ReturnObject(m_CreditObjects[i]);
            }
        }

        m_CreditObjects.Clear();
        m_CreditObjects = null;
    }

    private void SetData()
    {
        List<CreditsData> credits = m_CreditsData.m_CreditsData;

        GameObject textEntry = null;
        // The prefab and text handling depend on the entry type: title, subtitle or name.
        for (int i=0; i < credits.Count; ++i)
        {
            CreditsData data = credits[i];

            if (data.m_TextEntryType == ECreditType.Title)
            {
                textEntry = MonoSingleton<GameManager>.Instance.PoolCreatorMenu.GetObject(EPooledObject.ECreditTitle);
                textEntry.GetComponent<AutoLocalizationTMP>().SetNewKey(data.m_TextLoc);
            }
            else if (data.m_TextEntryType == ECreditType.SubTitle)
            {
                textEntry = MonoSingleton<GameManager>.Instance.PoolCreatorMenu.GetObject(EPooledObject.ECreditSubTitle);
                textEntry.GetComponent<AutoLocalizationTMP>().SetNewKey(data.m_TextLoc);
            }
            else if (data.m_TextEntryType == ECreditType.Name)
            {
                textEntry = MonoSingleton<GameManager>.Instance.PoolCreatorMenu.GetObject(EPooledObject.ECreditName);
                // For names, an escaped "\n" becomes a real line break, and double spaces are
                // collapsed in a single pass. For example, "A    B" with four spaces becomes "A
                // B".
                data.m_TextLoc = data.m_TextLoc.Replace("\\n", "\n");
                data.m_TextLoc = data.m_TextLoc.Replace("  ", " ");
                textEntry.GetComponent<AutoLocalizationTMP>().SetNewKey(data.m_TextLoc);
            }

            // The local transform is reset after reparenting, so a reused pooled entry does not
            // keep its old placement.
            textEntry.transform.SetParent(m_CreditScrollContent.transform);
            textEntry.transform.localPosition = Vector3.zero;
            textEntry.transform.localEulerAngles = Vector3.zero;
            textEntry.transform.localScale = new Vector3(1, 1, 1);

            m_CreditObjects.Add(textEntry);
        }
    }

    public void OnCreditClick()
    {
        MonoSingleton<AmplitudeManager>.Instance.ScreenDisplay(AmplitudeContext.menu, AmplitudeScreen.not_applicable, EScreen.LegalScreen, AmplitudeNavAction.legal_credits_tab, AmplitudeOtherAction.not_applicable);
        SetTab(ELegalTab.Credit);
    }

    public void OnTermOfUseClick()
    {
        MonoSingleton<AmplitudeManager>.Instance.ScreenDisplay(AmplitudeContext.menu, AmplitudeScreen.not_applicable, EScreen.LegalScreen, AmplitudeNavAction.legal_term_of_use_tab, AmplitudeOtherAction.not_applicable);
        SetTab(ELegalTab.TermOfUse);
    }

    public void OnPrivacyPolicyClick()
    {
        MonoSingleton<AmplitudeManager>.Instance.ScreenDisplay(AmplitudeContext.menu, AmplitudeScreen.not_applicable, EScreen.LegalScreen, AmplitudeNavAction.legal_privacy_policy_tab, AmplitudeOtherAction.not_applicable);
        SetTab(ELegalTab.PrivacyPolicy);
    }

    public void OnBackClick()
    {
        OnSecureClick(() =>
        {
            MonoSingleton<AmplitudeManager>.Instance.ScreenDisplay(AmplitudeContext.menu, EScreen.LegalScreen, EScreen.OptionScreen, AmplitudeNavAction.back, AmplitudeOtherAction.not_applicable);
            ShowScreenAndCloseCurrent(EScreen.OptionScreen, true, null, true);
        });
    }

    private void SetTab(ELegalTab aTab)
    {
        // Re-selecting the current tab does nothing, so the animator triggers are not fired again.
        if (m_CurTab == aTab)
        {
            return;
        }

        switch (aTab)
        {
            case ELegalTab.Credit:
                {
                    m_CreditsTab.SetActive(true);
                    m_PrivacyTab.SetActive(false);
                    m_TermsOfUseTab.SetActive(false);

                    break;
                }
            case ELegalTab.PrivacyPolicy:
                {
                    m_CreditsTab.SetActive(false);
                    m_PrivacyTab.SetActive(true);
                    m_TermsOfUseTab.SetActive(false);
                    break;
                }
            case ELegalTab.TermOfUse:
                {
                    m_CreditsTab.SetActive(false);
                    m_PrivacyTab.SetActive(false);
                    m_TermsOfUseTab.SetActive(true);
                    break;
                }
        }

        m_CurTab = aTab;

        // The tab value is the animator index. For PrivacyPolicy (2), animators 0 and 1 get
        // "Normal" and animator 2 gets "Highlighted".
        int index = (int)aTab;

        for (int i = 0; i < m_Animators.Length; ++i)
        {
            m_Animators[i].SetTrigger(i == index ? "Highlighted" : "Normal");
        }
    }
}
