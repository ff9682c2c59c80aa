/*
 * Serializable credit entries, each an entry type plus text, held in a component's
 * inspector-hidden list.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class CreditsData
{
    public ECreditType m_TextEntryType;
    public string m_TextLoc;
}

public class CreditsDataHandler : MonoBehaviour
{
    [HideInInspector]
    public List<CreditsData> m_CreditsData = new List<CreditsData>();
}
