/*
 * Matches each trader good to its display element and sends it a count or a shine. Lookups scan
 * m_Elements in order, skip null slots and return the first element of the asked type.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A player's goods (Traders and Builders) shown on the result screen, one element per good.
/// </summary>
public class PlayerResourceInventory : MonoBehaviour
{
    public List<ResourceInventoryElement> m_Elements = new List<ResourceInventoryElement>();

    public ResourceInventoryElement GetInventoryElement(ETradersResources aResourceType)
    {
        for (int i = 0; i < m_Elements.Count; ++i)
        {
            if (m_Elements[i] != null && m_Elements[i].m_ResourceType == aResourceType)
            {
                return m_Elements[i];
            }
        }
        return null;
    }

    public void SetInventory(Dictionary<ETradersResources, int> aNumberOfEachResource)
    {
        for (int i = 0; i < m_Elements.Count; ++i)
        {
            if (m_Elements[i] == null)
            {
                continue;
            }
            // A good missing from the dictionary, or a null dictionary, shows 0, since TryGetValue
            // leaves lCount at 0 on a miss. A dictionary holding only one good therefore sets
            // every other element to 0.
            int lCount = 0;
            if (aNumberOfEachResource != null)
            {
                aNumberOfEachResource.TryGetValue(m_Elements[i].m_ResourceType, out lCount);
            }
            m_Elements[i].SetCount(lCount);
        }
    }

    public void ShineInventory(ETradersResources aResourceType)
    {
        ResourceInventoryElement lElement = GetInventoryElement(aResourceType);
        // Nothing happens when no element has that type.
        if (lElement != null)
        {
            lElement.Shine();
        }
    }
}
