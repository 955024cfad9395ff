using UnityEngine;

public class EnemyVision : MonoBehaviour
{
    [Header("Player Reference")]
    [Tooltip("Drag your ACTUAL Player object here manually. No tag searching is used.")]
    public Transform player;

    [Tooltip("Total field of view angle in degrees")]
    public float viewAngle = 100f;

    [Tooltip("Maximum distance enemy can see")]
    public float viewDistance = 15f;

    [Header("Vision Settings")]
    [Tooltip("Empty transform placed at enemy's eye/head level, facing forward")]
    public Transform eyeTransform;

    [Header("Layers")]
    [Tooltip("Layer(s) that block vision (walls, doors, furniture)")]
    public LayerMask obstacleMask;

    [Tooltip("Layer the Player object is on")]
    public LayerMask playerMask;

    [Header("Solid Objects (blocks vision AND requires physical clearance)")]
    [Tooltip("Objects on this layer both block the enemy's vision (combined with Obstacle Mask above) AND make the enemy keep a small real-world gap from them so it doesn't visually clip through - see EnemyAI's 'Clearance From Solid Objects' settings.")]
    public LayerMask solidObstacleMask;

    [Tooltip("How long player must be continuously visible before fully 'detected'")]
    public float detectionTime = 1.5f;

    [Tooltip("How fast detection meter drops when player leaves sight")]
    public float detectionDecayRate = 1f;

    [Tooltip("Tag used on obstacle objects (e.g. vents). Safety-net fallback ONLY: if a raycast finds nothing on the layer masks above (meaning an obstacle's layer wasn't added to them), this catches it anyway by tag so it still correctly blocks vision. Leave empty to disable.")]
    public string obstacleTag = "Obstacle";

    [Header("Debug")]
    public bool showVisionGizmo = true;

    private float detectionMeter = 0f;

    /// <summary>
    /// 0 to 1 fill ratio; a zero or negative detectionTime gives 0 to avoid dividing by zero.
    /// </summary>
    public float DetectionProgress => detectionTime <= 0f ? 0f : detectionMeter / detectionTime;

    void Start()
    {
        // Auto-detect obstacle layer mask: everything that isn't the Player layer itself
        if (obstacleMask.value == 0)
        {
            obstacleMask = ~0; // Everything
            if (playerMask.value != 0)
            {
                obstacleMask &= ~playerMask; // Exclude player from blocking own vision
            }
        }
    }

    void Update()
    {
        if (player == null)
        {
            // Gradually clear detection memory if player is missing
            detectionMeter = Mathf.Clamp(detectionMeter - Time.deltaTime * detectionDecayRate, 0f, detectionTime);
            return;
        }

        if (CanRawSeePlayer())
        {
            detectionMeter += Time.deltaTime;
        }
        else
        {
            // Clamping below stops the meter building up a hidden reserve above detectionTime or
            // sinking below zero.
            detectionMeter -= Time.deltaTime * detectionDecayRate;
        }

        detectionMeter = Mathf.Clamp(detectionMeter, 0f, detectionTime);
    }

    // Returns TRUE only if player has been visible continuously for the required detection time
    public bool CanSeePlayer()
    {
        // Needs a full meter: at 1.5 seconds detection, seeing the player for 1.5 continuous
        // seconds, or longer after brief gaps, decays it at detectionDecayRate.
        return player != null && detectionMeter >= detectionTime;
    }

