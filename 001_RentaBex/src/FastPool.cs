using System.Collections.Generic;

/// <summary>
/// A plain pool of reusable objects: Get takes one back (or makes a new one), Put keeps it for
/// later. Objects are not reset; callers set them up after Get.
/// </summary>
public class FastPool<T> where T : class, new()
{
    private readonly Stack<T> m_Free = new Stack<T>();
    private readonly object m_Lock = new object();

    public int FreeCount
    {
        get { lock (m_Lock) { return m_Free.Count; } }
    }

    public T Get(bool aLog = true)
    {
        lock (m_Lock)
        {
            if (m_Free.Count > 0)
            {
                return m_Free.Pop();
            }
        }
        return new T();
    }

    public void Put(T aItem, bool aLog = true)
    {
        if (aItem == null)
        {
            return;
        }
        lock (m_Lock)
        {
            if (!m_Free.Contains(aItem))
            {
                m_Free.Push(aItem);
            }
        }
    }

    public void Clear()
    {
        lock (m_Lock)
        {
            m_Free.Clear();
        }
    }
}
