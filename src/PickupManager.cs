using UnityEngine;
using TMPro;

public class PickupManager : MonoBehaviour
{
    [Header("Camera")]
    [Tooltip("Player camera drag that here")]
    public Camera playerCamera;

    [Header("Pickup system for let him rob!")]
    [Tooltip("Drag as many objects as you want here.")]
    public GameObject[] pickupObjects;

    [Tooltip("Message/Name for each object above — SAME ORDER/INDEX as Pickup Objects.")]
    public string[] objectMessages;

    [Tooltip("Drop sound for each object above — SAME ORDER/INDEX as Pickup Objects.")]
    public AudioClip[] dropSounds;

    [Tooltip("Custom holding rotation (X, Y, Z angles) for each object — SAME ORDER/INDEX as Pickup Objects.")]
    public Vector3[] holdRotations;

    [Tooltip("Custom mass for each object — SAME ORDER/INDEX as Pickup Objects. Heavy items drop fast, light items toss further.")]
    public float[] objectMasses;

    [Header("Hand / Hold Point")]
    [Tooltip("Create an empty GameObject as child of Camera, place it in front. Drag it here.")]
    public Transform holdPoint;

    [Header("Interaction Settings")]
    [Tooltip("How far the player can reach to pick up")]
    public float interactionDistance = 3.5f;

    [Header("UI that will show while intracting")]
    [Tooltip("Here attach the ui want to see while intracting with a object")]
    public GameObject interactionUI;

    [Tooltip("Drag your TextMeshPro UI text component here to display the object message/name.")]
    public TextMeshProUGUI itemMessageText;

    private GameObject currentTarget;
    private GameObject heldObject;

    void Start()
    {
        if (interactionUI != null)
            interactionUI.SetActive(false);

        ClearMessageText();
        ValidateArrayLengths();
    }

    /// <summary>
    /// Checks, once at startup, that each per-object list (messages, drop sounds, hold
    /// rotations, masses) has the same length as Pickup Objects. They're indexed together
    /// by position, so a mismatch applies the wrong property to an object (or none at all).
    /// Mismatches are only logged as warnings.
    /// </summary>
    void ValidateArrayLengths()
    {
        // A null Pickup Objects list counts as zero, so any filled per-object list then warns.
        int count = pickupObjects != null ? pickupObjects.Length : 0;

        if (objectMessages != null && objectMessages.Length != count)
            Debug.LogWarning($"[PickupManager] 'Object Messages' has {objectMessages.Length} entries but 'Pickup Objects' has {count} - they must match up by index or the wrong data will be used.", this);

        if (dropSounds != null && dropSounds.Length != count)
            Debug.LogWarning($"[PickupManager] 'Drop Sounds' has {dropSounds.Length} entries but 'Pickup Objects' has {count} - they must match up by index.", this);

        if (holdRotations != null && holdRotations.Length != count)
            Debug.LogWarning($"[PickupManager] 'Hold Rotations' has {holdRotations.Length} entries but 'Pickup Objects' has {count} - they must match up by index, or the wrong rotation (or none) will be applied.", this);

        if (objectMasses != null && objectMasses.Length != count)
            Debug.LogWarning($"[PickupManager] 'Object Masses' has {objectMasses.Length} entries but 'Pickup Objects' has {count} - they must match up by index.", this);
    }

    void Update()
    {
        if (heldObject == null)
        {
            DetectTarget();
        }

        HandlePickupInput();
    }

    void LateUpdate()
    {
        // The object is held under holdPoint by parenting, and every frame its local pose is reset
        // to the hold point, which undoes any drift from animation or physics.
        if (heldObject != null && holdPoint != null)
        {
            heldObject.transform.localPosition = Vector3.zero;
            heldObject.transform.localRotation = Quaternion.Euler(GetHoldRotation(heldObject));
        }
    }

    void DetectTarget()
    {
        // playerCamera must be assigned, because this runs every frame while nothing is held and
        // is never null-checked.
        Ray ray = new Ray(playerCamera.transform.position, playerCamera.transform.forward);

        if (Physics.Raycast(ray, out RaycastHit hit, interactionDistance))
        {
            if (IsPickupable(hit.collider.gameObject))
            {
                // Only the collider's own GameObject is matched, so a pickup whose collider sits
                // on a child object is never targeted.
                currentTarget = hit.collider.gameObject;
                ShowUI(true);
                UpdateMessageText(currentTarget);
                return;
            }
        }

        currentTarget = null;
        ShowUI(false);
        ClearMessageText();
    }

