/*
 * Runs an occasional sit-down routine for an enemy. While EnemyAI reports Patrol, OnStateUpdate
 * rolls a chance each frame, and TryStart claims EnemyAI's scripted-behaviour slot, saves the body
 * rotation and root-motion setting, and sends the NavMeshAgent to sitPoint. From then on, every
 * OnStateUpdate call goes to TickBehavior. TickBehavior moves a phase machine through walking,
 * facing, sitting down, sitting and standing up, using countdown timers reduced by Time.deltaTime.
 * Each Start helper changes the Animator bools and loads the next timer, so the bools always
 * change with the phase. Finish and OnStateExit both restore the animator, agent and body
 * rotation, but only Finish sets the cooldown and hands the slot back to EnemyAI.
 */
using UnityEngine;
using UnityEngine.AI;

/// <summary>
/// Attach this script directly onto the Enemy GameObject (the same one
/// that has the EnemyAI script on it).
///
/// Flow per trigger:
///   1. Walks the enemy (as a regular NavMesh destination) to the assigned sit point.
///   2. Once it has physically arrived, stops the walking entirely and smoothly
///      turns the enemy's body until its forward direction matches the sit
///      point's rotation (or faces the look target, if one is assigned).
///   3. Only once it is properly facing the right way does it actually play
///      the sit-down animation, hold the sitting pose for a random duration,
///      then plays the stand-up animation, and finally hands control back
///      to normal AI.
/// </summary>
public class SofaBehavior : EnemyBehavior
{
    [Header("Trigger Settings")]
    [Tooltip("Chance per second of triggering this behaviour while the enemy is patrolling.")]
    public float triggerChancePerSecond = 0.005f;

    [Tooltip("Minimum time after finishing before this behaviour is allowed to trigger again.")]
    public float minCooldownBetweenTriggers = 30f;

    [Header("Movement & Facing")]
    public float arrivalDistance = 0.5f;
    [Tooltip("How smoothly the enemy turns to face the correct direction once arrived. Lower = smoother/slower. Higher = faster/snappier.")]
    public float facingRotationSpeed = 4f;
    [Tooltip("Maximum time allowed for the turn-to-face step before giving up and sitting anyway.")]
    public float maxFacingTime = 3f;

    [Header("Sitting Duration")]
    [Tooltip("The enemy stays seated for a random duration between these two values, then automatically gets up.")]
    public float minSitDuration = 10f;
    /// <summary>
    /// StartSitting picks the hold time between these with Random.Range each time it runs, so with
    /// the defaults a sit lasts 10 to 20 seconds.
    /// </summary>
    public float maxSitDuration = 20f;

    [Header("Animation Settings")]
    [Tooltip("Animator bool for the transition animation that plays WHILE sitting DOWN (before the held sitting pose).")]
    public string sitDownBoolName = "sittingDown";
    [Tooltip("How long (seconds) the sit-down clip actually is - set this to match its real length so the bool timing lines up with your Animator.")]
    public float sitDownDuration = 1.5f;

    [Tooltip("Animator bool for the HELD/looping sitting pose, played between sitting down and standing up.")]
    public string animatorBoolName = "sitting";

    [Tooltip("Animator bool for the transition animation that plays WHILE standing UP (after the held sitting pose).")]
    public string standUpBoolName = "standingUp";
    [Tooltip("How long (seconds) the stand-up clip actually is - set this to match its real length so the bool timing lines up with your Animator.")]
    public float standUpDuration = 1.5f;

    [Header("Safety")]
    [Tooltip("Absolute maximum time the WHOLE behaviour (walk + face + sit) is allowed to run. Should be comfortably above maxSitDuration. Force-ends if exceeded for any reason.")]
    public float maxTotalBehaviorTime = 60f;

    [Header("References")]
    [Tooltip("Drag the EnemyAI script here.")]
    public EnemyAI enemyAI;

    [Tooltip("Drag the actual 3D body/model of the enemy here (the transform that visually rotates). If left empty, it will automatically use the main Enemy GameObject.")]
    public Transform enemyBody;

