using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Events;

// The brain of the enemy - detects player, chases, lets go, patrols.
public class EnemyAI : MonoBehaviour
{
    public enum EnemyState
    {
        Idle,
        Patrol,
        Investigate,
        Chase,
        Search,
        Attack,
        ScriptedBehavior
    }

    /// <summary>
    /// Phase of the nearby-point route used while investigating. The animator also reads it to
    /// decide on the "looking" pose.
    /// </summary>
    private enum InvestigatePhase
    {
        LookingAtOrigin,
        MovingToPoint,
        LookingAtPoint
    }

    [Header("Component References")]
    public NavMeshAgent agent;
    public EnemyVision vision;
    public EnemyHearing hearing;
    public EnemyPatrol patrol;
    public EnemyAudio enemyAudio;
    public Transform player;

    [Header("Animation (Optional)")]
    [Tooltip("Optional. Leave empty if you don't have animations yet.")]
    public Animator animator;

    [Header("Future Behaviors")]
    [Tooltip("Drag any script that extends EnemyBehavior here. Fully optional and expandable later without touching this script.")]
    public EnemyBehavior[] behaviors;

    [Header("Investigate - Nearby Points (optional)")]
    [Tooltip("Manually place empty GameObjects near corners, doorways, or rooms you want the enemy to peek into while investigating. Leave empty to skip this step entirely.")]
    public Transform[] investigatePoints;

    [Header("Door Interaction")]
    [Tooltip("ONLY doors placed here can be opened by this enemy. Any door NOT in this list is treated as a solid obstacle - the enemy will not attempt to open it, even if it's directly in its path.")]
    public DoorInteract[] interactableDoors;

    [Header("Attack - Events")]
    [Tooltip("Hook up your Game Over / restart logic here, no code needed")]
    public UnityEvent onPlayerCaught;

    [Header("Debug")]
    [Tooltip("Read-only. Shows current state while playing.")]
    [SerializeField] private EnemyState currentStateReadout;

    // Internal runtime state, not for Inspector tuning.
    public EnemyState CurrentState { get; private set; }
    /// <summary>
    /// Its meaning depends on the state: a countdown in Idle and an elapsed time in Patrol,
    /// Investigate and Search.
    /// </summary>
    private float stateTimer;
    private Vector3 lastKnownPlayerPos;
    private float loseSightTimer;
    /// <summary>
    /// Rebuilt on every entry into Search, around lastKnownPlayerPos.
    /// </summary>
    private Vector3[] searchPoints;
    private int searchPointIndex;
    private float attackTimer;
    private bool hasCaughtPlayer;
    private Vector3 lastCheckedPosition;
    private float stuckTimer;
    private bool isInteractingWithDoor;
    private float doorInteractionTimer;
    private DoorInteract currentDoorTarget;
    private float doorBlockedCooldownTimer;
    private bool doorGaveUpThisInvestigate;
    private bool waitingAtPatrolPoint;
    private float currentPatrolWaitTime;
    private bool isPatrolPaused;
    private float patrolPauseTimer;
    private InvestigatePhase investigatePhase;
    private float investigateLookDuration;
    private List<Transform> currentInvestigatePoints;
    private int investigatePointIndex;

    private EnemyBehavior activeScriptedBehavior;
    private float scriptedBehaviorTimer;

    // ----------------------------------------
    // Future behavior hook - everything above stays untouched when you
    // add a new behavior later.
    // ----------------------------------------
    public EnemyBehavior ActiveScriptedBehavior => activeScriptedBehavior;

    #region Lifecycle

    void Awake()
    {
        // Falls back to a NavMeshAgent on the same GameObject. If none exists, the lines below
        // throw.
        if (agent == null)
        {
            agent = GetComponent<NavMeshAgent>();
        }

        // Keep the agent driving the transform - leaving this off makes the
        // enemy teleport/snap in place instead of walking smoothly.
        agent.updatePosition = true;
        agent.updateRotation = true;
    }

    void Start()
    {
        if (player == null)
        {
            // Finds only the first object tagged "Player". With no match, player stays null and
            // Chase hands over to Patrol.
            GameObject playerObj = GameObject.FindGameObjectWithTag("Player");
            if (playerObj != null)
            {
                player = playerObj.transform;
            }
        }

        // Starting baseline for the first stuck check.
        lastCheckedPosition = transform.position;

        // CurrentState defaults to Idle, so this first call also runs ExitState(Idle) and
        // OnStateExit(Idle) before entering Idle.
        ChangeState(EnemyState.Idle);
    }

        void Update()
    {
        // Returns before the state machine, the animator and the behavior updates, so nothing else
        // runs until the agent is on the mesh.
        if (!agent.isOnNavMesh)
        {
            // During scene load the NavMeshAgent sometimes initializes before
            // the NavMesh bake is fully ready, leaving it off-mesh and unable
            // to move at all. This quietly pulls the enemy onto the nearest
            // valid NavMesh point and stops Update from doing any agent work
            // this frame, so it resumes normally once the agent is on the mesh.
            TryRecoverOffNavMesh();
            return;
        }

        UpdateAgentSettings();
        CheckStuck();
        MaintainClearanceFromSolidObjects();

        // Ticks down even while a door interaction is running, so the cooldown keeps counting
        // regardless.
        if (doorBlockedCooldownTimer > 0f)
        {
            doorBlockedCooldownTimer -= Time.deltaTime;
        }

        if (isInteractingWithDoor)
        {
            TickDoorInteraction();
        }
        else
        {
            CheckForDoorAhead();
            // A door found this frame starts the interaction at once, so the state tick is skipped
            // for this frame.
            if (!isInteractingWithDoor)
            {
                RunCurrentState();
            }
        }

        UpdateAnimator();
        currentStateReadout = CurrentState;

        foreach (EnemyBehavior behavior in behaviors)
        {
            if (behavior != null)
            {
                behavior.OnStateUpdate(CurrentState);
            }
        }
    }

