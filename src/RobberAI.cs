/*
 * Drives a NavMeshAgent enemy through a state machine: it walks between patrol points, waits at
 * each, walks to reported noises, chases the player while seeing them, and runs a timed attack
 * once close. Update lets sight of an unhidden player force Chase, then ticks the current state.
 * EnterState applies each state's speed, stop flag and destination. The attack coroutine sets a
 * flag that halts Update and noise handling, and animator bools and audio follow the state.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.AI;

public class RobberAI : MonoBehaviour
{
    public enum RobberState
    {
        Patrol,
        IdleAtPoint,
        InvestigateNoise,
        Chase,
        Attack,
    }

    [Header("References")]
    public NavMeshAgent agent;
    public Animator animator; // optional — drives walk/idle/chase/crawl/hit anims
    public Transform player;
    public PlayerController playerController; // optional — needed for hide check
    public Transform[] patrolPoints;
    public LayerMask visionBlockers;

    [Header("Vision")]
    public float detectionRange = 10f;
    public float viewAngle = 110f;

    [Header("Timings")]
    public float idleAtPointTime = 3.5f; // how long she rests at each patrol point
    public float investigateDuration = 4f; // how long she checks a noise before giving up
    public float attackDistance = 1.6f; // close enough to catch the player
    public float growlDuration = 1.8f; // crawl + growl before hit
    public float hitDuration = 1.2f; // hit-anim + SFX before game over

    [Header("Speed")]
    public float patrolSpeed = 2f;
    public float chaseSpeed = 4f;

    [Header("Audio")]
    public AudioSource footstepsAudio;
    public AudioSource chaseMusicAudio;
    public AudioSource growlAudio;
    public AudioSource hitAudio;

    /// <summary>
    /// stateTimer counts down only for IdleAtPoint and InvestigateNoise; patrolIndex survives
    /// chases, so patrol resumes at the same point.
    /// </summary>
    RobberState state;
    int patrolIndex;
    float stateTimer;
    Vector3 investigatePoint;
    /// <summary>
    /// Set by AttackSequence and never cleared in this class, so once set Update returns
    /// immediately from then on.
    /// </summary>
    bool attackSequenceRunning;

    void Start()
    {
        if (agent == null) agent = GetComponent<NavMeshAgent>();
        state = RobberState.Patrol;
        SetPatrolDestination();
    }

    void Update()
    {
        if (player == null || agent == null || attackSequenceRunning) return;

        // Sight needs the view cone plus a clear ray, and a hidden player is never seen; with no
        // playerController the hide check is skipped.
        bool sees = CanSeePlayer() && (playerController == null || !playerController.IsHidden());
        // Re-entering Chase on every frame the player is seen resets speed and unstops the agent,
        // so sight overrides patrol, idle and investigation at once.
        if (sees && state != RobberState.Attack) EnterState(RobberState.Chase);

        switch (state)
        {
            case RobberState.Patrol: TickPatrol(); break;
            case RobberState.IdleAtPoint: TickIdleAtPoint(); break;
            case RobberState.InvestigateNoise: TickInvestigate(); break;
            case RobberState.Chase: TickChase(sees); break;
            case RobberState.Attack: break; // coroutine is driving her during this window
        }

        UpdateAnimationAndSound();
    }

    // --- Noise hook ---

    /// <summary>
    /// Makes the AI path toward a noise source and briefly investigate it.
    /// Ignored while chasing/attacking/mid attack-sequence (noises shouldn't break a chase).
    /// </summary>
    public void OnNoiseHeard(Vector3 source)
    {
        if (state == RobberState.Chase || state == RobberState.Attack || attackSequenceRunning) return;
        investigatePoint = source;
        EnterState(RobberState.InvestigateNoise);
    }

    // --- State logic ---

    void TickPatrol()
    {
        if (patrolPoints == null || patrolPoints.Length == 0) return;
        // pathPending guards against reading remainingDistance before the new path is computed.
        if (!agent.pathPending && agent.remainingDistance <= 0.3f)
            EnterState(RobberState.IdleAtPoint);
    }

    void TickIdleAtPoint()
    {
        stateTimer -= Time.deltaTime;
        if (stateTimer <= 0f)
        {
            // Wraps around the list: with three points, index 2 advances to (2+1)%3 = 0.
            patrolIndex = (patrolIndex + 1) % patrolPoints.Length;
            EnterState(RobberState.Patrol);
        }
    }

    void TickInvestigate()
    {
        stateTimer -= Time.deltaTime;
        // Both branches return to Patrol only once the timer runs out, so the noise is abandoned
        // after investigateDuration seconds whether or not the point was reached.
        if (!agent.pathPending && agent.remainingDistance <= 0.4f && stateTimer <= 0f)
        {
            EnterState(RobberState.Patrol);
        }
        else if (stateTimer <= 0f)
        {
            EnterState(RobberState.Patrol);
        }
    }

    void TickChase(bool seesPlayer)
    {
        // Refreshed every frame so the agent tracks a moving player.
        agent.SetDestination(player.position);

        if (Vector3.Distance(transform.position, player.position) <= attackDistance)
        {
            EnterState(RobberState.Attack);
            return;
        }

        // Losing sight goes straight back to Patrol toward the current patrol point, with no
        // search of the last known position.
        if (!seesPlayer) EnterState(RobberState.Patrol);
    }

    void EnterState(RobberState newState)
    {
        state = newState;
        switch (state)
        {
            case RobberState.Patrol:
                agent.isStopped = false;
                agent.speed = patrolSpeed;
                SetPatrolDestination();
                break;
            case RobberState.IdleAtPoint:
                agent.isStopped = true;
                agent.ResetPath();
                stateTimer = idleAtPointTime;
                break;
            case RobberState.InvestigateNoise:
                agent.isStopped = false;
                agent.speed = patrolSpeed;
                stateTimer = investigateDuration;
                agent.SetDestination(investigatePoint);
                break;
            // No destination is set here; TickChase supplies it each frame.
            case RobberState.Chase:
                agent.isStopped = false;
                agent.speed = chaseSpeed;
                break;
            case RobberState.Attack:
                agent.isStopped = true;
                agent.ResetPath();
                StartCoroutine(AttackSequence());
                break;
        }
    }

    // --- Attack: lock the player down, crawl/growl, swing/hit, game over ---

    IEnumerator AttackSequence()
    {
        attackSequenceRunning = true;

        if (playerController != null) playerController.SetMovementEnabled(false);

        // Only the horizontal direction is used so the enemy turns without tilting; a vector
        // shorter than 0.1 units is skipped because LookRotation needs a nonzero direction.
        Vector3 flatToPlayer = player.position - transform.position;
        flatToPlayer.y = 0f;
        if (flatToPlayer.sqrMagnitude > 0.01f) transform.rotation = Quaternion.LookRotation(flatToPlayer);

        if (growlAudio != null) growlAudio.Play();
        SetAnimatorAttackPhase(crawling: true, hitting: false);
        yield return new WaitForSeconds(growlDuration);

        if (hitAudio != null) hitAudio.Play();
        SetAnimatorAttackPhase(crawling: false, hitting: true);
        yield return new WaitForSeconds(hitDuration);

        // With default timings the catch is reported 1.8 + 1.2 = 3.0 seconds after the attack
        // starts; nothing happens if no GameFlowManager instance exists.
        GameFlowManager.Instance?.OnPlayerCaught();
    }

    void SetAnimatorAttackPhase(bool crawling, bool hitting)
    {
        if (animator == null) return;
        animator.SetBool("IsCrawling", crawling);
        animator.SetBool("IsHitting", hitting);
        // Movement bools are forced off; Update no longer runs during the sequence, so these
        // values persist.
        animator.SetBool("IsWalking", false);
        animator.SetBool("IsChasing", false);
    }

    // --- Helpers ---

    void SetPatrolDestination()
    {
        // With no patrol points this does nothing, and TickPatrol also returns early, so the agent
        // stays put in Patrol.
        if (patrolPoints == null || patrolPoints.Length == 0) return;
        agent.SetDestination(patrolPoints[patrolIndex].position);
    }

    bool CanSeePlayer()
    {
        Vector3 toPlayer = player.position - transform.position;
        // Range and cone are checked before the raycast; with viewAngle 110 the cone is 55 degrees
        // each side, so a player 60 degrees off forward is unseen.
        if (toPlayer.magnitude > detectionRange) return false;
        if (Vector3.Angle(transform.forward, toPlayer.normalized) > viewAngle * 0.5f) return false;

        // Cast from 1.6 units above the pivot against the vision blockers and the player's layer.
        // Only the first collider hit counts, so a blocker in between blocks sight.
        if (Physics.Raycast(transform.position + Vector3.up * 1.6f, toPlayer.normalized,
                out RaycastHit hit, detectionRange, visionBlockers | (1 << player.gameObject.layer)))
        {
            // Accepts a hit on the player or any child transform of it.
            return hit.transform == player || hit.transform.IsChildOf(player);
        }
        return false;
    }

    void UpdateAnimationAndSound()
    {
        if (animator != null && !attackSequenceRunning)
        {
            bool walking = state == RobberState.Patrol || state == RobberState.InvestigateNoise;
            animator.SetBool("IsWalking", walking);
            animator.SetBool("IsIdle", state == RobberState.IdleAtPoint);
            animator.SetBool("IsChasing", state == RobberState.Chase);
            animator.SetBool("IsCrawling", false);
            animator.SetBool("IsHitting", false);
        }

        if (footstepsAudio != null)
        {
            // Footsteps also play during Chase, unlike the walking animation bool.
            bool walking = state == RobberState.Patrol ||
                           state == RobberState.InvestigateNoise ||
                           state == RobberState.Chase;
            if (walking && !footstepsAudio.isPlaying) footstepsAudio.Play();
            if (!walking && footstepsAudio.isPlaying) footstepsAudio.Stop();
        }

        if (chaseMusicAudio != null)
        {
            if (state == RobberState.Chase && !chaseMusicAudio.isPlaying) chaseMusicAudio.Play();
            if (state != RobberState.Chase && chaseMusicAudio.isPlaying) chaseMusicAudio.Stop();
        }
    }
}