    [Tooltip("Where the enemy should walk to and sit. Its own rotation is used as the default facing direction if Look Target is left empty.")]
    public Transform sitPoint;

    [Tooltip("Optional - what to face while sitting, if not just sitPoint's own facing direction. Leave empty to just use sitPoint's rotation.")]
    public Transform lookTarget;

    [Header("Debug Tools")]
    public bool enableDebugLogs = true;

    /// <summary>
    /// Phases run in the order they are declared. The only jump is from SittingDown or Sitting
    /// straight to StandingUp when the player is seen or heard.
    /// </summary>
    private enum Phase { WalkingToPoint, Facing, SittingDown, Sitting, StandingUp }

    private Phase phase;
    /// <summary>
    /// True from a successful TryStart until Finish or OnStateExit. While it is set, OnStateUpdate
    /// ignores the EnemyAI state and only ticks the routine.
    /// </summary>
    private bool isActive;
    private float cooldownTimer;
    private float facingTimer;
    /// <summary>
    /// TryStart sets this to a fixed 15 seconds; no inspector field controls it.
    /// </summary>
    private float walkTimeoutTimer;
    private float sitTimer;
    /// <summary>
    /// Shared by SittingDown and StandingUp, because only one of those phases runs at a time.
    /// </summary>
    private float phaseTimer;
    private float totalElapsedTimer;

    /// <summary>
    /// Both values are saved in TryStart and written back by Finish and by OnStateExit. The
    /// root-motion flag is only saved and restored when EnemyAI has an animator.
    /// </summary>
    private bool originalApplyRootMotion;
    private Quaternion originalBodyLocalRotation;

    public override void OnStateUpdate(EnemyAI.EnemyState state)
    {
        // Keep ticking our own routine while active, even if EnemyAI
        // drops back out of ScriptedBehavior between frames.
        if (isActive)
        {
            TickBehavior();
            return;
        }

        // The cooldown is reduced before the state check, so it keeps running down while the enemy
        // is in any state, not only Patrol.
        if (cooldownTimer > 0f)
        {
            cooldownTimer -= Time.deltaTime;
        }

        if (state != EnemyAI.EnemyState.Patrol)
        {
            return;
        }

        if (enemyAI == null || sitPoint == null)
        {
            return;
        }

        if (cooldownTimer > 0f)
        {
            return;
        }

        // Another scripted behaviour already owns the enemy, so no roll is made.
        if (enemyAI.ActiveScriptedBehavior != null)
        {
            return;
        }

        // Example: at 60 fps the per-frame threshold is 0.005 × 0.0167 ≈ 0.00008.
        if (Random.value < triggerChancePerSecond * Time.deltaTime)
        {
            TryStart();
        }
    }

    private void TryStart()
    {
        // If EnemyAI refuses, nothing changes and no cooldown is set, so a roll on a later frame
        // can start the routine.
        if (!enemyAI.TryStartScriptedBehavior(this))
        {
            return;
        }

        if (enemyBody == null)
        {
            enemyBody = enemyAI.transform;
        }

        // Saved after the fallback above, so it refers to the same transform that the Facing phase
        // rotates.
        originalBodyLocalRotation = enemyBody.localRotation;

        if (enableDebugLogs)
        {
            Debug.Log(
                "<color=green>[Sofa] Started! Phase: WalkingToPoint\n" +
                $"  EnemyPos = {enemyBody.position}\n" +
                $"  SitPointPos = {sitPoint.position}\n" +
                $"  LookTargetPos = {(lookTarget != null ? lookTarget.position.ToString() : "NULL - using sitPoint's own facing")}</color>"
            );
        }

        isActive = true;
        phase = Phase.WalkingToPoint;
        walkTimeoutTimer = 15f;
        totalElapsedTimer = 0f;

        if (enemyAI.animator != null)
        {
            originalApplyRootMotion = enemyAI.animator.applyRootMotion;
            // Root motion is turned off so the animation clips don't move the body while the agent
            // and the Facing slerp set its position and rotation.
            enemyAI.animator.applyRootMotion = false;

            // Make sure none of the sit/stand-up animation bools are already
            // stuck on, and put the animator into a plain walk.
            enemyAI.animator.SetBool(sitDownBoolName, false);
            enemyAI.animator.SetBool(animatorBoolName, false);
            enemyAI.animator.SetBool(standUpBoolName, false);
            enemyAI.animator.SetBool("walk", true);
            enemyAI.animator.SetBool("run", false);
            enemyAI.animator.SetBool("looking", false);
        }

        // isStopped is cleared here because the Facing phase stops the agent, and OnStateExit does
        // not undo that.
        enemyAI.agent.isStopped = false;
        enemyAI.agent.SetDestination(sitPoint.position);
    }