    private void TryRecoverOffNavMesh()
    {
        NavMeshHit hit;

        // Searches within a 5m radius for the closest valid point of the
        // NavMesh and snaps the agent there - a small, bounded search so
        // this never causes a performance spike, even if called every frame
        if (NavMesh.SamplePosition(transform.position, out hit, 5f, NavMesh.AllAreas))
        {
            // Warp moves the agent without walking there, placing it on the sampled point.
            agent.Warp(hit.position);
        }
    }

    /// <summary>
    /// Guarded wrapper around agent.SetDestination - direct calls to
    /// SetDestination can still throw if the agent is caught off-NavMesh in a
    /// subtle, race-condition case, which could break the whole state update cycle
    /// </summary>
    private void SafeSetDestination(Vector3 position)
    {
        // When the agent is off the mesh, the request is dropped silently and any previous path is
        // kept.
        if (agent.isOnNavMesh)
        {
            agent.SetDestination(position);
        }
    }

    #endregion

    #region State Machine

    public void ChangeState(EnemyState newState)
    {
        EnemyState previousState = CurrentState;

        // Runs while CurrentState still holds the old state, so exit logic sees what is being
        // left.
        ExitState(previousState);

        CurrentState = newState;
        // stateTimer is zeroed before EnterState so states that set their own timer (Idle's
        // countdown) keep that value.
        stateTimer = 0f;

        EnterState(newState);

        // Fire the chase stinger only on the FIRST entry into Chase - not
        // every time the state refreshes or re-enters with the same value
        if (newState == EnemyState.Chase && previousState != EnemyState.Chase
            && enemyAudio != null)
        {
            enemyAudio.PlayChaseStinger();
        }

        foreach (EnemyBehavior behavior in behaviors)
        {
            if (behavior != null)
            {
                // Behaviors get exit then enter even when the new state equals the old one, for
                // example on the first call from Start.
                behavior.OnStateExit(previousState);
                behavior.OnStateEnter(newState);
            }
        }
    }

    /// <summary>
    /// Called ONLY by EnemyBehavior subclasses to temporarily hand agent control
    /// to a scripted sequence. Returns false if the enemy is mid-action
    /// (Chase/Attack/Investigate), so scripted idle behaviors never
    /// interrupt something more urgent.
    /// </summary>
    public bool TryStartScriptedBehavior(EnemyBehavior behavior)
    {
        // Precondition: scripted behaviors may only start from Patrol or Idle, with none already
        // running.
        if (CurrentState != EnemyState.Patrol && CurrentState != EnemyState.Idle)
        {
            return false;
        }

        if (activeScriptedBehavior != null)
        {
            return false;
        }

        activeScriptedBehavior = behavior;
        ChangeState(EnemyState.ScriptedBehavior);
        return true;
    }

    public void EndScriptedBehavior(EnemyBehavior behavior)
    {
        // Only the behavior that started the sequence can end it. Calls from any other behavior
        // are ignored.
        if (activeScriptedBehavior != behavior)
        {
            return;
        }

        ChangeState(EnemyState.Patrol);
    }

    private void EnterState(EnemyState state)
    {
        switch (state)
        {
            case EnemyState.Idle:
                // Stops the agent fully (flag, path and velocity) so it doesn't drift during Idle.
                agent.isStopped = true;
                agent.ResetPath();
                agent.velocity = Vector3.zero;
                // Idle is the one state that uses stateTimer as a countdown. Patrol, Investigate
                // and Search count it upward.
                stateTimer = Random.Range(idleMinDuration, idleMaxDuration);
                if (enemyAudio != null)
                {
                    enemyAudio.PlayRandomIdle();
                }
                break;

            case EnemyState.Patrol:
                agent.isStopped = false;
                waitingAtPatrolPoint = false;
                isPatrolPaused = false;
                MoveToNextPatrolPoint();
                break;

            case EnemyState.Investigate:
                agent.ResetPath();
                investigatePhase = InvestigatePhase.LookingAtOrigin;
                investigateLookDuration = Random.Range(
                    investigateLookMinDuration, investigateLookMaxDuration);
                if (enemyAudio != null)
                {
                    enemyAudio.PlayInvestigate();
                }

                Vector3 heardSound;
                if (hearing != null && hearing.TryGetHeardSound(out heardSound))
                {
                    // Headed toward the loudest heard sound - not yet at its origin
                    lastKnownPlayerPos = heardSound;
                }
                else if (animator != null)
                {
                    animator.SetBool("looking", true);
                }

                // With no new sound pending this is the given or last known player position;
                // TickInvestigate stops there for the dramatic camera look
                agent.isStopped = false;
                agent.SetDestination(lastKnownPlayerPos);
                break;

            case EnemyState.Chase:
                agent.isStopped = false;
                // A fresh grace period on every entry into Chase.
                loseSightTimer = loseSightTime;
                break;

            case EnemyState.Search:
                agent.isStopped = false;
                GenerateSearchPoints(lastKnownPlayerPos);
                searchPointIndex = 0;
                MoveToNextSearchPoint();
                break;

            case EnemyState.Attack:
                agent.isStopped = true;
                agent.velocity = Vector3.zero;
                attackTimer = attackDelay;
                // Reset so each Attack entry fires the catch event again.
                hasCaughtPlayer = false;
                break;

            case EnemyState.ScriptedBehavior:
                agent.isStopped = false;
                // The timer only counts time spent in this state, for the
                // maxScriptedBehaviorDuration ceiling.
                scriptedBehaviorTimer = 0f;
                break;
        }
    }

