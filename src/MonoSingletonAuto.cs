using UnityEngine;

/// <summary>
/// A manager that exists once and is created on first use, on its own object that survives scene loads.
/// </summary>
public abstract class MonoSingletonAuto<T> : MonoBehaviour where T : MonoBehaviour
{
    private static T instance;

    public static T Instance
    {
        get
        {
            if (instance == null)
            {
                Create();
            }
            return instance;
        }
    }

    public static bool ValidInstance()
    {
        return instance != null;
    }

    public static T Create()
    {
        if (instance == null)
        {
            instance = FindObjectOfType<T>();
            if (instance == null)
            {
                // Added while inactive so that Instance is set before the manager's Awake runs.
                var holder = new GameObject(typeof(T).Name);
                if (SingletonGlobals.Root != null)
                {
                    holder.transform.SetParent(SingletonGlobals.Root.transform, false);
                }
                else
                {
                    DontDestroyOnLoad(holder);
                }
                holder.SetActive(false);
                instance = holder.AddComponent<T>();
                holder.SetActive(true);
                (instance as MonoSingletonAuto<T>)?.OnCreate();
            }
        }
        return instance;
    }

    public virtual void OnCreate()
    {
    }
}
