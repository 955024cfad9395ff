/*
 * First-person controller built on a CharacterController. Each frame it checks Escape first, then,
 * unless paused or movement is blocked, runs mouse look, walking or ladder climbing with gravity,
 * crouch toggling and camera height with head bob, in that order. Pause state also sets the cursor
 * lock and the pause menu. Hide points and Ladder-tagged triggers switch the player into states
 * that stop movement or gravity.
 */
using UnityEngine;

public class PlayerController : MonoBehaviour
{
    [Header("Movement")]
    public float speed = 5f;
    public float crouchSpeed = 2.5f;

    [Header("Mouse Look")]
    public float mouseSensitivity = 200f;
    public Transform cameraPivot;

    [Header("Crouch")]
    public float normalHeight = 2f;
    public float crouchHeight = 1f;
    /// <summary>
    /// Vertical speed in units per second, kept across frames so gravity accumulates; zeroed on
    /// grabbing a ladder and every climbing frame.
    /// </summary>
    private float velocityY;

    [Header("References")]
    public CharacterController controller;
    public Animator animator;

    /// <summary>
    /// Accumulated camera pitch in degrees; yaw is not stored but applied straight to this
    /// transform.
    /// </summary>
    float xRotation;
    bool isCrouching;
    /// <summary>
    /// When false, Update returns right after the pause check, so look, movement, crouch and camera
    /// easing all stop.
    /// </summary>
    private bool canMove = true;

    [Header("Camera Heights")]
    public float standCamHeight = 1.6f;
    public float crouchCamHeight = 1f;
    public float cameraSmooth = 12f;

    [Header("Head Bob (safe version)")]
    public float walkBobSpeed = 8f;
    public float walkBobAmount = 0.04f;
    public float crouchBobSpeed = 5f;
    public float crouchBobAmount = 0.02f;

    [Header("Gravity")]
    float gravity = -9.81f;

    float bobTimer;
    /// <summary>
    /// Bob displacement added to the camera's Y last frame, removed again before the next height
    /// easing.
    /// </summary>
    float bobOffset;
    bool isPaused;
    bool isHidden;

    [Header("Controls")]
    public KeyCode crouchKey = KeyCode.LeftShift;
    [Header("Ladder")]
    public float climbSpeed = 3f;
    private bool isClimbing;

    void Start()
    {
        Cursor.lockState = CursorLockMode.Locked;
        Cursor.visible = false;

        // Start in stand state
        Vector3 camPos = cameraPivot.localPosition;
        camPos.y = standCamHeight;
        cameraPivot.localPosition = camPos;
    }

    void Update()
    {
        // Runs before the early return so Escape can still unpause, even when movement is blocked.
        HandlePause();

        // Pausing only skips this script's handling; SetPaused does not change Time.timeScale.
        if (isPaused || !canMove)
        {
            return;
        }

        Look();
        Move();
        HandleCrouch();
        HandleCamera();
    }

