using UnityEngine;

/// <summary>
/// A manager that exists once: the one a scene holds, else one created on first use.
/// </summary>
public abstract class UnitySingleton<T> : MonoBehaviour where T : MonoBehaviour
{
    private static T instance;

    public static T Instance
    {
        get
        {
            if (instance == null)
            {
                instance = FindObjectOfType<T>();
                if (instance == null)
                {
                    var holder = new GameObject(typeof(T).Name);
                    DontDestroyOnLoad(holder);
                    instance = holder.AddComponent<T>();
                }
            }
            return instance;
        }
    }
}