    private void ExitState(EnemyState state)
    {
        // Whatever ends the scripted state (a heard sound too) ends the behavior's claim with it.
        if (state == EnemyState.ScriptedBehavior)
        {
            activeScriptedBehavior = null;
        }

        // A door given up on belongs to the investigation being left, not to the next one.
        if (state == EnemyState.Investigate)
        {
            doorGaveUpThisInvestigate = false;
        }

        if (state == EnemyState.Chase && enemyAudio != null)
        {
            enemyAudio.StopChaseStinger();
        }
    }

    private void RunCurrentState()
    {
        switch (CurrentState)
        {
            case EnemyState.Idle:
                TickIdle();
                break;
            case EnemyState.Patrol:
                TickPatrol();
                break;
            case EnemyState.Investigate:
                TickInvestigate();
                break;
            case EnemyState.Chase:
                TickChase();
                break;
            case EnemyState.Search:
                TickSearch();
                break;
            case EnemyState.Attack:
                TickAttack();
                break;
            case EnemyState.ScriptedBehavior:
                scriptedBehaviorTimer += Time.deltaTime;
                if (scriptedBehaviorTimer >= maxScriptedBehaviorDuration)
                {
                    Debug.LogWarning("[EnemyAI] A scripted behavior exceeded its maximum allowed duration and was force-ended.", this);
                    ChangeState(EnemyState.Patrol);
                }
                break;
        }
    }

    #endregion

    #region State Updates

    private void TickIdle()
    {
        if (vision != null && vision.CanSeePlayer())
        {
            ChangeState(EnemyState.Chase);
            return;
        }

        if (hearing != null && hearing.TryGetHeardSound(out _))
        {
            ChangeState(EnemyState.Investigate);
            return;
        }

        stateTimer -= Time.deltaTime;
        if (stateTimer <= 0f)
        {
            ChangeState(EnemyState.Patrol);
        }
    }

    private void TickPatrol()
    {
        if (vision != null && vision.CanSeePlayer())
        {
            ChangeState(EnemyState.Chase);
            return;
        }

        if (hearing != null && hearing.TryGetHeardSound(out _))
        {
            ChangeState(EnemyState.Investigate);
            return;
        }

        // --- Unpredictable mid-walk pause ---
        // Any pause currently in effect is ticked down first, BEFORE the
        // "already paused" check below - otherwise isStopped stays true
        // forever and the enemy gets stuck in an infinite pause.
        if (isPatrolPaused)
        {
            if (enemyAudio != null)
            {
                // Footsteps are silenced for the whole pause.
                enemyAudio.UpdateFootsteps(false, 1f);
            }
            patrolPauseTimer -= Time.deltaTime;
            if (patrolPauseTimer <= 0f)
            {
                isPatrolPaused = false;
                agent.isStopped = false;
            }
            // Returning here skips the arrival and wait logic until the pause ends.
            return;
        }

        // Keeps the footsteps updated every frame instead of only checking
        // once on entry.
        if (enemyAudio != null)
        {
            enemyAudio.UpdateFootsteps(agent.velocity.magnitude > 0.1f, 1f);
        }

        if (!HasReachedDestination() && patrolPauseChance > 0f
            && Random.value < patrolPauseChance * Time.deltaTime)
        {
            isPatrolPaused = true;
            agent.isStopped = true;
            patrolPauseTimer = Random.Range(patrolPauseMinDuration, patrolPauseMaxDuration);
            return;
        }

        // Uses HasReachedDestination() instead of a strict arrival check -
        // targeting a toilet, desk corner, or bed edge means the OBJECT's
        // position almost never sits on the NavMesh, so reaching that spot
        // exactly is impossible.
        if (HasReachedDestination())
        {
            if (!waitingAtPatrolPoint)
            {
                waitingAtPatrolPoint = true;
                // A deliberate stop, so the stuck check doesn't cut the wait short.
                agent.isStopped = true;
                // stateTimer is reused here as the wait counter at the patrol point, zeroed once
                // per arrival.
                stateTimer = 0f;
                // With no patrol component the wait is 0, so the enemy goes to Idle on the first
                // frame it arrives.
                currentPatrolWaitTime = patrol != null ? patrol.GetWaitTime() : 0f;
            }

            stateTimer += Time.deltaTime;
            if (stateTimer >= currentPatrolWaitTime)
            {
                ChangeState(EnemyState.Idle);
                return;
            }
        }
        else
        {
            // Leaving the point resets the wait so the next arrival starts a fresh count.
            waitingAtPatrolPoint = false;
        }
    }

