/*
 * Loads the scene named in sceneName when LoadAssignedScene is called, or logs a warning if the
 * name is empty.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI; 

public class SceneSwitcher : MonoBehaviour
{
    [Tooltip("Type the exact name of the scene to load")]
    public string sceneName; 

    public void LoadAssignedScene()
    {
        if (!string.IsNullOrEmpty(sceneName))
        {
            // The name must match a scene included in the build, or Unity reports an error and
            // loads nothing.
            SceneManager.LoadScene(sceneName);
        }
        else
        {
            Debug.LogWarning("Scene name is empty! Please assign a scene name in the Inspector.");
        }
    }
}
