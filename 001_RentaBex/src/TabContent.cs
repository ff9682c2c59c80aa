using UnityEngine;

/// <summary>
/// The content shown by one tab of a TabButtons; it stands for its GameObject where one is
/// expected.
/// </summary>
public class TabContent : MonoBehaviour
{
    public static implicit operator GameObject(TabContent aContent)
    {
        return aContent == null ? null : aContent.gameObject;
    }
}
