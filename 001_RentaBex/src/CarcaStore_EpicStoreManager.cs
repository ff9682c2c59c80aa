/*
 * Epic store singleton whose Init is empty, adding no further behaviour.
 */
using UnityEngine;

public class CarcaStore_EpicStoreManager : MonoSingleton<CarcaStore_EpicStoreManager>
{
    protected override void Init()
    {
    }
}
