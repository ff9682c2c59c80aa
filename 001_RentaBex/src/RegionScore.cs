/*
 * A Unity UI element for one score entry. It sets the text amount and color. SetResourcesType
 * picks the wine, grain or cloth sprite, and the plain score sprite for any other value.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class RegionScore : MonoBehaviour
{
    public TextMeshProUGUI ScoreTxt;
    public Image ScoreImage;
    public Sprite ScoreSprite;
    public Sprite WineSprite;
    public Sprite GrainSprite;
    public Sprite ClothSprite;

    public void SetTextColor(Color aColor)
    {
        ScoreTxt.color = aColor;
    }

    public void SetTextAmount(string amount)
    {
        ScoreTxt.text = amount;
    }

    public void SetResourcesType(ETradersResources resource)
    {
        switch (resource)
        {
            case ETradersResources.Wine:
                ScoreImage.sprite = WineSprite;
                break;
            case ETradersResources.Grain:
                ScoreImage.sprite = GrainSprite;
                break;
            case ETradersResources.Cloth:
                ScoreImage.sprite = ClothSprite;
                break;
            default:
                ScoreImage.sprite = ScoreSprite;
                break;
        }
    }
}
