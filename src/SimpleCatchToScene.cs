/*
 * On the first catch, sets the animator's attack bool, plays a slap and loads the named scene. Any
 * later call does nothing.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class SimpleCatchToScene : MonoBehaviour
{
    [Tooltip("The enemy's Animator (must have an 'attack' bool).")]
    public Animator enemyAnimator;

    [Tooltip("Optional - the enemy's EnemyAudio, to play the slap sound.")]
    public EnemyAudio enemyAudio;

    [Tooltip("Exact name of the scene to load after being caught. Must be in Build Settings -> Scenes In Build.")]
    public string sceneToLoad;

    private bool hasTriggered = false;

    public void OnPlayerCaught()
    {
        if (hasTriggered) return;
        // The flag is set before any work, so repeated calls before the scene changes return
        // immediately.
        hasTriggered = true;

        if (enemyAnimator != null)
        {
            enemyAnimator.SetBool("attack", true);
        }

        if (enemyAudio != null)
        {
            enemyAudio.PlaySlap();
        }

        if (!string.IsNullOrEmpty(sceneToLoad))
        {
            // Single-mode loading replaces the current scene, which unloads this enemy and its
            // audio as well.
            SceneManager.LoadScene(sceneToLoad);
        }
        else
        {
            Debug.LogWarning("[SimpleCatchToScene] Scene To Load is empty - set it in the Inspector.", this);
        }
    }
}
