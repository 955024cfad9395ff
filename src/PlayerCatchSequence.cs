using System.Collections;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.SceneManagement;

public class PlayerCatchSequence : MonoBehaviour
{
    [Header("Player - Movement/Camera Scripts To Disable")]
    [Tooltip("Every script that controls player movement or mouse-look - all disabled the instant the player is caught.")]
    public MonoBehaviour[] playerControlScripts;

    [Tooltip("Player body/mesh objects to disable the instant the player is caught (e.g. the body mesh that clips into the camera when the catch camera snaps to a tight angle, like right outside a vent). Re-enabled automatically at the end of the sequence. Leave empty if you don't need this.")]
    public GameObject[] playerBodyObjectsToHide;

    [Header("UI Elements")]
    [Tooltip("The crosshair image to disable when the player is caught.")]
    public GameObject crosshairImage;

    [Header("Player - Rotation Targets")]
    [Tooltip("The player's root/body transform (yaw). Leave empty if you only rotate the camera.")]
    public Transform playerBody;
    [Tooltip("The player's camera (or camera rig) transform - full look rotation (yaw + pitch).")]
    public Transform playerCameraTransform;

    [Header("Enemy")]
    public Transform enemyTransform;
    [Tooltip("Optional - an empty transform at the enemy's head/face height. Falls back to enemyTransform if empty.")]
    public Transform enemyFacePoint;
    public Animator enemyAnimator;
    public NavMeshAgent enemyAgent;
    public EnemyAI enemyAI;
    public EnemyAudio enemyAudio;

    [Header("Enemy - Animator State Names")]
    [Tooltip("Must exactly match the state name inside your Animator's Base Layer (case-sensitive).")]
    public string attackStateName = "Zombie Punching";
    public string roarStateName = "Roar";

    [Header("Timings")]
    [Tooltip("How fast the player smoothly rotates to face the enemy.")]
    public float rotationSpeed = 5f;
    [Tooltip("Small natural pause right after the Roar bool triggers, before checking for it to finish - covers the blend time into the Roar state.")]
    public float roarDelay = 1f;
    [Tooltip("If the Attack or Roar animation never seems to actually enter/finish (most commonly: the state name above doesn't exactly match your Animator), force the sequence to continue after this long rather than freezing forever.")]
    public float animationFailsafeTime = 6f;

    [Header("Camera Shake")]
    public float cameraShakeDuration = 0.3f;
    public float cameraShakeMagnitude = 0.15f;

    [Header("Final Scene")]
    [Tooltip("Exact scene name to load once the whole sequence finishes. Must be in Build Settings -> Scenes In Build.")]
    public string finalSceneName;
    public bool unlockCursorOnGameOver = true;

    private bool isSequencePlaying;

    public void TriggerCatch()
    {
        // This guard makes repeat catches while the sequence runs do nothing; it is never reset,
        // so a second catch on the same object is ignored.
        if (isSequencePlaying) return;
        isSequencePlaying = true;
        StartCoroutine(CatchSequenceRoutine());
    }

