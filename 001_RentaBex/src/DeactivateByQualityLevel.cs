/*
 * Turns off chosen GameObjects once at Start, based on the quality level or a mobile platform, and
 * then removes this component.
 */
using UnityEngine;
using System.Collections.Generic;

public class DeactivateByQualityLevel : MonoBehaviour
{
    public List<GameObject> m_DeactivateOnLow;
    public List<GameObject> m_DeactivateOnMedium;

    // Use this for initialization
    void Start()
    {
        DetectQuality();
    }

    private void DetectQuality()
    {
        int lQualityLevel = QualitySettings.GetQualityLevel();

        List<GameObject> lDeactivateList = null;

        // Mobile platforms always use the low list, whatever their quality level; levels above 1
        // on other platforms deactivate nothing.
        if (lQualityLevel == 0 || Application.isMobilePlatform)
            lDeactivateList = m_DeactivateOnLow;
        else if (lQualityLevel == 1)
            lDeactivateList = m_DeactivateOnMedium;

        DisableComponents(lDeactivateList);

        // Destroys only this component, not its GameObject, so the check runs once.
        Destroy(this);
    }

    private void DisableComponents(List<GameObject> aList)
    {
        // A null list, meaning nothing to deactivate, is allowed.
        if (aList == null)
            return;

        for (int i = 0; i < aList.Count; ++i)
        {
            aList[i].SetActive(false);
        }
    }
}
