/*
 * Winner-screen variant for an achievement unlock: the player-list Initialize is overridden to do
 * nothing, and the other overload sets the localized name key and icon and tints every flag image
 * with one color.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class AchievementUnlockedScreen : WinnerScreen 
{
    public AutoLocalizationTMP AchievementUnloked;
    public List<Image> FlagImages;
    public Image AchievementImage;

    public override void Initialize(List<CarcPlayer> aWinners)
    {
		// no op
    }

    public void Initialize(string aId, Sprite aImage, Color aColor)
    {
        AchievementUnloked.SetNewKey(aId);
        AchievementImage.sprite = aImage;

        foreach (Image image in FlagImages)
        {
            image.color = aColor;
        }
    }
}