    IEnumerator CatchSequenceRoutine()
    {
        if (enemyAudio != null)
            enemyAudio.StopChaseStinger();

        // 1. Lock the player in place
        SetPlayerControlEnabled(false);

        // Hide the player's own body mesh before the camera starts turning, so it can't
        // clip into the view during the catch.
        SetPlayerBodyVisible(false);

        if (crosshairImage != null)
            crosshairImage.SetActive(false);

        // 2. Freeze the enemy and make it face the player
        if (enemyAgent != null)
        {
            // Stopping, zeroing velocity and clearing the path together keep the agent from
            // sliding or setting off again toward its old destination.
            enemyAgent.isStopped = true;
            enemyAgent.velocity = Vector3.zero;
            enemyAgent.ResetPath();
        }

        // EnemyAI is disabled after the agent is stopped so it can't give the agent a new
        // destination during the sequence.
        if (enemyAI != null)
            enemyAI.enabled = false;

        if (enemyAnimator != null)
        {
            // These bools are cleared so the animator leaves locomotion before attack is set.
            enemyAnimator.SetBool("walk", false);
            enemyAnimator.SetBool("run", false);
            enemyAnimator.SetBool("looking", false);
        }

        // 3. Rotate the player to face the monster (smoothly)
        yield return StartCoroutine(RotatePlayerToFaceEnemy());

        // Camera shake starts together with the attack, right before triggering the
        // first animation.
        if (cameraShakeDuration > 0f && playerCameraTransform != null)
            StartCoroutine(CameraShakeRoutine());

        // 4. Trigger the attack animation and its slap sound, then wait for it to finish
        if (enemyAnimator != null)
            enemyAnimator.SetBool("attack", true);

        if (enemyAudio != null)
            enemyAudio.PlaySlap();

        if (enemyAnimator != null)
            yield return StartCoroutine(WaitForAnimationToFinish(enemyAnimator, attackStateName));

        // attack is cleared before roar is set so the two bools are never true at the same time
        // once the attack has finished.
        if (enemyAnimator != null)
            enemyAnimator.SetBool("attack", false);

        // 5. Chain into the roar animation and its sound
        if (enemyAnimator != null)
            enemyAnimator.SetBool("roar", true);

        if (enemyAudio != null)
            enemyAudio.PlayRoar();

        // Small natural pause for the Roar's blend-in time, so the check below doesn't
        // fire against the tail end of "Zombie Punching" before it has visibly transitioned.
        yield return new WaitForSeconds(roarDelay);

        if (enemyAnimator != null)
            yield return StartCoroutine(WaitForAnimationToFinish(enemyAnimator, roarStateName));

        if (enemyAnimator != null)
            enemyAnimator.SetBool("roar", false);

        // Restore the player's body now that the sequence is over - the camera is about to
        // move on to load the final scene anyway, but this keeps the editor/scene state
        // consistent for anyone reusing this object.
        SetPlayerBodyVisible(true);

        // 6. Game over -> load the final scene
        if (unlockCursorOnGameOver)
        {
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
        }

        // With no scene name the sequence ends here with controls still disabled and
        // isSequencePlaying still true.
        if (!string.IsNullOrEmpty(finalSceneName))
            SceneManager.LoadScene(finalSceneName);
        else
            Debug.LogWarning("[PlayerCatchSequence] Final Scene Name is empty - nothing left to do. Set it in the Inspector.", this);
    }

    void SetPlayerControlEnabled(bool isEnabled)
    {
        if (playerControlScripts == null) return;
        foreach (MonoBehaviour script in playerControlScripts)
        {
            // Skip nulls (an empty array slot) and this script itself - disabling the
            // behaviour that's running this very coroutine mid-sequence would stop the
            // enemy freeze/animation steps that haven't run yet from ever happening.
            if (script != null && script != this)
                script.enabled = isEnabled;
        }
    }

    void SetPlayerBodyVisible(bool isVisible)
    {
        if (playerBodyObjectsToHide == null) return;
        foreach (GameObject o in playerBodyObjectsToHide)
        {
            if (o != null)
                o.SetActive(isVisible);
        }
    }

    IEnumerator RotatePlayerToFaceEnemy()
    {
        // With no face point and no enemy transform the player isn't turned at all and the
        // sequence moves straight on.
        Transform faceTarget = enemyFacePoint != null ? enemyFacePoint : enemyTransform;
        if (faceTarget == null) yield break;

        float elapsed = 0f;
        // 3s safety cap so the rotation can't keep running indefinitely if it never
        // gets within the finish angle.
        while (elapsed < 3f)
        {
            bool bodyDone = true;
            bool cameraDone = true;

            if (playerBody != null)
            {
                Vector3 toEnemy = faceTarget.position - playerBody.position;
                // The body turns only on yaw, so the pitch toward the enemy's face is applied to
                // the camera alone.
                toEnemy.y = 0f;

                // The check skips LookRotation when the target sits almost on top of the player,
                // where the direction would be zero; that part then counts as done.
                if (toEnemy.sqrMagnitude > 0.0001f)
                {
                    Quaternion desiredBody = Quaternion.LookRotation(toEnemy.normalized, Vector3.up);
                    // Slerp by deltaTime × rotationSpeed closes a fixed share of the remaining
                    // angle each frame. At 60 fps and speed 5 that share is about 8%, so it eases
                    // in and needs the 0.5° threshold to stop.
                    playerBody.rotation = Quaternion.Slerp(playerBody.rotation, desiredBody, Time.deltaTime * rotationSpeed);
                    bodyDone = Quaternion.Angle(playerBody.rotation, desiredBody) <= 0.5f;
                }
            }

            if (playerCameraTransform != null)
            {
                Vector3 toEnemy = faceTarget.position - playerCameraTransform.position;
                if (toEnemy.sqrMagnitude > 0.0001f)
                {
                    Quaternion desiredCam = Quaternion.LookRotation(toEnemy.normalized, Vector3.up);
                    playerCameraTransform.rotation = Quaternion.Slerp(playerCameraTransform.rotation, desiredCam, Time.deltaTime * rotationSpeed);
                    cameraDone = Quaternion.Angle(playerCameraTransform.rotation, desiredCam) <= 0.5f;
                }
            }

            // A missing body or camera counts as already done, so one of the two alone can end the
            // turn.
            if (bodyDone && cameraDone) yield break;

            elapsed += Time.deltaTime;
            yield return null;
        }
    }

