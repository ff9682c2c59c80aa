using UnityEngine;
using TMPro;
using UnityEngine.UI;

/// <summary>
/// The part of a ResultScreen that displays info about a player for the current game
/// </summary>
public class ResultScreenPlayer : MonoBehaviour
{
    // the minimum x value of the flag pole
    private const float MIN_FLAG_POLE_X = 80.0f;

    // the max x value of the flag pole
    private const float MAX_FLAG_POLE_X = 350.0f;

    public PlayerAvatar Avatar;
    public Image AiAvatar;
    public TextMeshProUGUI m_PlayerName;
    public Image m_PlayerFlagImage;
    public Image FlagImage;
    /// <summary>
    /// Its value counts up from the previous total to the new one on each increase.
    /// </summary>
    public TextMeshProUGUI PointsTxt;                                       // To display the total sum the points of the player in the panel Results (during the whole game)
    public GameObject Flag;                                                 // The flag move on the pole to show the total sum of points of the player in the panel Results (during the whole game)

    //the points that will go up as the tween continues
    private int _PlayerPoints;

    // the points before the last increase
    private int _PointsBeforeIncrease;

    // this is necessary to position the player flag based on the score of all players
    private float m_HighestScore;

    //Tween animation
    private float AnimationStartTime;
    /// <summary>
    /// Duration in seconds shared by the flag move and the points count-up, so both finish
    /// together.
    /// </summary>
    private const float ANIMATIONB_TIME = 0.75f;
    private AnimationCurve _TweenAnimationCurve;

    // Link to the sprites for ScreenResult AI avatars
    public Sprite m_IcoAiEasy;              // Sprite for the Player id AIEasy
    public Sprite m_IcoAiMedium;            // Sprite for the Player id AIMedium
    public Sprite m_IcoAiHard;              // Sprite for the Player id AIHard
    public Sprite m_IcoAiExpert;            // Sprite for the Player id AIExpert

    //the speed of the flag currently
    public float FlagSpeed = 1.0f;

    // Dynamic prefab for AI results
    public RegionScore ResultScreenResourcesScorePrefab;

    // Results panel : animator of the resources inventory during the complete game
    public Animator ResourcesAnimator;

    // Results panel : resources inventory during the complete game
    public PlayerResourceInventory m_PlayerResourceInventory;

    void Start()
    {
        if (Avatar == null)
        {
            Debug.LogError("ResultScreenPlayer::Start Avatar == null");
        }
        if (AiAvatar == null)
        {
            Debug.LogError("ResultScreenPlayer::Start AiAvatar == null");
        }
        if (m_PlayerName == null)
        {
            Debug.LogError("ResultScreenPlayer::Start m_PlayerName == null");
        }
        if (m_PlayerFlagImage == null)
        {
            Debug.LogError("ResultScreenPlayer::Start m_PlayerFlagImage == null");
        }
        if (FlagImage == null)
        {
            Debug.LogError("ResultScreenPlayer::Start FlagImage == null");
        }
        if (PointsTxt == null)
        {
            Debug.LogError("ResultScreenPlayer::Start PointsTxt == null");
        }
        if (Flag == null)
        {
            Debug.LogError("ResultScreenPlayer::Start Flag == null");
        }
        if (m_IcoAiEasy == null)
        {
            Debug.LogError("ResultScreenPlayer::Start m_IcoAiEasy == null");
        }
        if (m_IcoAiMedium == null)
        {
            Debug.LogError("ResultScreenPlayer::Start m_IcoAiMedium == null");
        }
        if (m_IcoAiHard == null)
        {
            Debug.LogError("ResultScreenPlayer::Start m_IcoAiHard == null");
        }
    }

    /// <summary>
    /// Must be called before the first increase; the highest score sets the flag scale and the
    /// curve sets the easing of both tweens.
    /// </summary>
    public void Initialize(int aHighestScore, AnimationCurve aAnimCurve)
    {
        m_HighestScore = aHighestScore;
        _TweenAnimationCurve = aAnimCurve;
    }

    /// <summary>
    /// Points add up over successive calls, and each call animates only from the previous total to
    /// the new one.
    /// </summary>
    public void IncreasePoints(int aPtsIncrease)
    {
        _PointsBeforeIncrease = _PlayerPoints;
        _PlayerPoints += aPtsIncrease;

        StartLeanTweenAnimations();
    }

    public void DisplayResourcePointsFX(ETradersResources aResourceType, int aPts)
    {
        // The inventory point may not be updated yet, the player may not have already earned points

        // FX and inventory score
        ResourceInventoryElement invElem = m_PlayerResourceInventory.GetInventoryElement(aResourceType);

        // Without an inventory element or FX parent the floating score is skipped, but the
        // inventory still shines.
        if (invElem != null && invElem.m_ResourcesScoreFXContent != null)
        {
            // Re-use RegionScore class
            RegionScore resourcesScore = Instantiate(ResultScreenResourcesScorePrefab, invElem.m_ResourcesScoreFXContent, false) as RegionScore;

            resourcesScore.SetTextAmount(aPts.ToString());
            resourcesScore.SetTextColor(FlagImage.color);

            // The floating score object is destroyed after one second so repeated awards do not
            // pile up.
            LeanTween.delayedCall(1f, delegate()
            {
                Destroy(resourcesScore.gameObject);
            });
        }

        // Draw the player inventory
        m_PlayerResourceInventory.ShineInventory(aResourceType);
    }

