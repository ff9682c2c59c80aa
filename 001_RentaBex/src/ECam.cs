/*
 * Camera priority levels LOW to HIGH (0 to 2) and camera states, each closed by COUNT.
 */
using UnityEngine;

[System.Serializable]
public enum CAM_PRIORITY
{
    LOW = 0,
    MEDIUM,
    HIGH,

    COUNT
}

public enum CAM_STATE
{
    IDLE = 0,
    MOVETO,
    FOLLOWTARGET,

    COUNT
}
