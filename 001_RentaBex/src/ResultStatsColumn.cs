/*
 * Shows one column of a stats table: a darkening overlay, an icon, a localized title and a fixed
 * array of per-player score labels. Awake hides every label. SetPlayerScore reveals one label by
 * index and sets its text, while ActivePlayerScore reveals the first N labels.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System;

/// <summary>
/// Represents one column of ResultStatsPanel
/// Each column holds a title, an icon and each player score
/// </summary>
public class ResultStatsColumn : MonoBehaviour
{
	public GameObject m_ImageDarker;
    public Image m_IconZone;
    public AutoLocalizationTMP m_Text;
    public TextMeshProUGUI[] m_PlayerScore;

    void Awake()
    {
        for (int i = 0; i < m_PlayerScore.Length; ++i)
        {
            m_PlayerScore[i].gameObject.SetActive(false);
        }
    }

    public void ShowImageDarker(bool aShow)
    {
        m_ImageDarker.SetActive(aShow);
    }

    public void SetIcon(Sprite aIcon)
    {
        m_IconZone.sprite = aIcon;
    }

    public void SetText(string aTextId)
    {
        m_Text.SetNewKey(aTextId);
    }

    public void SetPlayerScore(Int32 aPlayerId, string aScore)
    {
        // aPlayerId indexes m_PlayerScore directly, so it must lie between 0 and Length - 1.
        m_PlayerScore[aPlayerId].gameObject.SetActive(true);
        m_PlayerScore[aPlayerId].text = aScore;
    }

    public void ActivePlayerScore(Int32 aNbPlayer)
    {
        // Clamps the count to the range 0 to Length. For example, 6 with four labels shows four,
        // and a negative count shows none.
        aNbPlayer = Mathf.Max(0, aNbPlayer);
        aNbPlayer = Mathf.Min(aNbPlayer, m_PlayerScore.Length);
        for (int i = 0; i < aNbPlayer; ++i)
        {
            m_PlayerScore[i].gameObject.SetActive(true);
        }

    }

    public TextMeshProUGUI[] PlayerScore
    {
        get
        {
            return m_PlayerScore;
        }
    }

}