    private void TickBehavior()
    {
        totalElapsedTimer += Time.deltaTime;

        if (totalElapsedTimer >= maxTotalBehaviorTime)
        {
            if (enableDebugLogs)
            {
                Debug.LogWarning("<color=orange>[Sofa] Exceeded maxTotalBehaviorTime. Force-ending.</color>");
            }
            Finish();
            return;
        }

        // If any reference needed below goes missing during the routine, Finish ends it instead of
        // letting the code throw.
        if (enemyAI == null || enemyAI.agent == null || sitPoint == null || enemyBody == null)
        {
            Finish();
            return;
        }

        NavMeshAgent agent = enemyAI.agent;
        Animator animator = enemyAI.animator;

        // React immediately to the enemy seeing or hearing the player.
        if ((enemyAI.vision != null && enemyAI.vision.CanSeePlayer()) ||
            (enemyAI.hearing != null && enemyAI.hearing.TryGetHeardSound(out _)))
        {
            // If already mid-sit, play the stand-up animation first so the
            // transition back to normal movement stays smooth.
            if (phase == Phase.SittingDown || phase == Phase.Sitting)
            {
                if (enableDebugLogs)
                {
                    Debug.Log("<color=red>[Sofa] Player detected while seated - standing up before returning control.</color>");
                }
                // This return skips the switch for this frame. Because the phase is now
                // StandingUp, detection on later frames falls through to the stand-up timer
                // instead of restarting the stand-up.
                StartStandingUp(animator);
                return;
            }

            // During StandingUp, detection is ignored and the stand-up plays out on its timer
            // before control goes back.
            if (phase != Phase.StandingUp)
            {
                if (enableDebugLogs)
                {
                    Debug.Log("<color=red>[Sofa] Player detected before sitting down - aborting immediately.</color>");
                }
                Finish();
                return;
            }
        }

        switch (phase)
        {
            case Phase.WalkingToPoint:
            {
                // Only counted in this phase, so time spent facing or sitting does not use up the
                // walk limit.
                walkTimeoutTimer -= Time.deltaTime;
                if (walkTimeoutTimer <= 0f)
                {
                    if (enableDebugLogs)
                    {
                        Debug.LogWarning("<color=orange>[Sofa] Walk timeout! Couldn't reach the sit point.</color>");
                    }
                    Finish();
                    return;
                }

                if (HasArrived(agent))
                {
                    if (enableDebugLogs)
                    {
                        Debug.Log("<color=yellow>[Sofa] Arrived! Switching to Phase: Facing</color>");
                    }

                    // Stopping the agent, clearing its path and zeroing its velocity together keep
                    // it from sliding or planning a new path while the body turns.
                    agent.isStopped = true;
                    agent.ResetPath();
                    agent.velocity = Vector3.zero;
                    // Lock updateRotation so the agent doesn't fight our own
                    // facing rotation.
                    agent.updateRotation = false;

                    phase = Phase.Facing;
                    facingTimer = maxFacingTime;
                }
                break;
            }

            case Phase.Facing:
            {
                facingTimer -= Time.deltaTime;

                Quaternion targetRotation;
                if (lookTarget != null)
                {
                    // Only the horizontal direction is used, so the enemy turns about Y without
                    // tilting. If lookTarget is within 0.01 units horizontally (squared length
                    // 0.0001), the direction has no usable length and sitPoint's yaw is used
                    // instead.
                    Vector3 dir = lookTarget.position - enemyBody.position;
                    dir.y = 0f;
                    targetRotation = dir.sqrMagnitude > 0.0001f
                        ? Quaternion.LookRotation(dir.normalized, Vector3.up)
                        : Quaternion.Euler(0f, sitPoint.eulerAngles.y, 0f);
                }
                else
                {
                    // Only sitPoint's yaw is kept, so a tilted sit point still leaves the enemy
                    // upright.
                    targetRotation = Quaternion.Euler(0f, sitPoint.eulerAngles.y, 0f);
                }

                enemyBody.rotation = Quaternion.Slerp(
                    enemyBody.rotation,
                    targetRotation,
                    Time.deltaTime * facingRotationSpeed
                );

                // Counts as done when the yaw difference is within 3 degrees. DeltaAngle wraps the
                // difference into -180..180, so 359 and 1 degree are treated as 2 degrees apart.
                bool facingDone = Mathf.Abs(Mathf.DeltaAngle(enemyBody.eulerAngles.y, targetRotation.eulerAngles.y)) <= 3f;
                if (facingDone || facingTimer <= 0f)
                {
                    // The snap removes the last few degrees of error, or the whole rest of the
                    // turn when the timer ran out.
                    enemyBody.rotation = targetRotation;

                    if (enableDebugLogs)
                    {
                        Debug.Log("<color=cyan>[Sofa] Facing complete! Starting sit-down animation.</color>");
                    }

                    StartSittingDown(animator);
                }
                break;
            }

            case Phase.SittingDown:
            {
                phaseTimer -= Time.deltaTime;
                if (phaseTimer <= 0f)
                {
                    if (enableDebugLogs)
                    {
                        Debug.Log("<color=white>[Sofa] Sit-down finished - now holding sitting pose.</color>");
                    }
                    // Hands over to the held pose, where sitTimer counts the random hold time in
                    // place of phaseTimer.
                    StartSitting(animator);
                }
                break;
            }

            case Phase.Sitting:
            {
                sitTimer -= Time.deltaTime;
                if (sitTimer <= 0f)
                {
                    if (enableDebugLogs)
                    {
                        Debug.Log("<color=white>[Sofa] Sit duration over - standing up.</color>");
                    }
                    StartStandingUp(animator);
                }
                break;
            }

            case Phase.StandingUp:
            {
                phaseTimer -= Time.deltaTime;
                if (phaseTimer <= 0f)
                {
                    if (enableDebugLogs)
                    {
                        Debug.Log("<color=white>[Sofa] Stand-up finished - resuming normal AI.</color>");
                    }
                    if (animator != null)
                    {
                        animator.SetBool(standUpBoolName, false);
                    }
                    Finish();
                }
                break;
            }
        }
    }

