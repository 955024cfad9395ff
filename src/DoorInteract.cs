using UnityEngine;
using TMPro;

/// <summary>
/// Door that rotates about local Y between two cached rotations and handles its own raycast prompt,
/// key lock, external block and enemy access.
/// </summary>
public class DoorInteract : MonoBehaviour, IInteractable
{
    [Header("Raycast & Player Settings")]
    [Tooltip("Player camera reference for raycasting")]
    public Camera playerCamera;
    [Tooltip("Player reference (optional/external checks)")]
    public GameObject player;
    [Tooltip("Maximum interaction reach distance")]
    public float interactionDistance = 3f;

    [Header("UI Message System (TextMeshPro)")]
    [Tooltip("Drag your TextMeshProUGUI text box here")]
    public TextMeshProUGUI interactionText; // TMP component to display the prompt!
    [Tooltip("UI Fade In/Out speed")]
    public float uiFadeSpeed = 10f;

    [Header("Door Settings")]
    [Tooltip("At what angle will the door rotate")]
    public float openAngle = 90f;
    [Tooltip("Speed of the door rotation")]
    public float rotationSpeed = 5f;
    public string openMessage = "(E) to Open";
    public string closeMessage = "(E) to Close";
    public string lockedMessage = "Padlock key needed";
    [Tooltip("Minimum time (in seconds) between toggle inputs to prevent rapid double-triggering")]
    public float interactionCooldown = 0.5f;

    [Header("Door Sounds")]
    [Tooltip("AudioSource on this door that plays the open/close sounds")]
    public AudioSource audioSource;
    [Tooltip("Sound played when the door opens")]
    public AudioClip openSound;
    [Tooltip("Sound played when the door closes")]
    public AudioClip closeSound;

    [Header("Key Requirement")]
    [Tooltip("Optional required key item. Leave empty if unlocked.")]
    public GameObject requiredKey;
    [Tooltip("Reference to the PickupManager to verify key ownership.")]
    public PickupManager pickupManager;

    [Header("Enemy AI Access")]
    [Tooltip("If checked, enemy AI can open this door even while locked.")]
    public bool enemyCanBypassLock = false;

    [Header("External Block")]
    [Tooltip("When true, the door cannot be opened regardless of keys.")]
    public bool isBlocked = false;
    [Tooltip("Message shown when the door is blocked externally")]
    public string blockedMessage = "Something is blocking the door";

    [Header("State & Messages")]
    public bool isOpen = false;


    [Tooltip("Once true, this door never asks for the key again")]
    [SerializeField] private bool isUnlockedPermanently = false; 


    public bool IsOpen => isOpen;

