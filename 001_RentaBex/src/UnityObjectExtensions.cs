using UnityEngine;

/// <summary>
/// Helpers on engine objects.
/// </summary>
public static class UnityObjectExtensions
{
    /// <summary> True once the object is destroyed (the engine then compares it equal to null). </summary>
    public static bool IsDestroyed(this Object aObject)
    {
        return aObject == null;
    }

    /// <summary> Puts the transform's object and all its children on aLayer (inactive children too when asked). </summary>
    public static void SetLayerOnChildrenExt(this Transform aTransform, int aLayer, bool aIncludeInactive)
    {
        if (aTransform == null)
        {
            return;
        }
        Transform[] lTransforms = aTransform.GetComponentsInChildren<Transform>(aIncludeInactive);
        for (int i = 0; i < lTransforms.Length; ++i)
        {
            lTransforms[i].gameObject.layer = aLayer;
        }
    }
}
