using UnityEngine;

namespace Allalor.Igloo.CheatManager.Unity
{
    public static class TransformExtension
    {
        /// <summary>
        /// Depth-first search of the descendants of aTransform for the first one named aName; null
        /// when there is none.
        /// </summary>
        public static Transform FindChildByNameExt(this Transform aTransform, string aName)
        {
            for (int i = 0; i < aTransform.childCount; i++)
            {
                Transform child = aTransform.GetChild(i);
                if (child.name == aName)
                {
                    return child;
                }

                Transform found = child.FindChildByNameExt(aName);
                if (found != null)
                {
                    return found;
                }
            }

            return null;
        }
    }
}
