using System;
using UnityEngine;

/// <summary>
/// What a camera follows: the target transform and the offset it keeps from it.
/// </summary>
public class CamFollowTarget : MonoBehaviour
{
    [Serializable]
    public class PositionParam
    {
        public Transform m_Target;
        public Vector3 m_Offset;
        public float m_Smooth = 5f;
    }

    public PositionParam m_Pos = new PositionParam();
}
