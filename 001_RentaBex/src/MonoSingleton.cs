using System.Collections;
using UnityEngine;

/// <summary>
/// Base of every manager that lives once per application. The first access to Instance finds the
/// component in the scene or creates a GameObject carrying it; Init runs once, from Awake.
/// </summary>
public abstract class MonoSingleton<T> : MonoBehaviour where T : MonoBehaviour
{
    private static T s_Instance;

    private bool m_IsInitialized;

    public static bool IsInstantiated
    {
        get { return s_Instance != null; }
    }

    public static T Instance
    {
        get
        {
            if (s_Instance == null && !ApplicationManager.IsQuitting)
            {
                s_Instance = FindObjectOfType<T>();
                if (s_Instance == null)
                {
                    GameObject vObject = new GameObject(typeof(T).Name);
                    s_Instance = vObject.AddComponent<T>();
                }
                (s_Instance as MonoSingleton<T>).InitOnce();
            }
            return s_Instance;
        }
    }

    /// <summary>
    /// True once WaitAllManagerIsReady has gone through its wait.
    /// </summary>
    public bool IsReady { get; private set; }

    protected virtual void Awake()
    {
        if (s_Instance == null)
        {
            s_Instance = this as T;
        }
        else if (s_Instance != this)
        {
            Destroy(gameObject);
            return;
        }

        if (transform.parent == null)
        {
            DontDestroyOnLoad(gameObject);
        }
        InitOnce();
    }

    private void InitOnce()
    {
        if (m_IsInitialized)
        {
            return;
        }
        m_IsInitialized = true;
        Init();
    }

    protected virtual void Init()
    {
    }

    /// <summary>
    /// Waits until the application has brought up every manager, then marks this one ready.
    /// </summary>
    protected virtual IEnumerator WaitAllManagerIsReady()
    {
        while (!MonoSingleton<ApplicationManager>.IsInstantiated || !MonoSingleton<ApplicationManager>.Instance.AreManagersInstantiated)
        {
            yield return null;
        }
        IsReady = true;
    }

    protected virtual void OnApplicationQuit()
    {
        ApplicationManager.IsQuitting = true;
    }

    protected virtual void OnDestroy()
    {
        if (s_Instance == this)
        {
            s_Instance = null;
        }
    }
}
