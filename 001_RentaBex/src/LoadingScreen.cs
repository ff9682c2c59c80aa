/*
 * Rotates random localized tips on the loading screen. Once localization is ready, it shows a tip
 * and replaces it every time more than m_TipDuration seconds have passed. Each key is m_RootOfKey
 * followed by the tip number.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class LoadingScreen : allalor.screenmanager.BaseScreen
{
    [SerializeField]
    private AutoLocalizationTMP m_Tip;

    [SerializeField]
    private float m_TipDuration;

    /// <summary>
    /// Tips are drawn from 1 to m_NbTips − 1, because Random.Range's integer upper bound is
    /// exclusive.
    /// </summary>
    [SerializeField]
    private int m_NbTips;

    [SerializeField]
    private string m_RootOfKey = "CARC_HUD_LOADING_SCREEN_TIP";

    private int m_CurrentTipIndex;
    private float m_TipChangeTimer;
    private bool m_IsTipDisplayed;

    protected override void Awake()
    {
        base.Awake();

        // −1 matches no tip, so the first draw is never rejected as a repeat.
        m_CurrentTipIndex = -1;
    }

    private void Start()
    {
        if (MonoSingleton<ApplicationManager>.Instance.IsLocalizationReady)
        {
            ChangeTip();

            m_IsTipDisplayed = true;
        }
        else
        {
            // The tip stays blank until localization is ready; Update then shows the first one.
            m_Tip.SetNewKey(string.Empty);
        }
    }

    protected override void Update()
    {
        base.Update();

        if (!MonoSingleton<ApplicationManager>.Instance.IsLocalizationReady)
        {
            return;
        }

        // Covers the case where localization became ready after Start had already run.
        if(!m_IsTipDisplayed)
        {
            ChangeTip();

            m_IsTipDisplayed = true;
        }

        m_TipChangeTimer += Time.deltaTime;
        if(m_TipChangeTimer > m_TipDuration)
        {
            ChangeTip();
        }
    }

    /// <summary>
    /// Keeps redrawing until the tip differs from the current one and passes two filters: tip 16
    /// needs the InnsAndCathedrals purchase, and tip 22 is never shown on mobile. Example: with
    /// m_NbTips 5 and the current tip 3, the draw picks from 1 to 4. A 3 is redrawn, while a 2 sets
    /// key "CARC_HUD_LOADING_SCREEN_TIP2" and resets the timer.
    /// </summary>
    private void ChangeTip()
    {
        int tipIndex = m_CurrentTipIndex;
        bool ok = false;
        do
        {            
            ok = true;

            tipIndex = UnityEngine.Random.Range(1, m_NbTips);

            if (tipIndex == m_CurrentTipIndex)
                ok = false;

            if (tipIndex == 16 && !MonoSingleton<IglooSaveGameManager>.Instance.DataIAPStore.IsBuy(EGameVersion.InnsAndCathedrals))
                ok = false;

            if (Application.isMobilePlatform && tipIndex == 22)
                ok = false;
        }
        while (!ok);

        m_CurrentTipIndex = tipIndex;
        m_Tip.SetNewKey(m_RootOfKey + m_CurrentTipIndex, ELocalizationSections.ESections.UI_HUD);
        m_TipChangeTimer = 0.0f;
    }    
}
