using System;

/// <summary>
/// The moments of a pointer gesture that trigger a selection listener. A ClickDetector keeps a set
/// of them, so each is one bit.
/// </summary>
[Flags]
public enum ESelectionTriggerType
{
    None = 0,
    OnDown = 1 << 0,
    OnUp = 1 << 1,
    OnMove = 1 << 2,
}
