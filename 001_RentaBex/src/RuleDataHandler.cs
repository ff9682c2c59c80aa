using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The content of one rules set: its entries (titles, texts, images) in reading order.
/// </summary>
[Serializable]
public class RuleDataHandler
{
    public ERulesType m_RuleType;
    public List<RuleData> m_RulesData = new List<RuleData>();
}

/// <summary>
/// One entry of a rules set: a title or text (a key of the Rules section) or an image.
/// </summary>
[Serializable]
public class RuleData
{
    public ETextEntryType m_TextEntryType;
    public string m_TextLoc;
    public Sprite m_Image;
}