    /// <summary>
    /// Waits for a named animator state to actually START, then waits for it to finish.
    /// Two safety nets on top of a plain "wait until done":
    ///
    /// 1. Max wait time - if the state is never entered within 2 seconds (a typo in the
    ///    Inspector, or a missing transition), or never finishes within animationFailsafeTime
    ///    seconds, a warning is logged and the sequence carries on.
    /// 2. The state only counts as finished when it is not in a transition, since
    ///    normalizedTime can already read >= 1 while a transition is still in progress.
    /// </summary>
    IEnumerator WaitForAnimationToFinish(Animator anim, string stateName, int layer = 0)
    {
        // Give the Animator one frame to actually react to the bool being set before checking.
        yield return null;

        float enterSafety = 0f;
        // A state never entered within 2 seconds is given up on, which is apart from
        // animationFailsafeTime.
        while (!anim.GetCurrentAnimatorStateInfo(layer).IsName(stateName) && enterSafety < 2f)
        {
            enterSafety += Time.deltaTime;
            yield return null;
        }

        if (!anim.GetCurrentAnimatorStateInfo(layer).IsName(stateName))
        {
            Debug.LogWarning($"[PlayerCatchSequence] Animator never entered a state named '{stateName}'. Check that this EXACTLY matches your Animator's state name (case-sensitive), and that a transition into it actually exists. Proceeding anyway so the sequence doesn't hang.", this);
            yield break;
        }

        float exitSafety = 0f;
        while (true)
        {
            AnimatorStateInfo state = anim.GetCurrentAnimatorStateInfo(layer);
            bool inTransition = anim.IsInTransition(layer);

            // Finished = still in the named state, play position reached the end, and NOT
            // currently in the middle of a transition.
            if (state.IsName(stateName) && !inTransition && state.normalizedTime >= 1f)
                yield break;

            exitSafety += Time.deltaTime;
            if (exitSafety >= animationFailsafeTime)
            {
                Debug.LogWarning($"[PlayerCatchSequence] '{stateName}' never registered as finished within {animationFailsafeTime}s. Forcing the sequence to continue.", this);
                yield break;
            }

            yield return null;
        }
    }

    IEnumerator CameraShakeRoutine()
    {
        if (playerCameraTransform == null) yield break;

        Vector3 originalLocalPos = playerCameraTransform.localPosition;
        float elapsed = 0f;

        while (elapsed < cameraShakeDuration)
        {
            // Each axis gets a random offset in [-magnitude, +magnitude], chosen again every
            // frame, with no depth offset.
            float x = (Random.value * 2f - 1f) * cameraShakeMagnitude;
            float y = (Random.value * 2f - 1f) * cameraShakeMagnitude;
            playerCameraTransform.localPosition = originalLocalPos + new Vector3(x, y, 0f);

            elapsed += Time.deltaTime;
            yield return null;
        }

        // The saved local position is restored, so another script moving the camera locally during
        // the shake is overwritten at the end.
        playerCameraTransform.localPosition = originalLocalPos;
    }
}