    private void TickInvestigate()
    {
        if (vision != null && vision.CanSeePlayer())
        {
            if (animator != null)
            {
                animator.SetBool("looking", false);
            }
            ChangeState(EnemyState.Chase);
            return;
        }

        // Still walking toward the sound or the location - wait until it's reached
        if (!agent.isStopped && !HasReachedDestination())
        {
            return;
        }

        // Reached it, hasn't started looking yet - stop and begin the long look
        if (!agent.isStopped)
        {
            agent.isStopped = true;
            if (investigatePhase == InvestigatePhase.MovingToPoint)
            {
                investigatePhase = InvestigatePhase.LookingAtPoint;
            }
            if (animator != null)
            {
                animator.SetBool("looking", true);
            }
        }

        // A door was blocking the investigate destination and the enemy
        // isn't allowed to open it - wander off immediately instead of
        // spending the full long look duration staring at the closed door
        if (doorGaveUpThisInvestigate)
        {
            if (animator != null)
            {
                animator.SetBool("looking", false);
            }
            doorGaveUpThisInvestigate = false;
            ChangeState(EnemyState.Patrol);
            return;
        }

        // Counts only looking time. Earlier frames returned while walking, and ChangeState zeroed
        // the timer on entry.
        stateTimer += Time.deltaTime;

        float lookDuration = investigatePhase == InvestigatePhase.LookingAtPoint
            ? investigatePointLookDuration : investigateLookDuration;
        if (stateTimer >= lookDuration)
        {
            if (animator != null)
            {
                animator.SetBool("looking", false);
            }

            // After the look at the origin, the nearby points (if any) are visited one by one.
            if (investigatePhase == InvestigatePhase.LookingAtOrigin)
            {
                currentInvestigatePoints = GetNearbyInvestigatePoints(lastKnownPlayerPos);
                investigatePointIndex = 0;
                if (currentInvestigatePoints == null)
                {
                    FinishInvestigating();
                    return;
                }
            }
            else
            {
                investigatePointIndex++;
            }

            stateTimer = 0f;
            agent.isStopped = false;
            MoveToNextInvestigatePoint();
        }
    }

    private void MoveToNextInvestigatePoint()
    {
        if (currentInvestigatePoints == null
            || investigatePointIndex >= currentInvestigatePoints.Count)
        {
            // Walked them all (or the list unexpectedly emptied out mid-way)
            FinishInvestigating();
            return;
        }

        Transform point = currentInvestigatePoints[investigatePointIndex];
        if (point == null)
        {
            FinishInvestigating();
            return;
        }

        agent.SetDestination(point.position);
        investigatePhase = InvestigatePhase.MovingToPoint;
    }

    private void FinishInvestigating()
    {
        // Whatever was investigated is now handled - don't immediately
        // re-trigger off the same sound next frame
        if (hearing != null)
        {
            // Clearing here means TickIdle and TickPatrol will not immediately switch back into
            // Investigate on the same sound.
            hearing.ClearHeardSound();
        }

        // Mostly starts searching (70%), but part of the time just fizzles
        // back to normal patrol (30%) - so it's NOT always the exact same
        // "investigate -> search -> patrol" cycle every single time
        if (Random.value < 0.7f)
        {
            ChangeState(EnemyState.Search);
        }
        else
        {
            ChangeState(EnemyState.Patrol);
        }
    }

    /// <summary>
    /// Returns up to maxInvestigatePointsToCheck points from investigatePoints
    /// within investigatePointRadius of origin, picked in a random order so
    /// the route isn't identical every time. Returns null if none qualify.
    /// </summary>
    private List<Transform> GetNearbyInvestigatePoints(Vector3 origin)
    {
        if (investigatePoints == null || investigatePoints.Length == 0)
        {
            return null;
        }

        List<Transform> nearby = new List<Transform>();

        foreach (Transform point in investigatePoints)
        {
            if (point == null)
            {
                continue;
            }

            if (Vector3.Distance(point.position, origin) <= investigatePointRadius)
            {
                nearby.Add(point);
            }
        }

        if (nearby.Count == 0)
        {
            return null;
        }

        // In-place shuffle first, THEN trim down to the cap - trimming first
        // would always just keep the same first N matches in their original
        // list order, defeating the whole point of the shuffle
        for (int i = nearby.Count - 1; i > 0; i--)
        {
            int swapIndex = Random.Range(0, i + 1);
            Transform temp = nearby[i];
            nearby[i] = nearby[swapIndex];
            nearby[swapIndex] = temp;
        }

        if (nearby.Count > maxInvestigatePointsToCheck)
        {
            // Example: 5 nearby points with a cap of 2 removes 3 entries starting at index 2. A
            // cap of 0 yields an empty list, not null.
            nearby.RemoveRange(maxInvestigatePointsToCheck, nearby.Count - maxInvestigatePointsToCheck);
        }

        return nearby;
    }

