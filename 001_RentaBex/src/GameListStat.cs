/*
 * Fills one game-list entry from a GameConfiguration. SetGameDetails first sets the minimum-karma
 * icons and the minimum-rank label and value. It then reads the game data that GameManager
 * extracts from the configuration, and from it shows the expansion icons (SetExpansionInfo) and
 * three option icon pairs (SetOptionsInfo). If no game data is extracted, the expansion and option
 * parts are left unchanged.
 */
using System;
using com.zenmerix.async;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class GameListStat : MonoBehaviour
{
    /// <summary>
    /// Instantiated once per set expansion flag and parented under m_ExpansionParent.
    /// </summary>
    public GameObject m_ExpansionPrefab;

    public Transform m_ExpansionParent;

    /// <summary>
    /// Each option array holds two icons: index 0 shows when the option is on, index 1 when it is
    /// off.
    /// </summary>
    public GameObject[] m_FieldsIcons;

    public GameObject[] m_DeadTilesIcons;

    public GameObject[] m_TileListIcons;

    public GameObject[] m_KarmaLevelObj;

    public AutoLocalizationTMP m_MinRankText;

    public TextMeshProUGUI m_MinRankValue;

    public void SetGameDetails(GameConfiguration aConfiguration)
    {
        // The icon colour comes from the 5-star rating of min_karma. Which icons are shown comes
        // from comparing the raw min_karma with each threshold in GameManager.m_KarmaLevel, so
        // that array needs at least as many entries as m_KarmaLevelObj.
        int num = KarmaUtil.Get5StarRatingByKarmaLevel(aConfiguration.min_karma);
        Color colorByKarmaLevel = KarmaUtil.GetColorByKarmaLevel(num);
        for (int i = 0; i < m_KarmaLevelObj.Length; i++)
        {
            m_KarmaLevelObj[i].SetActive(aConfiguration.min_karma >= GameManager.Instance.m_KarmaLevel[i]);
            ((Graphic)m_KarmaLevelObj[i].GetComponent<Image>()).color = colorByKarmaLevel;
        }
        // A min_rankscore of 0 means no minimum, so the value text is cleared and the label
        // depends only on whether the game is rated.
        if (aConfiguration.min_rankscore == 0)
        {
            m_MinRankValue.text = string.Empty;
            if (aConfiguration.rated)
            {
                m_MinRankText.SetNewKey("CARC_UI_CREATE_ONLINE_GAME_OPTIONS_MIN_RANK_NO_RESTRICT", ELocalizationSections.ESections.UI_HUD);
            }
            else
            {
                m_MinRankText.SetNewKey("CARC_UI_CREATE_ONLINE_GAME_OPTIONS_MIN_RANK_UNRANKED", ELocalizationSections.ESections.UI_HUD);
            }
        }
        else
        {
            m_MinRankText.SetNewKey("CARC_UI_CREATE_ONLINE_GAME_OPTIONS_MIN_RANK_LABEL", ELocalizationSections.ESections.UI_HUD);
            m_MinRankValue.text = aConfiguration.min_rankscore.ToString();
        }
        // The extracted data is cast to CarcGameConfigurationData; a null result ends the method
        // here.
        CarcGameConfigurationData gameData = (CarcGameConfigurationData)GameManager.Instance.GameInfo.ExtractGameData(aConfiguration);
        if (gameData == null)
        {
            return;
        }
        MaskFlag maskFlag = new MaskFlag();
        maskFlag.FlagValue = gameData.GameVersions;
        SetExpansionInfo(maskFlag);
        MaskFlag maskFlag2 = new MaskFlag();
        maskFlag2.FlagValue = gameData.GameOptions;
        SetOptionsInfo(maskFlag2);
    }

    public void SetExpansionInfo(MaskFlag aExpansions)
    {
        // Every EGameVersion value is tested as an int bit against the mask, so several expansions
        // can each add their own icon.
        Array values = Enum.GetValues(typeof(EGameVersion));
        foreach (EGameVersion item in values)
        {
            if (aExpansions.HasFlag((int)item))
            {
                GameObject val = UnityEngine.Object.Instantiate<GameObject>(m_ExpansionPrefab);
                val.transform.SetParent(m_ExpansionParent);
                val.transform.localScale = Vector3.one;
                val.transform.localPosition = Vector3.zero;
                ExpansionIcon component = val.GetComponent<ExpansionIcon>();
                component.SetExpansion(item);
            }
        }
    }

    public void SetOptionsInfo(MaskFlag aOptions)
    {
        // The flag indices are 0 for fields, 2 for dead tiles and 1 for the tile list, which is
        // not the order of the calls.
        SetOption(m_FieldsIcons, aOptions.HasFlag(0));
        SetOption(m_DeadTilesIcons, aOptions.HasFlag(2));
        SetOption(m_TileListIcons, aOptions.HasFlag(1));
    }

    /// <summary>
    /// Shows exactly one icon of the pair, so aIcons needs at least two entries.
    /// </summary>
    private void SetOption(GameObject[] aIcons, bool aActive)
    {
        aIcons[0].SetActive(aActive);
        aIcons[1].SetActive(!aActive);
    }
}