    void HandlePause()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            SetPaused(!isPaused);
        }
    }

    public bool IsPaused()
    {
        return isPaused;
    }

    public void SetPaused(bool paused)
    {
        isPaused = paused;
        Cursor.lockState = isPaused ? CursorLockMode.None : CursorLockMode.Locked;
        Cursor.visible = isPaused;
        GameFlowManager.Instance?.TogglePauseMenu(isPaused);
    }

    public void TogglePause()
    {
        SetPaused(!isPaused);
    }

    void Look()
    {
        float mouseX = Input.GetAxis("Mouse X") * mouseSensitivity * Time.deltaTime;
        float mouseY = Input.GetAxis("Mouse Y") * mouseSensitivity * Time.deltaTime;

        xRotation -= mouseY;
        xRotation = Mathf.Clamp(xRotation, -90f, 90f);

        cameraPivot.localRotation = Quaternion.Euler(xRotation, 0f, 0f);
        // Yaw turns the whole body, so the transform.right and forward used in Move follow the
        // view horizontally.
        transform.Rotate(Vector3.up * mouseX);
    }

    void Move()
    {
        float x = Input.GetAxis("Horizontal");
        float z = Input.GetAxis("Vertical");

        if (isClimbing)
        {
            velocityY = 0f; // No gravity while climbing

            // Move up and down based on 'Vertical' input (W and S keys)
            Vector3 climbMove = transform.right * x * speed +
                                Vector3.up * z * climbSpeed;

            // Horizontal input strafes at speed while W/S moves along world up at climbSpeed;
            // forward motion is dropped while climbing.
            controller.Move(climbMove * Time.deltaTime);

            // Update animator parameter for climbing
            animator.SetFloat("Speed", Mathf.Abs(z));

            return; // Skip normal walking logic
        }

        // move is not normalized: full diagonal input gives a magnitude of about 1.41, which also
        // goes to the Speed parameter.
        Vector3 move = transform.right * x + transform.forward * z;

        float currentSpeed = isCrouching ? crouchSpeed : speed;

        // Gravity
        if (controller.isGrounded && velocityY < 0)
        {
            // A small negative value instead of zero keeps each Move pressing into the ground
            // while stopping the speed from growing without bound; at 60 fps the next frame reads
            // about -2.16.
            velocityY = -2f;
        }
        velocityY += gravity * Time.deltaTime;

        // Combine horizontal + vertical movement
        Vector3 finalMove = move * currentSpeed + Vector3.up * velocityY;
        controller.Move(finalMove * Time.deltaTime);

        animator.SetFloat("Speed", move.magnitude);
    }

    void HandleCrouch()
    {
        if (Input.GetKeyDown(crouchKey))
        {
            // Each press flips the state, so crouch is a toggle rather than held.
            isCrouching = !isCrouching;

            float height = isCrouching ? crouchHeight : normalHeight;
            controller.height = height;
            // Centre at half the height keeps the capsule's bottom at the transform origin;
            // crouching to height 1 puts the centre at 0.5.
            controller.center = new Vector3(0, height / 2f, 0);

            animator.SetBool("IsCrouching", isCrouching);
        }
    }
    public void SetMovementEnabled(bool enabled)
    {
        canMove = enabled;
    }
    public bool IsHidden()
    {
        return isHidden;
    }
    public void EnterHideState(Transform hidePoint)
    {
        if (hidePoint != null)
        {
            // The controller is disabled around the teleport because an enabled
            // CharacterController can override a directly assigned position.
            controller.enabled = false;
            transform.position = hidePoint.position;
            transform.rotation = hidePoint.rotation;
            controller.enabled = true;
        }

        isHidden = true;
        canMove = false;
    }

    public void ExitHideState(Transform exitPoint)
    {
        if (exitPoint != null)
        {
            controller.enabled = false;
            transform.position = exitPoint.position;
            transform.rotation = exitPoint.rotation;
            controller.enabled = true;
        }

        // Movement is re-enabled unconditionally, even if SetMovementEnabled(false) was called
        // elsewhere meanwhile.
        isHidden = false;
        canMove = true;
    }
    void HandleCamera()
    {
        // Target height depends on crouch state
        float h = Input.GetAxis("Horizontal");
        float v = Input.GetAxis("Vertical");
        float inputMagnitude = new Vector2(h, v).magnitude;

        float targetHeight = isCrouching ? crouchCamHeight : standCamHeight;

        // With cameraSmooth 12 at 60 fps each frame closes 20% of the gap, so a crouch from 1.6 to
        // 1 drops 0.12 in the first frame.
        Vector3 camPos = cameraPivot.localPosition;

        // SMOOTH TRANSITION — no jump
        // Last frame's bob is taken off first, so only the eased height is eased.
        camPos.y = Mathf.Lerp(camPos.y - bobOffset, targetHeight, cameraSmooth * Time.deltaTime);

        // HEAD BOB — active only when walking, never while idle
        if (inputMagnitude > 0.1f && controller.isGrounded && !isClimbing)
        {
            // bobTimer is in radians: at walkBobSpeed 8 one full cycle takes about 0.79 seconds,
            // moving the camera by up to 0.04 either way.
            bobTimer += Time.deltaTime * (isCrouching ? crouchBobSpeed : walkBobSpeed);
            bobOffset = Mathf.Sin(bobTimer) *
                              (isCrouching ? crouchBobAmount : walkBobAmount);
            camPos.y += bobOffset;
        }
        else
        {
            bobTimer = 0f; // Reset bob so it doesn't restart from odd point next walk
            bobOffset = 0f;
        }

        cameraPivot.localPosition = camPos;
    }

    /// <summary>
    /// Climbing is entered and left only through trigger contact with colliders tagged Ladder.
    /// </summary>
    void OnTriggerEnter(Collider other)
{
    if (other.CompareTag("Ladder"))
    {
        isClimbing = true;
        velocityY = 0f; // Stop falling when grabbing the ladder
    }
}

void OnTriggerExit(Collider other)
{
    if (other.CompareTag("Ladder"))
    {
        isClimbing = false;
    }
}
}
