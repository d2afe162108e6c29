using UnityEngine;
using System.Collections;
using UnityEngine.SceneManagement;

/// <summary>
/// On device the main scene preloads in the background and appears only when LoadLevel is called.
/// In the editor it loads synchronously at that call.
/// </summary>
public class EarthVRLoadScene : MonoBehaviour
{
    bool GoToLevel;
    AsyncOperation asyncLoad;
    // Use this for initialization
    void Start()
    {
        GoToLevel = false;
        if (!Application.isEditor)
        {
            StartCoroutine(LoadYourAsyncScene());
        }
       
    }

    public void LoadLevel()
    {
        if(Application.isEditor)
        {
            SceneManager.LoadScene("SceneMain");
        }
        else
        {
            // asyncLoad is assigned in Start, so on device LoadLevel must not run before Start.
            asyncLoad.allowSceneActivation = true;
        }
        
        GoToLevel = true;
    }


    IEnumerator LoadYourAsyncScene()
    {
        // The Application loads the Scene in the background as the current Scene runs.
        // This is particularly good for creating loading screens.
        asyncLoad = SceneManager.LoadSceneAsync("SceneMain", LoadSceneMode.Single);
        // While activation is held, isDone stays false, so the loop ends only through GoToLevel.
        asyncLoad.allowSceneActivation = false;
        // Wait until the asynchronous scene fully loads
        while (!asyncLoad.isDone && !GoToLevel)
        {
            yield return null;
        }
    }
}
