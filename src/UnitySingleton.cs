using UnityEngine;

/// <summary>
/// One object of type T: the one in the scene, or else a new one that is kept across scenes.
/// </summary>
public class UnitySingleton<T> : MonoBehaviour where T : MonoBehaviour
{
    static T uniqueInstance;

    public static T instance
    {
        get
        {
            if (!uniqueInstance)
                uniqueInstance = FindObjectOfType<T>();
            if (!uniqueInstance)
            {
                uniqueInstance = new GameObject(typeof(T).Name).AddComponent<T>();
                DontDestroyOnLoad(uniqueInstance.gameObject);
            }
            return uniqueInstance;
        }
    }
}
