using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Loads the game's scenes; isActive while a load is under way. It lives across scenes.
/// </summary>
public class Preload : MonoBehaviour
{
    public static Preload instance;
    public bool isActive;

    void Awake()
    {
        instance = this;
        DontDestroyOnLoad(gameObject);
    }

    public void LoadScene(string sceneName, bool showLoadingScreen)
    {
        isActive = true;
        StartCoroutine(LoadSceneCR(sceneName));
    }

    IEnumerator LoadSceneCR(string sceneName)
    {
        // The scene loads on the next frame, as Unity's own load does.
        yield return null;
        SceneManager.LoadScene(sceneName);
        isActive = false;
    }
}
