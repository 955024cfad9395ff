/*
 * Plays every enemy sound through one shared AudioSource. Event sounds are random one-shot clips
 * picked from per-event arrays. The chase clip is set as the source's looping clip, so it can be
 * stopped later. Footsteps come from a countdown that the caller advances every frame through
 * UpdateFootsteps. Each footstep also raises an AI sound event so that other enemies can react to
 * it.
 */
using UnityEngine;

public class EnemyAudio : MonoBehaviour
{
    [Header("Audio Source")]
    [Tooltip("Single AudioSource used for every enemy sound, including the chase stinger.")]
    public AudioSource audioSource;

    [Header("Idle / Investigate Sounds")]
    public AudioClip[] idleSounds;
    public AudioClip[] investigateSounds;

    [Header("Footsteps")]
    public AudioClip[] footstepSounds;
    [Tooltip("Base seconds between footstep sounds")]
    public float footstepInterval = 0.5f;
    [Tooltip("How far this enemy's OWN footsteps travel for other enemies' hearing purposes. This enemy itself will never hear these (see EnemyHearing's 'Ignored Sound Sources').")]
    public float footstepHearingRadius = 6f;

    [Header("Chase Stinger")]
    [Tooltip("Played on loop for the whole chase via audioSource.clip/.Play() - deliberately NOT a PlayOneShot, so StopChaseStinger() always has something real to silence. A one-shot here would often finish on its own well before the player is actually caught, making Stop() a no-op.")]
    public AudioClip chaseStinger;

    [Header("Catch Sounds")]
    [Tooltip("Random growl/roar clip, played when the Roar animation triggers.")]
    public AudioClip[] roarSounds;
    [Tooltip("Random slap/attack clip, played when the Attack animation triggers.")]
    public AudioClip[] slapSounds;

    /// <summary>
    /// Starts at 0, so the first frame the enemy moves plays a footstep at once.
    /// </summary>
    private float footstepTimer = 0f;

    public void PlayRandomIdle()
    {
        PlayRandom(idleSounds);
    }

    public void PlayInvestigate()
    {
        PlayRandom(investigateSounds);
    }

    public void PlayRoar()
    {
        PlayRandom(roarSounds);
    }

    public void PlaySlap()
    {
        PlayRandom(slapSounds);
    }

    public void PlayChaseStinger()
    {
        if (chaseStinger == null || audioSource == null)
        {
            return;
        }
        // Assigning the clip replaces whatever was set before, and calling Play again restarts the
        // loop from the beginning. One-shot clips layer on top of it.
        audioSource.clip = chaseStinger;
        audioSource.loop = true;
        audioSource.Play();
    }

    // Called by the catch sequence right when the actual Roar animation starts - the
    // looping stinger should stop along with the end of the chase, not keep playing
    // right through the roar/slap that follows.
    public void StopChaseStinger()
    {
        if (audioSource != null)
        {
            audioSource.Stop();
        }
    }

    // Speed-based footsteps: a higher speed multiplier makes the steps come faster.
    public void UpdateFootsteps(bool isMoving, float speedMultiplier = 1f)
    {
        // The early return leaves the timer untouched. When the enemy starts moving again, it
        // finishes the old countdown instead of stepping immediately.
        if (!isMoving || footstepSounds == null || footstepSounds.Length == 0) return;

        // The multiplier scales how fast the timer drains. With footstepInterval 0.5 and
        // speedMultiplier 2, it drains 1 per second, so a step plays every 0.25 s.
        footstepTimer -= Time.deltaTime * speedMultiplier;
        if (footstepTimer <= 0f)
        {
            PlayRandom(footstepSounds);
            // Also tell OTHER enemies' hearing about this one.
            AISoundEvents.EmitSound(transform.position, footstepHearingRadius, 1, gameObject);
            // The timer is reset to the full interval instead of having the interval added, so any
            // overshoot below zero is dropped.
            footstepTimer = footstepInterval;
        }
    }

    void PlayRandom(AudioClip[] clips)
    {
        if (clips == null || clips.Length == 0 || audioSource == null) return;

        // The integer Random.Range excludes its upper bound, so the pick is always a valid index
        // from 0 to Length-1.
        AudioClip clip = clips[Random.Range(0, clips.Length)];
        // A null slot plays nothing for that call, and no other clip is tried.
        if (clip != null)
        {
            audioSource.PlayOneShot(clip);
        }
    }
}