    private void TickChase()
    {
        if (player == null)
        {
            ChangeState(EnemyState.Patrol);
            return;
        }

        if (enemyAudio != null)
        {
            enemyAudio.UpdateFootsteps(true, 1.6f);
        }

        // Catch check first - pure distance, no NavMesh dependency at all,
        // so it fires reliably even if the chase path has been nudged near
        // a wall by the clearance system
        if (Vector3.Distance(transform.position, player.position) <= catchDistance)
        {
            ChangeState(EnemyState.Attack);
            return;
        }

        if (vision == null)
        {
            // No vision reference wired in - fall back to "always chase"
            // behavior so the agent still functions rather than freezing
            agent.SetDestination(player.position);
            lastKnownPlayerPos = player.position;
            return;
        }

        if (vision.CanRawSeePlayer())
        {
            agent.SetDestination(player.position);

            // Record the NavMesh point CLOSEST to the player, not the player's
            // exact position - the player can stand in corners, on counters,
            // or partially inside walls, none of which are valid NavMesh
            // positions. Going to an unreachable spot produces a stuck, 
            // frozen agent instead of a graceful "arrived" state that triggers
            // the normal investigate/search/patrol handoff when the player leaves
            NavMeshHit hit;
            // A 2 m search radius. If no NavMesh lies that close, the raw player position is kept
            // instead.
            if (NavMesh.SamplePosition(player.position, out hit, 2f, NavMesh.AllAreas))
            {
                lastKnownPlayerPos = hit.position;
            }
            else
            {
                lastKnownPlayerPos = player.position;
            }

            // Every frame with sight refills the grace period. The countdown below therefore only
            // measures continuous time out of sight, 3 s by default.
            loseSightTimer = loseSightTime;
            return;
        }

        // No line of sight right now - keep pursuing the last known position
        // (brief stealth moments won't instantly break off), but count down
        // before giving up. HasReachedDestination() instead of a strict
        // remainingDistance <= 0.1f check, so arriving at the closest
        // reachable NavMesh point (which will almost never be exactly at
        // lastKnownPlayerPos) still counts as "arrived", rather than the
        // enemy circling indefinitely waiting to hit an unreachable target.
        agent.SetDestination(lastKnownPlayerPos);

        loseSightTimer -= Time.deltaTime;
        // Either arriving at the last known point or running out of grace time hands over to
        // Investigate, whichever comes first.
        if (HasReachedDestination() || loseSightTimer <= 0f)
        {
            ChangeState(EnemyState.Investigate);
        }
    }

    private void TickSearch()
    {
        if (vision != null && vision.CanSeePlayer())
        {
            ChangeState(EnemyState.Chase);
            return;
        }

        if (enemyAudio != null)
        {
            enemyAudio.UpdateFootsteps(agent.velocity.magnitude > 0.1f, 1f);
        }

        stateTimer += Time.deltaTime;

        // Caps the whole Search regardless of how many points remain: 8 s by default.
        if (stateTimer >= searchDuration)
        {
            ChangeState(EnemyState.Patrol);
            return;
        }

        if (HasReachedDestination())
        {
            // Point 0 was already issued on entry, so the index advances on each arrival before
            // the next point is sent.
            searchPointIndex++;
            if (searchPoints == null || searchPointIndex >= searchPoints.Length)
            {
                ChangeState(EnemyState.Patrol);
                return;
            }
            MoveToNextSearchPoint();
        }
    }

    private void TickAttack()
    {
        attackTimer -= Time.deltaTime;

        // Two phases share attackTimer. With the defaults, the catch event fires 0.3 s after
        // entering Attack, and Idle follows 1.5 s after that, 1.8 s in total.
        if (!hasCaughtPlayer)
        {
            if (attackTimer <= 0f)
            {
                TriggerCatch();
                // Set right after the event so it fires only once per entry into Attack.
                hasCaughtPlayer = true;
                attackTimer = attackResetDelay;
            }
        }
        else
        {
            if (attackTimer <= 0f)
            {
                // Small delay already elapsed - return to idle briefly, then patrol
                ChangeState(EnemyState.Idle);
            }
        }
    }

    #endregion

    #region Public Hooks

    /// <summary>
    /// Call this from another script (e.g. a running player, a noise emitter, 
    /// a glass-breaking tool) to make the enemy investigate a location.
    /// </summary>
    public void InvestigateSound(Vector3 position)
    {
        // Don't break off a chase or an actual catch just because some other 
        // sound happened to play nearby
        if (CurrentState == EnemyState.Chase || CurrentState == EnemyState.Attack)
        {
            return;
        }

        // If hearing reports a sound during EnterState, that sound replaces this position as the
        // investigate target.
        lastKnownPlayerPos = position;
        ChangeState(EnemyState.Investigate);
    }

    #endregion

    #region Helpers

    /// <summary>
    /// Raycasts straight ahead from the enemy each frame while it's NOT
    /// already busy, looking for any DoorInteract - if found and this enemy
    /// is allowed to open it, kicks off the open sequence automatically as
    /// part of normal walking.
    /// </summary>
    private void CheckForDoorAhead()
    {
        if (interactableDoors == null || interactableDoors.Length == 0)
        {
            return;
        }

        // Don't start opening a door mid-state-transition or while the agent
        // isn't actually moving toward something
        if (agent.isStopped)
        {
            return;
        }

        // Just failed to get through a locked/blocked door recently - skip
        // checking again until the cooldown wears off, so the enemy doesn't
        // spam the same blocked-attempt feedback every single frame it
        // keeps walking into the same closed door
        if (doorBlockedCooldownTimer > 0f)
        {
            return;
        }

        Vector3 rayOrigin = transform.position + Vector3.up * doorRayHeight;
        RaycastHit hit;

        // The ray stops at the first collider it hits. A door behind any other collider is never
        // detected.
        if (Physics.Raycast(rayOrigin, transform.forward, out hit, doorDetectionDistance))
        {
            DoorInteract door = hit.collider.GetComponentInParent<DoorInteract>();

            // Explicitly ignore anything that isn't a door at all
            if (door == null)
            {
                return;
            }

            // Explicitly skip doors not on this enemy's personal allowed list -
            // this is how doors it may not open get treated as solid,
            // indistinguishable obstacles rather than interactable ones
            if (System.Array.IndexOf(interactableDoors, door) < 0)
            {
                return;
            }

            // Open doors need no interaction and are simply walked through.
            if (!door.IsOpen)
            {
                BeginDoorInteraction(door);
            }
        }
    }

