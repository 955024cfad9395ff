/*
 * Plays the catch audio in order: stop the chase loop, roar, wait a set delay, then slap.
 */
using System.Collections;
using UnityEngine;

public class OnCaughtSound : MonoBehaviour
{
    [Tooltip("Drag the enemy's EnemyAudio component here.")]
    public EnemyAudio enemyAudio;

    [Tooltip("How long to wait after roar before playing the slap sound.")]
    public float delayBetweenRoarAndSlap = 1.5f;

    public void PlayCatchSounds()
    {
        // Each call starts a separate coroutine. Deactivating or destroying this GameObject during
        // the wait cancels the slap.
        StartCoroutine(CatchSoundRoutine());
    }

    IEnumerator CatchSoundRoutine()
    {
        if (enemyAudio == null) yield break;

        enemyAudio.StopChaseStinger();
        enemyAudio.PlayRoar();

        yield return new WaitForSeconds(delayBetweenRoarAndSlap);

        enemyAudio.PlaySlap();
    }
}
