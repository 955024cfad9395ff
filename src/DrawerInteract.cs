/*
 * Drives a sliding drawer. Each frame a ray from the player camera is checked, and the TMP prompt
 * fades in only while the first hit within reach is the assigned interaction collider. Interact,
 * the interface entry point, flips the open state, plays the matching clip and starts a coroutine.
 * That coroutine moves the drawer body, or this transform, between the position recorded in Start
 * and an offset along the chosen axis. While it runs, isSliding suspends raycasting and new
 * interactions, and the prompt fades out.
 */
using System.Collections;
using UnityEngine;
using TMPro;

public class DrawerInteract : MonoBehaviour, IInteractable
{
    [Header("Raycast & Player Settings")]
    [Tooltip("Player camera reference for local UI text raycasting")]
    public Camera playerCamera;
    [Tooltip("Maximum interaction reach distance")]
    public float interactionDistance = 3f;

    [Header("Interaction Collider Slot")]
    [Tooltip("Assign the specific collider here (e.g. handle/knob collider). The text will only appear and the drawer will only open when looking at this collider.")]
    public Collider interactionCollider; // User assigns the specific interaction collider here!

    [Header("UI Message System (TextMeshPro)")]
    [Tooltip("Drag your local TextMeshProUGUI text box here for the smooth fade effect")]
    public TextMeshProUGUI interactionText; // TMP text box reference!
    public string openMessage = "(E) Open Drawer";
    public string closeMessage = "(E) Close Drawer";
    [Tooltip("UI Fade In/Out speed")]
    public float uiFadeSpeed = 10f;

    [Header("Drawer Body & Movement Settings")]
    [Tooltip("Drag the specific moving part/mesh of the drawer here for sliding reference. Body slot is just for reference which body will slide.")]
    public Transform drawerBody; // Optional reference to the drawer body (for movement)
    [Tooltip("Distance the drawer slides out when opened")]
    public float slideDistance = 0.4f;
    /// <summary>
    /// Units per second for MoveTowards; at 2 with the default 0.4 distance, a full slide takes
    /// about 0.2 seconds.
    /// </summary>
    [Tooltip("Speed of sliding movement")]
    public float slideSpeed = 2f;
    [Tooltip("Choose the direction the drawer slides outward relative to its model rotation")]
    public SlideDirection direction = SlideDirection.LocalZ; // Selector instead of raw vector fields!

    public enum SlideDirection
    {
        LocalZ,
        NegativeZ,
        LocalX,
        NegativeX,
        LocalY,
        NegativeY
    }

    [Header("Sounds")]
    public AudioSource audioSource;
    public AudioClip openSound;
    public AudioClip closeSound;

    /// <summary>
    /// Flipped only by Interact; setting it directly changes the prompt text but moves nothing
    /// until the next slide.
    /// </summary>
    public bool isOpen = false;
    private Vector3 closedLocalPos;
    private CanvasGroup uiCanvasGroup;
    private bool isPlayerLooking = false; // Track raycast state
    private bool isSliding = false; // Prevent raycast updates during animation!

    /// <summary>
    /// Every position read and write goes through this. The assigned body moves if there is one,
    /// and otherwise this object does.
    /// </summary>
    private Transform TargetTransform => drawerBody != null ? drawerBody : transform;

    /// <summary>
    /// Adds a CanvasGroup when the text lacks one and starts the prompt hidden and inactive.
    /// UpdateUISmooth relies on uiCanvasGroup being set whenever interactionText is.
    /// </summary>
    private void Awake()
    {
        // Ensure CanvasGroup exists on TMP object for alpha fading
        if (interactionText != null)
        {
            uiCanvasGroup = interactionText.GetComponent<CanvasGroup>();
            if (uiCanvasGroup == null)
            {
                uiCanvasGroup = interactionText.gameObject.AddComponent<CanvasGroup>();
            }
            uiCanvasGroup.alpha = 0f;
            interactionText.gameObject.SetActive(false);
        }
    }

    private void Start()
    {
        // Both slide targets are measured from this single snapshot of the moved transform's local
        // position at Start.
        closedLocalPos = TargetTransform.localPosition;
        
        if (interactionCollider == null)
        {
            Debug.LogWarning($"[DrawerInteract] No interactionCollider assigned on {gameObject.name}. Please assign the handle/interaction collider slot in the Inspector.", this);
        }
    }

    void Update()
    {
        // Only check raycasts when drawer is NOT currently sliding!
        if (!isSliding)
        {
            DetectRaycast();
        }
        // Runs even while sliding, so a visible prompt keeps fading out during movement.
        UpdateUISmooth();
    }