    private void BeginDoorInteraction(DoorInteract door)
    {
        currentDoorTarget = door;
        isInteractingWithDoor = true;
        doorInteractionTimer = doorInteractionDuration;

        // Pause walking so the enemy visibly stops to "open" the door -
        // resumed in TickDoorInteraction once the pause is over
        agent.isStopped = true;
    }

    private void TickDoorInteraction()
    {
        if (currentDoorTarget == null)
        {
            // The target was destroyed mid-interaction. Walking resumes without an open attempt
            // and without a cooldown.
            isInteractingWithDoor = false;
            agent.isStopped = false;
            return;
        }

        doorInteractionTimer -= Time.deltaTime;

        // Still in the "reaching for the handle" part of the sequence -
        // wait until the dramatic pause finishes before actually opening it
        if (doorInteractionTimer > 0f)
        {
            return;
        }

        bool opened = currentDoorTarget.RequestOpenByEnemy();

        isInteractingWithDoor = false;
        currentDoorTarget = null;
        agent.isStopped = false;

        if (!opened)
        {
            // Both outcomes resume walking. Only a failed open sets the retry cooldown, which
            // stops CheckForDoorAhead from starting on the same door every frame.
            doorBlockedCooldownTimer = doorBlockedRetryCooldown;

            // If this happened during an Investigate (heard-sound) trip,
            // flag that up explicitly - TickInvestigate checks this every
            // frame and kicks off patrol immediately instead of wasting the
            // full long look duration staring at a door it can't reach
            if (CurrentState == EnemyState.Investigate)
            {
                doorGaveUpThisInvestigate = true;
            }
        }
    }

        private void UpdateAgentSettings()
    {
        // Speed is state-dependent and assigned unconditionally - 0 is treated
        // as a VALID speed by NavMeshAgent, not as "use the default" - so if a
        // state ever didn't set it, the agent would silently stop moving
        if (CurrentState == EnemyState.Chase)
        {
            // Attack, Search, Patrol, Idle and ScriptedBehavior all use walkSpeed.
            agent.speed = chaseSpeed;
        }
        else if (CurrentState == EnemyState.Investigate)
        {
            agent.speed = investigateSpeed;
        }
        else
        {
            agent.speed = walkSpeed;
        }

        // Always applied, so Inspector tuning takes effect every frame
        agent.acceleration = acceleration;
        agent.stoppingDistance = stoppingDistance;
        agent.angularSpeed = rotationSpeed;
    }

        private void CheckStuck()
    {
        // Any deliberate stop (idle, pause, look, door) resets the baseline, so standing still on
        // purpose never counts as being stuck.
        if (agent.isStopped)
        {
            lastCheckedPosition = transform.position;
            stuckTimer = 0f;
            return;
        }

        stuckTimer += Time.deltaTime;

        if (stuckTimer >= stuckCheckInterval)
        {
            float distanceMoved = Vector3.Distance(transform.position, lastCheckedPosition);

            // Doesn't rely purely on path STATUS (which often reports a
            // path as complete even when the enemy hasn't physically broken
            // one corner away from the target yet) - also checks how far the
            // enemy actually traveled during the interval. This catches both
            // genuinely stalled enemies AND ones stopping just short of a
            // reachable-but-never-exactly-reachable target (e.g. corners)
            bool stuckOnPath = !agent.pathPending && agent.pathStatus != NavMeshPathStatus.PathComplete;
            bool barelyMoved = distanceMoved < stuckMoveThreshold;

            // A scripted behavior drives the agent itself, and re-entering it would zero the timer
            // of its maxScriptedBehaviorDuration ceiling, so it is never re-entered here.
            if ((barelyMoved || stuckOnPath) && CurrentState != EnemyState.ScriptedBehavior)
            {
                // Calls EnterState directly instead of ChangeState, so stateTimer is not zeroed,
                // ExitState and the behavior hooks do not run, and no chase stinger plays. Side
                // effects differ by state: Idle rolls a fresh countdown, Search regenerates its
                // points and restarts at index 0, Patrol advances to the next patrol point,
                // Investigate resets its path and re-rolls the look time.
                EnterState(CurrentState); // Re-issues the current destination fresh
            }

            lastCheckedPosition = transform.position;
            stuckTimer = 0f;
        }
    }

