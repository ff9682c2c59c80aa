using UnityEngine;

/// <summary>
/// Marks an enum field that holds a set of flags, so an inspector shows it as a mask.
/// </summary>
public class BitMaskAttribute : PropertyAttribute
{
}
