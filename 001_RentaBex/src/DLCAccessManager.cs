/*
 * Holds seven DLC unlock flags, each a serialized private field defaulting to false and exposed
 * through a read-only property. Nothing in the class writes them, so their values come only from
 * serialized data. Init is left empty.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Deals with DLC acquisition status
/// </summary>
public class DLCAccessManager : MonoSingleton<DLCAccessManager>
{
    /// <summary>
    /// Serialized so the value can be set per scene or prefab instance, while the property gives
    /// other code read access only.
    /// </summary>
    [SerializeField] private bool _IsAbbotUnlocked = false;
    public bool IsAbbotUnlocked
    {
        get { return _IsAbbotUnlocked; }
    }

    [SerializeField] private bool _IsRiverUnlocked = false;
    public bool IsRiverUnlocked
    {
        get { return _IsRiverUnlocked; }
    }

    [SerializeField]
    private bool _IsInnNCathedralUnlocked = false;
    public bool IsInnNCathedralUnlocked
    {
        get { return _IsInnNCathedralUnlocked; }
    }

    [SerializeField]
    private bool _IsTradersNBuildersUnlocked = false;
    public bool IsTradersNBuildersUnlocked
    {
        get { return _IsTradersNBuildersUnlocked; }
    }

    [SerializeField]
    private bool _IsPrincessNDrangonUnlocked = false;
    public bool IsPrincessNDrangonUnlocked
    {
        get { return _IsPrincessNDrangonUnlocked; }
    }

    [SerializeField]
    private bool _IsWinterUnlocked = false;
    public bool IsWinterUnlocked
    {
        get { return _IsWinterUnlocked; }
    }

    [SerializeField]
    private bool _IsGingerbreadUnlocked = false;
    public bool IsGingerbreadUnlocked
    {
        get { return _IsGingerbreadUnlocked; }
    }

    protected override void Init()
    {
    }
}
