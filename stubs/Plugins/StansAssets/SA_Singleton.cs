// Stand-in for Stan's Assets' singleton bases (SA_Singleton<T>, and IOS Native's ISN_Singleton<T>),
// written from the game's calls.
using UnityEngine;

/// <summary>
/// A manager reached only through the singleton is created on first use, on its own object that
/// survives level loads.
/// </summary>
public abstract class SA_Singleton<T> : MonoBehaviour where T : MonoBehaviour
{
    protected static T _instance;

    public static T instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType<T>();
            }
            if (_instance == null)
            {
                _instance = new GameObject(typeof(T).Name).AddComponent<T>();
                DontDestroyOnLoad(_instance.gameObject);
            }
            return _instance;
        }
    }

    public static T Instance
    {
        get { return instance; }
    }
}

/// <summary>
/// Same as SA_Singleton; HasInstance tells whether the object exists without creating it.
/// </summary>
public abstract class ISN_Singleton<T> : SA_Singleton<T> where T : MonoBehaviour
{
    public static bool HasInstance
    {
        get { return _instance != null; }
    }
}
