/*
 * Drives the Animator's look-at IK from the parent EnemyAI's current state. Update advances two
 * timers: the hold time for a random head turn and the phase of a sinusoidal sweep. OnAnimatorIK,
 * which Unity runs during the IK pass, picks a goal point and weight for the current state. It
 * then eases the applied weight and point toward that goal. Start must cache the Animator and
 * EnemyAI first, and if no EnemyAI is found in the parents, both methods do nothing.
 */
using UnityEngine;

[RequireComponent(typeof(Animator))]
public class EnemyLookIK : MonoBehaviour
{
    [Header("IK Settings")]
    [Range(0f, 1f)] public float maxLookWeight = 1f;
    public float blendSpeed = 4f;
    public float headHeight = 1.6f;
    public float lookDistance = 5f;

    [Header("Look Weights (Fine-Tuning)")]
    [Range(0f, 1f)] public float bodyWeight = 0.2f;
    [Range(0f, 1f)] public float headWeight = 0.8f;
    [Range(0f, 1f)] public float eyesWeight = 1.0f;
    [Range(0f, 1f)] public float clampWeight = 0.5f;

    [Header("Random Head Turns (Patrol/Idle)")]
    public bool enableRandomHeadTurns = true;
    public float randomTurnIntervalMin = 3f;
    public float randomTurnIntervalMax = 6f;
    public float maxRandomYawAngle = 40f;
    public float maxRandomPitchAngle = 15f;

    [Header("Head Sweep (Investigate)")]
    public bool enableHeadSweep = true;
    public float sweepSpeed = 2f;
    public float sweepMaxAngle = 45f;

    private Animator animator;
    private EnemyAI enemyAI;

    private float currentWeight = 0f;
    private Vector3 currentLookPosition;

    private float randomTurnTimer = 0f;
    private float randomYaw = 0f;
    private float randomPitch = 0f;
    private float sweepTimer = 0f;

    void Start()
    {
        animator = GetComponent<Animator>();
        enemyAI = GetComponentInParent<EnemyAI>();
        
        // Seeds the look point ahead of the head. Without this, the first blend would pull the
        // gaze from the world origin.
        currentLookPosition = transform.position + transform.forward * lookDistance + Vector3.up * headHeight;
        // The first head turn waits a random time between the interval minimum and maximum.
        randomTurnTimer = Random.Range(randomTurnIntervalMin, randomTurnIntervalMax);
    }

    void Update()
    {
        if (enemyAI == null) return;

        // Countdown timer for random head turns
        if (enableRandomHeadTurns)
        {
            randomTurnTimer -= Time.deltaTime;
            if (randomTurnTimer <= 0f)
            {
                // The new yaw and pitch hold until the timer runs out again, and OnAnimatorIK
                // reads them only in Idle and Patrol.
                randomYaw = Random.Range(-maxRandomYawAngle, maxRandomYawAngle);
                randomPitch = Random.Range(-maxRandomPitchAngle, maxRandomPitchAngle);
                randomTurnTimer = Random.Range(randomTurnIntervalMin, randomTurnIntervalMax);
            }
        }

        // Runs in every state, so the sweep's phase keeps advancing even when no sweep is shown.
        sweepTimer += Time.deltaTime;
    }

    void OnAnimatorIK(int layerIndex)
    {
        if (animator == null || enemyAI == null) return;

        // Defaults to the current point, so a state that sets no goal (for example Chase without a
        // player) keeps the gaze where it is and only fades the weight to 0.
        Vector3 goalLookPosition = currentLookPosition;
        float goalWeight = 0f;

        switch (enemyAI.CurrentState)
        {
            case EnemyAI.EnemyState.Chase:
                // Always looks fixed on player and tracks them around corners
                if (enemyAI.player != null)
                {
                    goalLookPosition = enemyAI.player.position + Vector3.up * 1.5f;
                    goalWeight = maxLookWeight;
                }
                break;

            case EnemyAI.EnemyState.Investigate:
                // If stopped at destination: Sweeping Head-Turn scan (Gaze stays forward relative to body!)
                if ((enemyAI.agent == null || enemyAI.agent.velocity.magnitude < 0.1f) && enableHeadSweep)
                {
                    // With sweepSpeed 2 and sweepMaxAngle 45, the angle is sin(2t)·45. It swings
                    // between -45 and +45 degrees, and a full cycle takes about 3.14 s.
                    float currentSweepAngle = Mathf.Sin(sweepTimer * sweepSpeed) * sweepMaxAngle;
                    Vector3 turnedDir = Quaternion.Euler(0f, currentSweepAngle, 0f) * transform.forward;
                    goalLookPosition = transform.position + Vector3.up * headHeight + turnedDir * lookDistance;
                    goalWeight = maxLookWeight * 0.9f;
                }
                else if (enemyAI.agent != null)
                {
                    // While moving: Look forward into direction of destination (keeps neck straight!)
                    goalLookPosition = enemyAI.agent.destination + Vector3.up * headHeight;
                    goalWeight = maxLookWeight * 0.7f;
                }
                break;

            case EnemyAI.EnemyState.Search:
                // Actively sweeps head left/right while reaching search points
                if (enemyAI.agent != null)
                {
                    // Search sweeps 1.2 times faster at half the amplitude. With the defaults that
                    // gives ±22.5 degrees and a period of about 1.31 s.
                    float currentSweepAngle = Mathf.Sin(sweepTimer * sweepSpeed * 1.2f) * (sweepMaxAngle * 0.5f);
                    Vector3 turnedDir = Quaternion.Euler(0f, currentSweepAngle, 0f) * transform.forward;
                    // The 2 m offset sits on top of the destination, so the gaze swings around the
                    // target point rather than around the enemy.
                    goalLookPosition = enemyAI.agent.destination + Vector3.up * headHeight + turnedDir * 2f;
                    goalWeight = maxLookWeight * 0.8f;
                }
                break;

            case EnemyAI.EnemyState.Idle:
            case EnemyAI.EnemyState.Patrol:
                // Random occasional head turns
                if (enableRandomHeadTurns)
                {
                    Quaternion randomRotation = Quaternion.Euler(randomPitch, randomYaw, 0f);
                    // Multiplying by the enemy's rotation makes the random angles relative to its
                    // facing. A positive pitch about X tilts the gaze downward.
                    Vector3 turnedDir = transform.rotation * randomRotation * Vector3.forward;
                    goalLookPosition = transform.position + Vector3.up * headHeight + turnedDir * lookDistance;
                    goalWeight = maxLookWeight * 0.6f;
                }
                else
                {
                    // Resetting the point to straight ahead means a later blend starts from a
                    // neutral gaze.
                    goalLookPosition = transform.position + transform.forward * lookDistance + Vector3.up * headHeight;
                    goalWeight = 0f;
                }
                break;

            default:
                goalLookPosition = transform.position + transform.forward * lookDistance + Vector3.up * headHeight;
                goalWeight = 0f;
                break;
        }

        // Smoothly blend weights and positions
        currentWeight = Mathf.MoveTowards(currentWeight, goalWeight, blendSpeed * Time.deltaTime);
        currentLookPosition = Vector3.Lerp(currentLookPosition, goalLookPosition, blendSpeed * Time.deltaTime);

        // Apply clean, individual weights
        animator.SetLookAtWeight(
            currentWeight,
            bodyWeight,
            headWeight,
            eyesWeight,
            clampWeight
        );
        // The first weight scales the body, head and eyes weights. A clampWeight of 0.5 limits how
        // far the look can twist, halfway between no limit and no motion.
        animator.SetLookAtPosition(currentLookPosition);
    }
}