    private void StartSittingDown(Animator animator)
    {
        // Walk is turned off in the same step that the sit-down bool is turned on, so the animator
        // goes from walking straight into the sit-down clip.
        if (animator != null)
        {
            animator.SetBool("walk", false);
            animator.SetBool(sitDownBoolName, true);
        }
        phase = Phase.SittingDown;
        phaseTimer = sitDownDuration;
    }

    /// <summary>
    /// Swaps the sit-down transition bool for the held-pose bool. The hold time is counted on
    /// sitTimer, not phaseTimer.
    /// </summary>
    private void StartSitting(Animator animator)
    {
        if (animator != null)
        {
            animator.SetBool(sitDownBoolName, false);
            animator.SetBool(animatorBoolName, true);
        }
        phase = Phase.Sitting;
        sitTimer = Random.Range(minSitDuration, maxSitDuration);
    }

    /// <summary>
    /// Reached both when the sit ends normally and when the player is seen or heard during
    /// SittingDown or Sitting.
    /// </summary>
    private void StartStandingUp(Animator animator)
    {
        if (animator != null)
        {
            animator.SetBool(animatorBoolName, false);
            animator.SetBool(standUpBoolName, true);
        }
        phase = Phase.StandingUp;
        phaseTimer = standUpDuration;
    }