    /// <summary>
    /// Keeps the enemy from walking flush against (or straight into) nearby
    /// solid furniture/props. Reads the layers straight from EnemyVision's
    /// existing solidObstacleMask - so the SAME layer an object is sorted
    /// into automatically shows up both in vision blocking AND in proximity
    /// avoidance, without anything ever needing to be manually re-tagged in
    /// two places.
    /// </summary>
    private void MaintainClearanceFromSolidObjects()
    {
        if (agent.isStopped)
        {
            return;
        }

        // Nothing to avoid if vision (and therefore the solid-object layer
        // mask) isn't wired up at all
        if (vision == null || vision.solidObstacleMask.value == 0)
        {
            return;
        }

        // Don't fight the agent's own intended path destination - otherwise
        // the enemy could never actually reach something it was told to reach
        // (a heard sound's exact position, a bed, a doorway, etc.)
        if (!agent.pathPending && agent.remainingDistance <= agent.stoppingDistance + 0.1f)
        {
            return;
        }

        Collider[] nearby = Physics.OverlapSphere(
            transform.position,
            clearanceCheckRadius,
            vision.solidObstacleMask
        );

        bool nudgedThisFrame = false;

        foreach (Collider obstacle in nearby)
        {
            Vector3 closestPoint = obstacle.ClosestPoint(transform.position);
            Vector3 awayFromObstacle = transform.position - closestPoint;

            // Only nudge on the horizontal plane - don't fight with the
            // enemy's normal height/slope handling from walking up ramps
            awayFromObstacle.y = 0f;

            float distance = awayFromObstacle.magnitude;

            // The lower bound skips the case where the enemy sits on or inside the collider. There
            // the offset is zero length and has no direction to normalize.
            if (distance < minClearanceDistance && distance > 0.0001f)
            {
                Vector3 pushDirection = awayFromObstacle.normalized;
                // Push grows with how deep the enemy is inside the clearance gap. With clearance
                // 0.15, distance 0.05, speed 3 and a 60 fps frame: (0.15 - 0.05) * 3 * 0.0167 ≈
                // 0.005 m this frame.
                float nudgeAmount = (minClearanceDistance - distance) * clearanceNudgeSpeed * Time.deltaTime;

                // agent.Move (not transform.position directly) - keeps the
                // nudge valid/clamped INTO the NavMesh itself, so the push
                // can never accidentally launch the agent off the walkable
                // area and actually hurt pathfinding instead of helping it
                agent.Move(pushDirection * nudgeAmount);
                nudgedThisFrame = true;
            }
        }

        if (nudgedThisFrame)
        {
            // Restarts CheckStuck's distance baseline from the nudged position, so the next stuck
            // check measures travel from here.
            lastCheckedPosition = transform.position;
        }
    }

    /// <summary>
    /// Reliable "have I arrived?" check - more forgiving than strictly
    /// requiring remainingDistance <= stoppingDistance, since NavMesh
    /// doesn't always report the path as perfectly complete when the
    /// agent is close but slightly off the exact target position
    /// (common with furniture, edges, slopes, or elevation changes).
    /// </summary>
    private bool HasReachedDestination()
    {
        // While a path is pending, remainingDistance is not yet valid, so the checks below would
        // give a false arrival.
        if (agent.pathPending)
        {
            return false; // Path hasn't finished calculating yet
        }

        // Invalid path - there is nothing left to walk toward
        if (agent.pathStatus == NavMeshPathStatus.PathInvalid)
        {
            // An invalid path counts as arrived so the calling state moves on instead of waiting
            // forever.
            return true;
        }

        // Close enough - covers slopes/elevation reporting "almost complete"
        if (agent.remainingDistance <= agent.stoppingDistance + 0.1f)
        {
            return true;
        }

        // Barely moving AND already near the target - likely just a stop the
        // NavMesh won't formally finalize, but close enough to count as arrived
        if (agent.velocity.sqrMagnitude < 0.05f && agent.remainingDistance < 1.5f)
        {
            return true;
        }

        return false;
    }

    private void MoveToNextPatrolPoint()
    {
        if (patrol == null)
        {
            return;
        }

        Transform nextPoint = patrol.GetNextPoint();
        // A null point issues no destination, so whatever path the agent already had is kept.
        if (nextPoint != null)
        {
            agent.SetDestination(nextPoint.position);
        }
    }

    private void GenerateSearchPoints(Vector3 center)
    {
        // A count of 0 gives an empty array. No search destination is then issued, and Search ends
        // on the next arrival check or when searchDuration runs out.
        searchPoints = new Vector3[searchPointsCount];

        for (int i = 0; i < searchPointsCount; i++)
        {
            Vector2 randomPoint = Random.insideUnitCircle * searchRadius;
            Vector3 candidate = center + new Vector3(randomPoint.x, 0f, randomPoint.y);

            NavMeshHit hit;
            // The sample radius equals searchRadius, so a point can land up to twice that far from
            // center: 12 m with the default 6.
            if (NavMesh.SamplePosition(candidate, out hit, searchRadius, NavMesh.AllAreas))
            {
                searchPoints[i] = hit.position;
            }
            else
            {
                // Several points can collapse onto center, and each of those is then an immediate
                // arrival.
                searchPoints[i] = center; // Fallback if no valid navmesh spot found nearby
            }
        }
    }

    private void MoveToNextSearchPoint()
    {
        if (searchPoints == null || searchPoints.Length == 0)
        {
            return;
        }

        // Guards the array access. TickSearch already leaves the state before the index can pass
        // the end.
        int clampedIndex = Mathf.Clamp(searchPointIndex, 0, searchPoints.Length - 1);
        agent.SetDestination(searchPoints[clampedIndex]);
    }

    private void TriggerCatch()
    {
        Debug.Log("[EnemyAI] Player caught!");
        onPlayerCaught?.Invoke();
    }