    // Instant raw visibility check (used to build detection meter up/down)
    public bool CanRawSeePlayer()
    {
        if (player == null || eyeTransform == null) return false;

        Vector3 toPlayer = player.position - eyeTransform.position;
        float distance = toPlayer.magnitude;

        // 1. Distance check
        if (distance > viewDistance) return false;

        // Player is essentially on top of the eye position: Vector3.Angle is undefined for
        // a zero vector and can throw/return NaN, so bail out explicitly instead of relying
        // on odd angle/raycast behavior at this degenerate edge case.
        if (distance < 0.01f) return false;

        // 2. Angle Check (checking horizontal plane only)
        Vector3 flatToPlayer = new Vector3(toPlayer.x, 0f, toPlayer.z);
        // Eye pitch is dropped, so a tilted head does not narrow the cone.
        Vector3 flatForward = new Vector3(eyeTransform.forward.x, 0f, eyeTransform.forward.z);

        // Player straight above or below the eye has no horizontal direction to measure an angle
        // against.
        if (flatToPlayer.sqrMagnitude < 0.0001f) return false;

        float angle = Vector3.Angle(flatForward, flatToPlayer);
        // viewAngle is the full cone, so 100 allows up to 50 degrees on each side.
        if (angle > viewAngle * 0.5f) return false; // Outside angular cone

        // 3. Raycast Check - from the eye directly towards the player's ACTUAL 3D position
        // (no extra upward offset baked in, so detection stays accurate at any distance without
        // being thrown off by a slightly aggressive vertical nudge)
        LayerMask combinedMask = obstacleMask | solidObstacleMask | playerMask;

        // The raycast reports the closest object it collides with first
        if (Physics.Raycast(eyeTransform.position, toPlayer.normalized, out RaycastHit hit, distance, combinedMask))
        {
            // 1. If closest object hit IS Player, see player successfully
            if (((1 << hit.collider.gameObject.layer) & playerMask) != 0)
            {
                return true;
            }

            // 2. Otherwise, something nearer than the player blocks the line of sight
            return false;
        }

        // SAFETY NET FALLBACK: if nothing hit ANY obstacle layer mask, do a raw all-layer ray
        // and specifically check whether it struck a tagged obstacle before reaching the player
        // (catches cases where a furniture mesh's layer was never actually added to the inspector list).
        if (!string.IsNullOrEmpty(obstacleTag) && Physics.Raycast(eyeTransform.position, toPlayer.normalized, out RaycastHit tagHit, distance))
        {
            if (tagHit.collider.CompareTag(obstacleTag))
            {
                return false;
            }
        }

        // Clean view: player is in front of us and is our nearest object!
        return playerMask.value != 0;
    }

    public Vector3 GetPlayerPosition()
    {
        // With no player, the enemy's own position comes back as a harmless default.
        return player != null ? player.position : transform.position;
    }

    void OnDrawGizmosSelected()
    {
        if (!showVisionGizmo || eyeTransform == null) return;

        Gizmos.color = new Color(1f, 1f, 0f, 0.3f);
        Gizmos.DrawWireSphere(eyeTransform.position, viewDistance);

        // Independent rays cast from the eye across the view angle
        LayerMask combinedDebugMask = obstacleMask | solidObstacleMask;
        int rayCount = 24; // Perfectly clean spread coverage across view angle span
        float stepAngle = viewAngle / rayCount;

        // Runs to rayCount inclusive, giving 25 rays so both edges of the cone are drawn.
        for (int i = 0; i <= rayCount; i++)
        {
            float rayAngle = -viewAngle * 0.5f + (stepAngle * i);
            Vector3 rayDir = Quaternion.Euler(0, rayAngle, 0) * eyeTransform.forward;

            if (Physics.Raycast(eyeTransform.position, rayDir, out RaycastHit rayHit, viewDistance, combinedDebugMask))
            {
                Gizmos.color = Color.red; // Blocked ray shows red highlight
                Gizmos.DrawLine(eyeTransform.position, rayHit.point);
                Gizmos.DrawSphere(rayHit.point, 0.06f);
            }
            else
            {
                Gizmos.color = new Color(1f, 0.9f, 0f, 0.4f); // Free spot shows yellow highlight
                Gizmos.DrawLine(eyeTransform.position, eyeTransform.position + (rayDir * viewDistance));
            }
        }
    }
}
