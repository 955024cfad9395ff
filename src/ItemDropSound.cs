/*
 * Plays a drop clip and emits an AI sound event at the item's position on collision. The first
 * collision after MarkAsDropped counts whatever its speed; other collisions count only at or above
 * minImpactVelocity.
 */
using UnityEngine;

[RequireComponent(typeof(Rigidbody))]
public class ItemDropSound : MonoBehaviour
{
    [Header("Audio Settings")]
    public AudioSource audioSource;
    public AudioClip dropClip;

    [Header("AI Sound Emission")]
    [Tooltip("How far Granny can hear this item drop")]
    public float soundRadius = 18f;

    [Tooltip("Priority 2 or higher ensures Granny prioritizes/only reacts to item drops")]
    public int dropPriority = 2;

    [Tooltip("Minimum impact velocity needed to make a drop sound")]
    public float minImpactVelocity = 1f;

    private bool wasDroppedByPlayer = false;

    public void MarkAsDropped()
    {
        wasDroppedByPlayer = true;
    }

    void OnCollisionEnter(Collision collision)
    {
        if (!wasDroppedByPlayer && collision.relativeVelocity.magnitude < minImpactVelocity)
            return;

        PlayDropSound();

        // Cleared after one sound, so later bounces again need the minimum impact speed.
        wasDroppedByPlayer = false;
    }

    public void PlayDropSound()
    {
        if (audioSource != null && dropClip != null)
            audioSource.PlayOneShot(dropClip);

        // The event is emitted even when no audio source or clip is assigned.
        AISoundEvents.EmitSound(transform.position, soundRadius, dropPriority, gameObject);
    }
}
