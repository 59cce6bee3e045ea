using UnityEngine;

/// <summary>
/// Lazy shared instance: an existing object is used first, otherwise one is created; either
/// survives scene loads.
/// </summary>
public class Singleton<T> : MonoBehaviour where T : Singleton<T>
{
    private static T m_Instance;

    public static T instance
    {
        get
        {
            if (m_Instance == null)
            {
                m_Instance = FindObjectOfType(typeof(T)) as T;
                if (m_Instance == null)
                {
                    GameObject go = new GameObject();
                    go.name = typeof(T).Name;
                    m_Instance = go.AddComponent(typeof(T)) as T;
                }

                m_Instance.Init();
            }
            return m_Instance;
        }
    }

    private void Init()
    {
        DontDestroyOnLoad(transform.gameObject);
    }

    protected virtual void Awake()
    {
        if (m_Instance != null)
        {
            // A second copy destroys itself; the first instance found keeps the slot.
            if (Singleton<T>.instance != this)
                Destroy(gameObject);

            return;
        }

        m_Instance = this as T;
        DontDestroyOnLoad(gameObject);
    }

    // called when this instance is no longer need..
    public void Destroy()
    {
        if (m_Instance != null)
        {
            // Destroys this object; the slot is cleared only when this object is the registered
            // instance.
            Destroy(this.gameObject);
            if (Singleton<T>.instance == this)
            {
                m_Instance = null;
            }

            return;
        }
    }

    // Return Prefab Instance Game Object...
    public virtual GameObject getPrefabInst()
    {
        return null;
    }
}
