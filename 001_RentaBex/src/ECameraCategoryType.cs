/*
 * Camera categories: Main 0, Gameplay 1, GameplayHud 2.
 */
using UnityEngine;

public enum ECameraCategoryType
{
    Main,

    Gameplay,

    GameplayHud
}
