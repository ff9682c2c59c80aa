/*
 * Steam store singleton whose Init is empty, adding no further behaviour.
 */
using UnityEngine;

public class CarcaStore_SteamManager : MonoSingleton<CarcaStore_SteamManager>
{
    protected override void Init()
    {
    }
}