    // Draws the total sum of points in the panel Results ; also draw the flag on teh pole
    public void StartLeanTweenAnimations()
    {
        if (ApplicationManager.useDebugLog)
        {
            Debug.Log("ResultScreenPlayer :: StartLeanTweenAnimations : HighestScore = " + m_HighestScore + ", _PlayerPoints = " + _PlayerPoints);
        }

        if (Flag == null)
        {
            Debug.LogError("ResultScreenPlayer::StartLeanTweenAnimations Flag == null");
        }
        else
        {
            RectTransform flagRT = Flag.GetComponent<RectTransform>();

            if (flagRT == null)
            {
                Debug.LogError("ResultScreenPlayer::StartLeanTweenAnimations flagRT == null");
            }
            else
            {
				// Draw the flag on the player score bar
				float x = Mathf.Lerp(MIN_FLAG_POLE_X, MAX_FLAG_POLE_X, m_HighestScore > 0f ? (float)_PlayerPoints / (float)m_HighestScore : 0f);

				// Draw the total sum of points
                LeanTween.move(flagRT, new Vector3(x, flagRT.anchoredPosition3D.y, flagRT.anchoredPosition3D.z), ANIMATIONB_TIME).setEase(_TweenAnimationCurve);
                LeanTween.value(PointsTxt.gameObject, (float)_PointsBeforeIncrease, (float)_PlayerPoints, ANIMATIONB_TIME).setEase(_TweenAnimationCurve).setOnUpdateParam(PointsTxt).setOnUpdate(
                    delegate(float f, object obj)
                {
                    // f is initial float value "among 12 possible points" : 0, 1, 2, ..., 9, ... 12
                    (obj as TextMeshProUGUI).text = ((int)(f + 0.25f)).ToString();
                });
            }
        }
    }

    public void SetFlagColor(Color aColor)
    {
        FlagImage.color = aColor;
        m_PlayerFlagImage.color = aColor;
    }

    public void SetPlayerName(string aName)
    {
        m_PlayerName.text = aName;
    }

    /// <summary>
    /// Sets the name and the avatar of the player
    /// </summary>
    /// <param name="aPlayer"></param>
    public void SetPlayer(CarcPlayer aPlayer)
    {
        if (aPlayer == null)
        {
            Debug.LogError("ResultScreenPlayer::SetPlayer");
            return;
        }

        m_PlayerName.text = aPlayer.Name;

        FlagImage.color = aPlayer.PlayerColor;
        m_PlayerFlagImage.color = aPlayer.PlayerColor;

        // The AI avatar is shown by default and hidden only for a human player who is not the
        // local online one.
        AiAvatar.gameObject.SetActive(true);

        if (aPlayer.CreatedPlayerType == ECreatePlayerType.Human)
        {
            // This is a human player

            if (aPlayer.LocalPlayerID == aPlayer.WWWPlayerID) // bOnline
            {
                // This is the user local player connected with Asmodee.Net services
                Avatar.Reset();
            }
            else
            {
                // This is an human player
                AiAvatar.gameObject.SetActive(false);

                // When no online account exists, a remote human player's avatar is left
                // uninitialised.
                if (AsmodeeManager2.IsInstantiated && AsmodeeManager2.Instance.OnlineAccount != null)
                {
                    // Result screen : data of the signed in player
                    if (aPlayer.WWWPlayerID == AsmodeeManager2.Instance.OnlineAccount.ConnectedPlayer.w_w_w_id) // bOnline
                    {
                        Avatar.InitAvatar(AsmodeeManager2.Instance.OnlineAccount.ConnectedPlayer, false);
                    }
                    // The player is not the user local player connected with Asmodee.Net services. Maybe a friend of the user.
                    else
                    {
                        Avatar.InitAvatar(aPlayer.DOWPlayer, false);
                    }
                }
            }
        }
        else
        {
            // This is a local AI player

            Avatar.Reset();
            // Hides the player avatar image so only the AI icon shows.
            Avatar.GetComponent<Image>().enabled = false;

            // Tutorial opponents use the easy AI icon; any other AI type keeps the sprite already
            // set.
            if ((aPlayer.CreatedPlayerType == ECreatePlayerType.AIEasy) || (aPlayer.CreatedPlayerType == ECreatePlayerType.Tutorial))
            {
                AiAvatar.sprite = m_IcoAiEasy;
            }

            if (aPlayer.CreatedPlayerType == ECreatePlayerType.AIMedium)
            {
                AiAvatar.sprite = m_IcoAiMedium;
            }
            if (aPlayer.CreatedPlayerType == ECreatePlayerType.AIHard)
            {
                AiAvatar.sprite = m_IcoAiHard;
            }
            if(aPlayer.CreatedPlayerType == ECreatePlayerType.AIExpert)
            {
                AiAvatar.sprite = m_IcoAiExpert;
            }
        }

        // Set Results panel : resources inventory during the complete game
        m_PlayerResourceInventory.SetInventory(aPlayer.NumberOfEachResource);
    }

    // Show / hide the player region inventory
    public void ShowInventoryPanel(bool aShow, float aAnimationSpeed = 1f)
    {
        ResourcesAnimator.SetBool("Bool_ResourceInventory", aShow);
        // Speed applies to the whole animator, not only the inventory transition.
        ResourcesAnimator.speed = aAnimationSpeed;
    }
}