    private Quaternion closedRotation;
    private Quaternion openRotation;
    private float cooldownTimer = 0f;
    private CanvasGroup uiCanvasGroup;
    private bool isPlayerLooking = false; // Track raycast state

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
            uiCanvasGroup.alpha = 0f; // Hide completely on start
            interactionText.gameObject.SetActive(false);
        }
    }

    private void Start()
    {
        // Taken in Start, so the door must be placed closed; an open start pose becomes the closed
        // rotation.
        closedRotation = transform.localRotation;
        // Open pose is openAngle degrees about Y applied on top of the closed pose, e.g. 90 swings
        // a quarter turn from wherever it was placed.
        openRotation = Quaternion.Euler(0, openAngle, 0) * closedRotation;
    }

    void Update()
    {
        // The timer goes below zero and stays there; only a positive value blocks toggles.
        if (cooldownTimer > 0)
        {
            cooldownTimer -= Time.deltaTime;
        }

        // 1. Raycast detection logic to show text
        DetectRaycast();

        // 2. Smooth interface visibility handling
        UpdateUISmooth();

        // 3. Smooth door rotation
        Quaternion target = isOpen ? openRotation : closedRotation;
        // Slerp with a per-frame factor eases in exponentially, so the door approaches the target
        // quickly then slows, never snapping exactly.
        transform.localRotation = Quaternion.Slerp(
            transform.localRotation,
            target,
            Time.deltaTime * rotationSpeed
        );
    }

    // --- RAYCAST DETECTION TO SHOW/HIDE PROMPT ---
    private void DetectRaycast()
    {
        if (playerCamera == null) return;

        Ray ray = new Ray(playerCamera.transform.position, playerCamera.transform.forward);
        if (Physics.Raycast(ray, out RaycastHit hit, interactionDistance))
        {
            // Only box colliders on this door or its children count; any other collider type in
            // front of the camera hides the prompt.
            bool hitsThisCollider = hit.collider is BoxCollider && (hit.collider.gameObject == gameObject || hit.transform.IsChildOf(transform));
            
            if (hitsThisCollider)
            {
                isPlayerLooking = true;

                // Instantaneous Toggle via Raycast Hit (using E key)
                if (Input.GetKeyDown(KeyCode.E))
                {
                    // Input is read only while looking at the door, so E elsewhere never toggles
                    // it.
                    Interact(); // Opens door, plays sound, updates text instantly!
                }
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

        if (isPlayerLooking)
        {
            interactionText.text = GetInteractText(); // Refresh prompt text dynamically
            
            if (!interactionText.gameObject.activeSelf)
            {
                interactionText.gameObject.SetActive(true);
                // Starting from zero on every show makes the prompt fade in fresh instead of
                // reappearing at a leftover alpha.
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

                // The threshold hides the text once it is nearly transparent rather than waiting
                // on an exact zero.
                if (uiCanvasGroup.alpha <= 0.01f)
                {
                    uiCanvasGroup.alpha = 0f;
                    interactionText.gameObject.SetActive(false);
                }
            }
        }
    }

    private bool HasRequiredKey()
    {
        // 1. If no key is assigned, the door is always unlocked
        if (requiredKey == null)
        {
            return true;
        }

        // 2. PERMANENT UNLOCK CHECK: If it was unlocked before, always return true!
        if (isUnlockedPermanently)
        {
            return true;
        }

        // 3. Check reference safety (fallback only when the key has not been used yet)
        if (pickupManager == null)
        {
            return false;
        }

        // 4. Verify if pickupManager has target key physical object inside inventory
        GameObject heldObj = pickupManager.GetHeldObject();
        // The key only counts while it is the object actually held, not merely owned.
        return heldObj == requiredKey;
    }

    public string GetInteractText()
    {
        // 1. Check external block first
        if (isBlocked)
        {
            return blockedMessage;
        }

        // 2. If locked, show text requesting key
        if (!HasRequiredKey())
        {
            return lockedMessage;
        }

        // 3. Otherwise unlocked, indicate open or close state
        return isOpen ? closeMessage : openMessage;
    }

    public void Interact()
    {
        TryToggleDoor();
    }

    /// <summary>
    /// Enemies need the bypass flag, which lets them past the key lock whatever the player holds,
    /// and a block always stops them.
    /// </summary>
    public bool CanEnemyOpen()
    {
        if (isBlocked)
        {
            return false;
        }

        // Enemy still cannot bypass blockers
        return enemyCanBypassLock;
    }

    public bool RequestOpenByEnemy()
    {
        if (!CanEnemyOpen())
        {
            return false;
        }

        // Enemies only open doors; an already open door stays open and makes no sound.
        if (!isOpen)
        {
            isOpen = true;
            // Enemy-triggered sound skips the AI noise event so the AI is not alerted by its own
            // door.
            PlayDoorSound(triggeredByEnemy: true);
        }

        return true;
    }

    private void TryToggleDoor()
    {
        // Minimum cooldown protection against rapid toggles
        if (cooldownTimer > 0f)
        {
            return;
        }

        if (isBlocked)
        {
            Debug.Log("[DoorInteract] Blocked externally.");
            return;
        }

        // Verify possession of key
        if (!HasRequiredKey())
        {
            // Reached only when requiredKey is set, because a null key makes HasRequiredKey return
            // true.
            Debug.Log("[DoorInteract] Locked. Need: " + requiredKey.name);
            return; // Door remains closed while locked
        }

        // PERMANENT UNLOCK: If we just proved possession through pickupManager, unlock forever
        if (requiredKey != null && !isUnlockedPermanently)
        {
            isUnlockedPermanently = true;
            Debug.Log("[DoorInteract] Unlocked permanently with: " + requiredKey.name);
        }

        // Set only on a successful toggle; blocked or locked attempts can be retried at once.
        cooldownTimer = interactionCooldown;

        isOpen = !isOpen;
        PlayDoorSound();
    }

    private void PlayDoorSound(bool triggeredByEnemy = false)
    {
        if (audioSource == null)
        {
            return;
        }

        // Read after isOpen flips, so the clip matches the new state.
        AudioClip clip = isOpen ? openSound : closeSound;
        if (clip != null)
        {
            audioSource.PlayOneShot(clip);
        }

        if (!triggeredByEnemy)
        {
            // Player-driven door noise reaches AI within 15 units.
            AISoundEvents.EmitSound(transform.position, 15f, 3, gameObject);
        }
    }
}