    private void UpdateAnimator()
    {
        if (animator == null)
        {
            return;
        }

        // ScriptedBehavior manages the Animator directly (PlayScriptedAnimation)
        // - overwriting it here every frame would fight/cancel that, leaving the
        // enemy stuck in whatever standard walk/idle pose it happens to be in
        if (CurrentState == EnemyState.ScriptedBehavior)
        {
            return;
        }

        bool isChasing = (CurrentState == EnemyState.Chase);
        bool isAttacking = (CurrentState == EnemyState.Attack);
        // Investigate counts as idle while looking: at a nearby point, or at the origin once it is
        // reached.
        bool isIdle = CurrentState == EnemyState.Idle
        || (CurrentState == EnemyState.Patrol && (waitingAtPatrolPoint || isPatrolPaused))
        || (CurrentState == EnemyState.Investigate
        && (investigatePhase == InvestigatePhase.LookingAtPoint
        || (investigatePhase == InvestigatePhase.LookingAtOrigin && HasReachedDestination())));
        bool isWalking = !isAttacking && !isIdle && !isInteractingWithDoor;
        bool isRunning = isWalking && isChasing;

        animator.SetBool("walk", isWalking);
        animator.SetBool("run", isRunning);
        animator.SetBool("attack", isAttacking);
        // This runs after the state tick every frame, so its value for "looking" is the one that
        // remains. It overrides the SetBool calls made inside TickInvestigate and EnterState.
        animator.SetBool("looking", isIdle);
    }

    #endregion

    [Header("Movement")]
    public float walkSpeed = 3.5f;
    public float chaseSpeed = 6f;
    public float acceleration = 8f;
    [Tooltip("Degrees per second the enemy turns")]
    public float rotationSpeed = 120f;
    public float stoppingDistance = 0.5f;

    [Header("Movement - Stuck Detection")]
    [Tooltip("How often to check if the enemy is stuck")]
    public float stuckCheckInterval = 2f;
    [Tooltip("If enemy moves less than this distance during the check interval, it's considered stuck")]
    public float stuckMoveThreshold = 0.15f;

    [Header("Clearance From Solid Objects")]
    [Tooltip("Reads the layer from EnemyVision's 'Solid Obstacle Mask' automatically - objects on that layer both block vision AND make the enemy actively keep a small gap from them, so it doesn't visually clip through furniture/props.")]
    public float minClearanceDistance = 0.15f;
    [Tooltip("How far around the enemy to check for nearby solid objects each frame")]
    public float clearanceCheckRadius = 1f;
    [Tooltip("How quickly the enemy nudges itself away when too close - higher feels snappier, lower feels more like a soft, natural push")]
    public float clearanceNudgeSpeed = 3f;

    [Header("Movement - Patrol Unpredictability")]
    [Tooltip("Per-second chance (0-1) that a patrolling enemy will randomly stop mid-path, as if listening or hesitating. Set to 0 to disable.")]
    [Range(0f, 1f)]
    public float patrolPauseChance = 0.03f;
    [Tooltip("Minimum length of a random mid-patrol pause")]
    public float patrolPauseMinDuration = 1f;
    [Tooltip("Maximum length of a random mid-patrol pause")]
    public float patrolPauseMaxDuration = 3f;

    [Header("Idle")]
    public float idleMinDuration = 2f;
    public float idleMaxDuration = 5f;

    [Header("Investigate")]
    [Tooltip("Minimum time the enemy looks around after reaching a sound/last-known location")]
    public float investigateLookMinDuration = 8f;
    [Tooltip("Maximum time the enemy looks around after reaching a sound/last-known location")]
    public float investigateLookMaxDuration = 15f;
    [Tooltip("Movement speed while investigating - kept slower than walkSpeed for a cautious, 'something's not right' feel")]
    public float investigateSpeed = 2f;
    [Tooltip("Only points within this distance of the investigation location are considered 'nearby' and eligible to be checked")]
    public float investigatePointRadius = 10f;
    [Tooltip("Max number of nearby points checked per investigation, picked randomly so the route isn't identical every time")]
    public int maxInvestigatePointsToCheck = 2;
    [Tooltip("How long the enemy pauses at each nearby investigate point")]
    public float investigatePointLookDuration = 2f;

    [Header("Chase")]
    [Tooltip("How long the enemy keeps chasing after losing direct sight of the player")]
    public float loseSightTime = 3f;

    [Header("Search")]
    public float searchDuration = 8f;
    public float searchRadius = 6f;
    public int searchPointsCount = 4;

    [Tooltip("How far ahead of itself (in the direction it's facing) the enemy looks for a door to open")]
    public float doorDetectionDistance = 2.5f;
    [Tooltip("Height above the enemy's feet to cast the door-detection ray from, so it doesn't hit the floor")]
    public float doorRayHeight = 1f;
    [Tooltip("How long the enemy pauses in front of a door to 'open' it before continuing to walk through")]
    public float doorInteractionDuration = 0.6f;
    [Tooltip("If a door is locked and this enemy isn't allowed to bypass it, how long to wait before checking for a door again (stops it from retrying the same locked door every single frame)")]
    public float doorBlockedRetryCooldown = 1.5f;

    [Header("Attack")]
    public float catchDistance = 1.2f;
    [Tooltip("Small delay before the catch actually triggers, for animation timing")]
    public float attackDelay = 0.3f;
    [Tooltip("How long to hold the Attack animation before returning to Idle")]
    public float attackResetDelay = 1.5f;

    [Header("Scripted Behaviors")]
    [Tooltip("Hard safety ceiling: no single scripted behavior (coffee machine, sofa, etc.) is ever allowed to hold control for longer than this, no matter what bug or edge case occurs in that behavior's own script. Guarantees the AI always returns to Patrol/Investigate/Search eventually.")]
    public float maxScriptedBehaviorDuration = 40f;
}