    void HandlePickupInput()
    {
        // currentTarget is refreshed only while the hands are empty and is cleared on pickup, so E
        // cannot grab a second object while one is held.
        if (currentTarget == null) return;

        // Pick up with E
        if (Input.GetKeyDown(KeyCode.E))
        {
            PickUpObject(currentTarget);
        }
    }

    public void ExternalPickUp(GameObject obj)
    {
        // A held object blocks an external pickup the same way it blocks the E key.
        if (heldObject != null) return;
        if (!IsPickupable(obj)) return;
        PickUpObject(obj);
    }

    void PickUpObject(GameObject obj)
    {
        // heldObject is set before physics is changed, so LateUpdate starts pinning the object on
        // the next frame.
        heldObject = obj;

        // Disable physics so it doesn't fall
        Rigidbody rb = obj.GetComponent<Rigidbody>();
        if (rb != null)
        {
            // Making the body kinematic stops gravity and collisions from pulling the object away
            // from the hold point while it is carried.
            rb.isKinematic = true;
            rb.useGravity = false;
        }

        // Disable collider so it doesn't block movement
        Collider col = obj.GetComponent<Collider>();
        if (col != null)
            col.enabled = false;

        // Parent to hold point
        obj.transform.SetParent(holdPoint);
        obj.transform.localPosition = Vector3.zero;
        obj.transform.localRotation = Quaternion.Euler(GetHoldRotation(obj));

        currentTarget = null;
        ShowUI(false);
        ClearMessageText();

        Debug.Log("[PickupManager] Carrying: " + obj.name);
    }

    bool IsPickupable(GameObject obj)
    {
        // pickupObjects must not be null here, and the same holds for the Get... lookups below.
        foreach (var item in pickupObjects)
        {
            if (item == obj) return true;
        }
        return false;
    }

    public Vector3 GetHoldRotation(GameObject obj)
    {
        // The first matching index wins, so a duplicate entry always uses the properties of its
        // first slot.
        for (int i = 0; i < pickupObjects.Length; i++)
        {
            if (pickupObjects[i] == obj)
            {
                if (holdRotations != null && i < holdRotations.Length)
                    return holdRotations[i];
                return Vector3.zero;
            }
        }
        return Vector3.zero;
    }

    /// <summary>
    /// Returns the configured mass for a pickup. Falls back to the standard default (1)
    /// for an object missing from the masses array or still set to 0, so an unfilled entry
    /// (the Inspector default for a newly added array element) never yields a zero mass.
    /// </summary>
    public float GetObjectMass(GameObject obj)
    {
        for (int i = 0; i < pickupObjects.Length; i++)
        {
            if (pickupObjects[i] == obj)
            {
                if (objectMasses != null && i < objectMasses.Length && objectMasses[i] > 0f)
                    return objectMasses[i];
                // Example: with masses {2, 0} the second object gets 1, not 0.
                return 1f;
            }
        }

        return 1f;
    }

    public AudioClip GetDropSound(GameObject obj)
    {
        for (int i = 0; i < pickupObjects.Length; i++)
        {
            if (pickupObjects[i] == obj)
            {
                // dropSounds is not null-checked here, unlike the other lists, so it must be
                // assigned before this is called.
                if (i < dropSounds.Length)
                    return dropSounds[i];
                return null;
            }
        }
        return null;
    }

    public string GetObjectMessage(GameObject obj)
    {
        for (int i = 0; i < pickupObjects.Length; i++)
        {
            if (pickupObjects[i] == obj)
            {
                if (objectMessages != null && i < objectMessages.Length)
                    return objectMessages[i];

                return string.Empty;
            }
        }

        return string.Empty;
    }

    void UpdateMessageText(GameObject obj)
    {
        if (itemMessageText != null)
            itemMessageText.text = GetObjectMessage(obj);
    }

    void ClearMessageText()
    {
        if (itemMessageText != null)
            itemMessageText.text = string.Empty;
    }

    void ShowUI(bool show)
    {
        if (interactionUI != null)
            interactionUI.SetActive(show);
    }

    public GameObject GetHeldObject()
    {
        return heldObject;
    }

    /// <summary>
    /// Clears the player's currently held object without dropping it in the world - used when
    /// the held object is handed off to something else (e.g. placed on a pedestal). The
    /// caller is responsible for reparenting/redisabling the model itself.
    /// </summary>
    public void ClearHeldObject()
    {
        // The object keeps its kinematic body, disabled collider and parent here; only this
        // manager's reference and UI are reset.
        heldObject = null;
        currentTarget = null;
        ShowUI(false);
        ClearMessageText();
    }
}