    private bool HasArrived(NavMeshAgent agent)
    {
        // While the path is still being worked out, remainingDistance has no meaning, so the enemy
        // never counts as arrived.
        if (agent.pathPending)
        {
            return false;
        }

        // Use horizontal-only distance so the NavMesh assigning a slightly
        // different height (Y) to the destination point doesn't break the
        // distance check.
        Vector2 enemyFlat = new Vector2(enemyBody.position.x, enemyBody.position.z);
        Vector2 targetFlat = new Vector2(sitPoint.position.x, sitPoint.position.z);
        float flatDist = Vector2.Distance(enemyFlat, targetFlat);

        // Worked example: with the default 0.5, an enemy 0.3 units across and 0.3 units along from
        // the point is about 0.42 units away on the flat, which counts as arrived.
        if (flatDist <= arrivalDistance)
        {
            return true;
        }

        // Fallback: if the agent is within its stopping range of a complete
        // path and has practically come to rest, treat it as arrived.
        if (agent.pathStatus == NavMeshPathStatus.PathComplete
            && agent.remainingDistance <= agent.stoppingDistance + 0.5f)
        {
            if (agent.velocity.sqrMagnitude < 0.05f)
            {
                return true;
            }
        }

        return false;
    }

    // Resets the animator, agent and body rotation, starts the cooldown and
    // hands control back to EnemyAI.
    private void Finish()
    {
        // isActive is cleared first, so if EndScriptedBehavior leads to OnStateExit being called,
        // that method returns early and does not repeat the restore.
        isActive = false;
        cooldownTimer = minCooldownBetweenTriggers;

        if (enemyAI != null && enemyAI.animator != null)
        {
            enemyAI.animator.SetBool(sitDownBoolName, false);
            enemyAI.animator.SetBool(animatorBoolName, false);
            enemyAI.animator.SetBool(standUpBoolName, false);
            enemyAI.animator.applyRootMotion = originalApplyRootMotion;
        }

        if (enemyAI != null && enemyAI.agent != null)
        {
            // Unlock rotation again now that this behaviour is done and normal
            // AI movement should be allowed to manage facing naturally again.
            enemyAI.agent.isStopped = false;
            enemyAI.agent.updateRotation = true;
        }

        if (enemyBody != null)
        {
            // Puts back the local rotation saved in TryStart, replacing whatever rotation the
            // Facing phase set.
            enemyBody.localRotation = originalBodyLocalRotation;
        }

        if (enemyAI != null)
        {
            // Called last, after all the restores, so EnemyAI takes back control with the agent
            // and animator already returned to their normal settings.
            enemyAI.EndScriptedBehavior(this);
        }
    }

    // OnStateExit is called by EnemyAI when it forces the ScriptedBehavior
    // state back to something else mid-behaviour. Undo the animator, agent
    // and body rotation changes there too.
    public override void OnStateExit(EnemyAI.EnemyState state)
    {
        // Only an exit from ScriptedBehavior while the routine is running needs cleanup here.
        if (state != EnemyAI.EnemyState.ScriptedBehavior || !isActive)
        {
            return;
        }

        // Unlike Finish, this sets no cooldown and does not call EndScriptedBehavior.
        // cooldownTimer was zero or below when the routine started, so another roll can start it
        // again once the enemy is back in Patrol.
        isActive = false;

        if (enemyAI != null && enemyAI.animator != null)
        {
            enemyAI.animator.SetBool(sitDownBoolName, false);
            enemyAI.animator.SetBool(animatorBoolName, false);
            enemyAI.animator.SetBool(standUpBoolName, false);
            enemyAI.animator.applyRootMotion = originalApplyRootMotion;
        }

        if (enemyAI != null && enemyAI.agent != null)
        {
            enemyAI.agent.updateRotation = true;
        }

        if (enemyBody != null)
        {
            enemyBody.localRotation = originalBodyLocalRotation;
        }
    }
}
