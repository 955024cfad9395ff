using UnityEngine;

public class EnemyHearing : MonoBehaviour
{
    [Header("Hearing Settings")]
    [Tooltip("How far this enemy can hear sounds from")]
    public float hearingRadius = 20f;

    [Tooltip("Only react to sounds at or above this priority (Set to 2 to ONLY hear dropped items)")]
    public int minPriorityToHear = 2;

    [Tooltip("How long the enemy remembers a heard sound position")]
    public float soundMemoryTime = 8f;

    [Tooltip("Minimum seconds between reacting to new sounds")]
    public float hearingCooldown = 0.5f;

    [Tooltip("How long the red marker stays in the scene")]
    public float markerLifetime = 5f;

    [Header("Drop Marker Settings")]
    [Tooltip("Optional visual prefab (like a red marker dot) spawned at drop position. Leave empty if using Gizmos only.")]
    public GameObject redMarkerPrefab;

    [Header("Ignored Sound Sources")]
    public GameObject[] ignoredSources;

    [Header("Debug")]
    public bool showHearingGizmo = true;

    private Vector3 lastHeardPosition;
    private float lastHeardTime = -999f;
    private float lastReactionTime = -999f;
    private int lastHeardPriority = 0;
    private bool hasHeardSound = false;
    private GameObject currentMarkerInstance;

    void OnEnable()
    {
        AISoundEvents.OnSoundEmitted += HandleSound;
    }

    void OnDisable()
    {
        AISoundEvents.OnSoundEmitted -= HandleSound;
    }

    /// <summary>
    /// Filters run in order: ignored source, priority, distance, then cooldown. A sound dropped by
    /// an earlier filter never starts the cooldown.
    /// </summary>
    void HandleSound(Vector3 position, float radius, int priority, GameObject source)
    {
        // Ignore self-emitted sounds and anything from the ignored sources list.
        if (IsIgnoredSource(source))
        {
            return;
        }

        // 1. Priority threshold check
        if (priority < minPriorityToHear)
        {
            return;
        }

        // 2. Calculate physical distance to source
        float distance = Vector3.Distance(transform.position, position);

        // 3. Distance threshold check (emitter must be within our hearing range, and its own radius)
        if (distance > hearingRadius || distance > radius)
        {
            return;
        }

        // 4. Priority and Cooldown Filter Check
        // If a new sound arrives, update memory if:
        // - It has a HIGHER priority than what we are currently tracking (ignoring cooldowns)
        // - OR the cooldown has safely expired
        bool isCooldownDone = (Time.time - lastReactionTime >= hearingCooldown);
        // Strictly higher, so a sound of the same priority arriving within the cooldown is
        // ignored.
        bool isHigherPriority = (priority > lastHeardPriority);

        if (!isCooldownDone && !isHigherPriority)
        {
            // Ignore lower priority sounds if we are currently still processing a cooldown
            return;
        }

        // Passed checks! Update our memory and reaction time
        lastHeardPosition = position;
        lastHeardTime = Time.time;
        lastReactionTime = Time.time;
        lastHeardPriority = priority;
        hasHeardSound = true;

        // Optional: Spawn a red marker visual in the game
        SpawnRedMarker(position);
    }

    void SpawnRedMarker(Vector3 position)
    {
        if (redMarkerPrefab == null) return;

        // Destroy existing marker so there is only one per drop
        if (currentMarkerInstance != null)
        {
            Destroy(currentMarkerInstance);
        }

        // The small lift keeps the marker from clipping into the floor it lies on.
        currentMarkerInstance = Instantiate(redMarkerPrefab, position + Vector3.up * 0.05f, Quaternion.identity);
        // Timed destroy; if a newer sound comes first, the marker is destroyed early in
        // SpawnRedMarker instead.
        Destroy(currentMarkerInstance, markerLifetime);
    }

    bool IsIgnoredSource(GameObject source)
    {
        // A sound with no source is never ignored, not even by the self check.
        if (source == null)
        {
            return false;
        }

        // Ignore self-emitted sounds (footsteps this enemy itself made).
        if (source == gameObject)
        {
            return true;
        }

        if (ignoredSources == null)
        {
            return false;
        }

        foreach (GameObject ignored in ignoredSources)
        {
            if (ignored == null)
            {
                continue;
            }

            // IsChildOf also matches the transform itself and any deeper descendant, so listing a
            // root ignores its whole hierarchy.
            if (source == ignored || source.transform.IsChildOf(ignored.transform))
            {
                return true;
            }
        }

        return false;
    }

    // Automatically forgets heard sounds after (soundMemoryTime) ends
    public bool TryGetHeardSound(out Vector3 position)
    {
        // The out value is always set to the last position, even when false is returned.
        position = lastHeardPosition;

        // Return false if we never heard anything
        if (!hasHeardSound)
        {
            return false;
        }

        // Check if memory has expired
        if (Time.time - lastHeardTime > soundMemoryTime)
        {
            hasHeardSound = false; // Forget sound after memory limit
            return false;
        }

        return true;
    }

    // The enemy calls this once it has actually reached the reported sound (or decides
    // to give up on it), so the very same footstep doesn't keep kicking it back into
    // Investigate forever - it only reacts to a NEW sound event from then on.
    public void ClearHeardSound()
    {
        hasHeardSound = false;
        // Resetting priority lets the next sound of any hearable priority pass even within the
        // cooldown.
        lastHeardPriority = 0;
    }

    void OnDrawGizmosSelected()
    {
        if (!showHearingGizmo) return;

        Gizmos.color = new Color(0f, 1f, 1f, 0.3f);
        Gizmos.DrawWireSphere(transform.position, hearingRadius);

        if (hasHeardSound)
        {
            Gizmos.color = Color.red;
            Gizmos.DrawSphere(lastHeardPosition, 0.4f);
            Gizmos.DrawLine(transform.position, lastHeardPosition);
        }
    }
}