    // --- RAYCAST DETECTION TO SHOW PROMPT ONLY ON ASSIGNED COLLIDER ---
    private void DetectRaycast()
    {
        if (playerCamera == null) return;

        Ray ray = new Ray(playerCamera.transform.position, playerCamera.transform.forward);
        // Only the first collider along the ray counts, so anything else within reach in front of
        // the handle hides the prompt.
        if (Physics.Raycast(ray, out RaycastHit hit, interactionDistance))
        {
            // Check if the looked object is exactly our assigned interactionCollider
            bool hitsDesignatedCollider = interactionCollider != null && hit.collider == interactionCollider;

            if (hitsDesignatedCollider)
            {
                isPlayerLooking = true;
            }
            else
            {
                isPlayerLooking = false;
            }
        }
        else
        {
            isPlayerLooking = false;
        }
    }

    // --- SMOOTH ALPHA (OPACITY) INTERPOLATION ---
    private void UpdateUISmooth()
    {
        if (interactionText == null) return;

        // SlideDrawer clears isPlayerLooking and raycasting is paused while sliding, so the prompt
        // cannot fade back in mid-slide.
        if (isPlayerLooking && !isSliding)
        {
            interactionText.text = GetInteractText(); // Refresh prompt text dynamically
            
            if (!interactionText.gameObject.activeSelf)
            {
                interactionText.gameObject.SetActive(true);
                uiCanvasGroup.alpha = 0f; // Reset before animating in
            }

            // Smoothly fade in up to alpha 1
            uiCanvasGroup.alpha = Mathf.MoveTowards(uiCanvasGroup.alpha, 1f, Time.deltaTime * uiFadeSpeed);
        }
        else
        {
            if (interactionText.gameObject.activeSelf)
            {
                // Smoothly fade out down to alpha 0
                uiCanvasGroup.alpha = Mathf.MoveTowards(uiCanvasGroup.alpha, 0f, Time.deltaTime * uiFadeSpeed);

                // MoveTowards lands on 0 exactly, so this snaps the alpha and deactivates the text
                // once the fade completes.
                if (uiCanvasGroup.alpha <= 0.01f)
                {
                    uiCanvasGroup.alpha = 0f;
                    interactionText.gameObject.SetActive(false);
                }
            }
        }
    }

    public string GetInteractText()
    {
        return isOpen ? closeMessage : openMessage;
    }

    public void Interact()
    {
        if (isSliding) return; // Prevent spamming while sliding!

        // The state flips first, so PlaySound picks the clip for the new state and SlideDrawer
        // targets the new position.
        isOpen = !isOpen;
        PlaySound();
        StartCoroutine(SlideDrawer());
    }

    private IEnumerator SlideDrawer()
    {
        isSliding = true;
        isPlayerLooking = false; // Force hide UI immediately for clean sliding

        // Get the actual vector direction based on user's model selection
        Vector3 slideDir = GetDirectionVector();

        // Example: closed at (0,0,0) with LocalZ and distance 0.4 gives an open target of
        // (0,0,0.4). Closing always returns to the recorded position.
        Vector3 targetLocalPos = isOpen
            ? closedLocalPos + slideDir * slideDistance
            : closedLocalPos;

        // Steps once per frame until within 0.001 units, then the line after the loop snaps
        // exactly onto the target.
        while (Vector3.Distance(TargetTransform.localPosition, targetLocalPos) > 0.001f)
        {
            TargetTransform.localPosition = Vector3.MoveTowards(
                TargetTransform.localPosition,
                targetLocalPos,
                Time.deltaTime * slideSpeed
            );

            yield return null;
        }

        TargetTransform.localPosition = targetLocalPos;
        isSliding = false; // Re-enable interactions after sliding finishes
    }

    /// <summary>
    /// The vector is added to localPosition, so these axes are those of the moved transform's
    /// parent space, not of its own rotation.
    /// </summary>
    private Vector3 GetDirectionVector()
    {
        switch (direction)
        {
            case SlideDirection.LocalZ: return Vector3.forward;
            case SlideDirection.NegativeZ: return Vector3.back;
            case SlideDirection.LocalX: return Vector3.right;
            case SlideDirection.NegativeX: return Vector3.left;
            case SlideDirection.LocalY: return Vector3.up;
            case SlideDirection.NegativeY: return Vector3.down;
            // Any value outside the enum falls back to forward.
            default: return Vector3.forward;
        }
    }

    /// <summary>
    /// Reads isOpen after Interact flipped it, so opening plays openSound. A missing source or clip
    /// simply plays nothing.
    /// </summary>
    private void PlaySound()
    {
        if (audioSource == null)
        {
            return;
        }

        AudioClip clip = isOpen ? openSound : closeSound;
        if (clip != null)
        {
            audioSource.PlayOneShot(clip);
        }
    }
}
