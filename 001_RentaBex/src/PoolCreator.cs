/*
 * Keeps reusable scene objects by EPooledObject type. m_TypeByObject records every object the pool
 * has made, and m_Free holds the inactive ones of each type ready for reuse. InitPool fills the
 * pools by creating objects and returning them at once. GetObject pops a free object or creates
 * one, and ReturnObject deactivates an object, moves it under this transform and pushes it back.
 * ClearPools destroys all tracked objects and lets InitPool run again.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Pools of scene objects, one per EPooledObject. GetObject takes a pooled object (or makes one
/// from the entry's prefab) and activates it; ReturnObject deactivates it and keeps it for later.
/// An entry without a prefab makes a blank object with the component its users look for.
/// </summary>
public class PoolCreator : MonoBehaviour
{
    /// <summary>
    /// One inspector row: the type, the prefab to copy and how many copies InitPool makes. When two
    /// rows share a type, CreateObject always takes the first row's prefab, while InitPool still
    /// makes the count of each row.
    /// </summary>
    [Serializable]
    public class PoolEntry
    {
        public EPooledObject m_Type;
        public GameObject m_Prefab;
        public int m_InitialCount;
    }

    public List<PoolEntry> m_Pools = new List<PoolEntry>();

    /// <summary>
    /// Free objects per type, kept on a stack, so the most recently returned object is handed out
    /// first.
    /// </summary>
    private readonly Dictionary<EPooledObject, Stack<GameObject>> m_Free = new Dictionary<EPooledObject, Stack<GameObject>>();
    /// <summary>
    /// Every object made by this pool, with its type; ReturnObject uses it to tell pooled objects
    /// from others.
    /// </summary>
    private readonly Dictionary<GameObject, EPooledObject> m_TypeByObject = new Dictionary<GameObject, EPooledObject>();
    /// <summary>
    /// Set by InitPool so that a second call does not make the initial objects again; ClearPools
    /// resets it.
    /// </summary>
    private bool m_IsInitialized;

    /// <summary> Makes the initial objects of every pool. </summary>
    public void InitPool()
    {
        if (m_IsInitialized)
        {
            return;
        }
        m_IsInitialized = true;
        for (int i = 0; i < m_Pools.Count; ++i)
        {
            for (int j = 0; j < m_Pools[i].m_InitialCount; ++j)
            {
                // Creating then returning registers the object and leaves it inactive under this
                // transform in m_Free. For example, an m_InitialCount of 3 pushes three inactive
                // objects.
                ReturnObject(CreateObject(m_Pools[i].m_Type));
            }
        }
    }

    public GameObject GetObject(EPooledObject aType)
    {
        Stack<GameObject> lFree;
        GameObject lObject = null;
        if (m_Free.TryGetValue(aType, out lFree))
        {
            // Pops past entries that Unity reports as null, such as objects destroyed while in the
            // pool, until a live one is found or the stack is empty.
            while (lObject == null && lFree.Count > 0)
            {
                lObject = lFree.Pop();
            }
        }
        if (lObject == null)
        {
            // When no live free object is left, a new one is made, so the result is never null.
            lObject = CreateObject(aType);
        }
        lObject.SetActive(true);
        return lObject;
    }

    /// <summary> Puts a pooled object back; an object this pool did not make is destroyed. </summary>
    public void ReturnObject(GameObject aObject)
    {
        if (aObject == null)
        {
            return;
        }
        EPooledObject lType;
        if (!m_TypeByObject.TryGetValue(aObject, out lType))
        {
            Destroy(aObject);
            return;
        }
        Stack<GameObject> lFree;
        // The stack for a type is created on the first return of that type.
        if (!m_Free.TryGetValue(lType, out lFree))
        {
            lFree = new Stack<GameObject>();
            m_Free.Add(lType, lFree);
        }
        aObject.SetActive(false);
        aObject.transform.SetParent(transform, false);
        // Without this check, returning the same object twice would push it twice, and GetObject
        // could hand it to two users.
        if (!lFree.Contains(aObject))
        {
            lFree.Push(aObject);
        }
    }

    /// <summary> Destroys every object of the pools. </summary>
    public void ClearPools()
    {
        // This covers objects currently handed out, not only free ones, so objects still in use
        // are destroyed too.
        foreach (GameObject lObject in m_TypeByObject.Keys)
        {
            if (lObject != null)
            {
                Destroy(lObject);
            }
        }
        m_TypeByObject.Clear();
        m_Free.Clear();
        m_IsInitialized = false;
    }

    private GameObject CreateObject(EPooledObject aType)
    {
        GameObject lPrefab = null;
        for (int i = 0; i < m_Pools.Count; ++i)
        {
            if (m_Pools[i].m_Type == aType)
            {
                lPrefab = m_Pools[i].m_Prefab;
                break;
            }
        }

        GameObject lObject;
        if (lPrefab != null)
        {
            lObject = Instantiate(lPrefab, transform);
        }
        else
        {
            // With no prefab for the type, or no entry for it at all, a blank object named after
            // the type gets default components.
            lObject = new GameObject(aType.ToString());
            lObject.transform.SetParent(transform, false);
            AddDefaultComponents(lObject, aType);
        }
        m_TypeByObject[lObject] = aType;
        return lObject;
    }

    private static void AddDefaultComponents(GameObject aObject, EPooledObject aType)
    {
        // A type with no case here gets a bare object with only its Transform.
        switch (aType)
        {
            case EPooledObject.EMeepleFollower:
            case EPooledObject.EMeepleAbbot:
            case EPooledObject.EMeepleBigFollower:
            case EPooledObject.EMeeplePig:
            case EPooledObject.EMeepleBuilder:
            case EPooledObject.EMeepleGinger:
                aObject.AddComponent<Meeple>();
                aObject.AddComponent<OrientMeepleTowardsCam>();
                break;
            case EPooledObject.EMeepleFairy:
                aObject.AddComponent<Meeple>();
                aObject.AddComponent<OrientMeepleTowardsCam>();
                aObject.AddComponent<FairyMeepleAnimHelper>();
                break;
            case EPooledObject.EMeepleDragon:
                aObject.AddComponent<Meeple>();
                aObject.AddComponent<OrientMeepleTowardsCam>();
                aObject.AddComponent<DragonMeepleAnimHelper>();
                aObject.AddComponent<DragonMeepleRotationHelper>();
                break;
            case EPooledObject.EMeepleSlot:
            case EPooledObject.EMeepleTakeBack:
                aObject.AddComponent<MeepleSlotObj>();
                // Slot and take-back markers share their components and differ only in the tap
                // order of their detector.
                AddClickDetector(aObject, aType == EPooledObject.EMeepleSlot ? EInputSelectionOrder.PlaceMeeple : EInputSelectionOrder.TakeBackMeeple);
                break;
            case EPooledObject.ESelectionTile:
                aObject.AddComponent<SelectionSquare>();
                AddClickDetector(aObject, EInputSelectionOrder.TilePlacement);
                break;
            // This uses the same component as the selection tile but adds no click detector, so it
            // takes no taps.
            case EPooledObject.EDeadTile:
                aObject.AddComponent<SelectionSquare>();
                break;
            case EPooledObject.ETileLeftHud:
                aObject.AddComponent<TileRemaining>();
                break;
            case EPooledObject.ERegionScore:
                aObject.AddComponent<RegionScore>();
                break;
            case EPooledObject.ETileGlow:
                aObject.AddComponent<MeshRenderer>();
                aObject.AddComponent<AutoReturnToPool>();
                break;
            case EPooledObject.ETileDragonHistory:
            case EPooledObject.ETileDragonHistoryBlack:
                aObject.AddComponent<ParticleSystem>();
                break;
            case EPooledObject.ETileFairyShield:
                aObject.AddComponent<TileFXPositionHelper>();
                break;
            case EPooledObject.ECastleTower:
                aObject.AddComponent<Animation>();
                break;
            case EPooledObject.ERuleTextElement:
            case EPooledObject.ERuleTitleElement:
            case EPooledObject.ECreditTitle:
            case EPooledObject.ECreditSubTitle:
            case EPooledObject.ECreditName:
                aObject.AddComponent<AutoLocalizationTMP>();
                break;
            case EPooledObject.ERuleImageElement:
                aObject.AddComponent<UnityEngine.UI.Image>();
                break;
            case EPooledObject.ELeaderboardElement:
                aObject.AddComponent<LeaderboardPlayerInfo>();
                break;
            case EPooledObject.EChatEntry:
                aObject.AddComponent<ChatMessage>();
                break;
        }
    }

    /// <summary> The object answers taps at aOrder, as its prefab's detector does. </summary>
    private static void AddClickDetector(GameObject aObject, EInputSelectionOrder aOrder)
    {
        allalor.carcassonne.input.ClickDetector lDetector = aObject.AddComponent<allalor.carcassonne.input.ClickDetector>();
        lDetector.SelectionOrder = aOrder;
        lDetector.SetTargetObject(aObject);
    }
}
