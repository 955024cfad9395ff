using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Drops whatever the PickupManager holds with gravity on, a small forward push and mass-scaled
/// spin, then hands settling to a DroppedObject marker.
/// </summary>
public class DropSystem : MonoBehaviour
{
    [Header("References")]
    [Tooltip("Drag your PickupManager script here")]
    public PickupManager pickupManager;
    [Tooltip("Drag your Player Camera here")]
    public Camera playerCamera;

    [Header("Drop Settings")]
    [Tooltip("Key to drop the held object")]
    public KeyCode dropKey = KeyCode.Space;
    [Header("Physics Tuning (Granny-style realistic drop)")]
    [Tooltip("Small forward nudge applied on drop, scaled down for heavier objects (same impulse produces less velocity change on more mass). Set to 0 for a pure straight-down drop with no toss at all.")]
    public float dropForwardForce = 1f;
    [Tooltip("Maximum random spin applied on drop - lighter objects spin more, heavier objects barely spin. Set to 0 to disable spin entirely for a heavier, more controlled 'drop' feel rather than a 'toss'.")]
    public float maxDropSpin = 1.5f;
    [Tooltip("Tag used to identify actual ground. The dropped object only 'settles' (freezes, stops simulating) once it lands on something with this tag - not from bumping a wall or piece of furniture on the way down.")]
    public string groundTag = "Ground";
    [Tooltip("Optional - Physics Material applied to the dropped object's collider on drop. Controls bounciness/friction so objects settle naturally instead of bouncing around or sliding forever. Leave empty to keep whatever material the object already has.")]
    public PhysicsMaterial dropPhysicsMaterial;

    [Header("Drop UI")]
    [Tooltip("UI panel that shows when player is holding something")]
    public GameObject dropUI;
    [Tooltip("Text inside drop UI — example: [Space] Drop")]
    public Text dropText;
    [Tooltip("What the drop UI text says")]
    public string dropMessage = "[Space] Drop";

    void Start()
    {
        ShowUI(false);
    }

    void Update()
    {
        CheckHoldingState();
        HandleDropInput();
    }

    void CheckHoldingState()
    {
        if (pickupManager == null) return;

        // Run every frame, so the drop panel follows the held state even when something else
        // clears it.
        bool isHolding = pickupManager.GetHeldObject() != null;

        ShowUI(isHolding);
    }

    void HandleDropInput()
    {
        if (!Input.GetKeyDown(dropKey)) return;
        if (pickupManager == null) return;
        if (pickupManager.GetHeldObject() == null) return;

        DropObject();
    }

    void DropObject()
    {
        GameObject obj = pickupManager.GetHeldObject();
        if (obj == null) return;

        // Unparent before re-enabling physics - an object left parented under the
        // hand/camera hierarchy would stay parentally attached even with physics on,
        // so a Rigidbody can't actually fall independently and can look like it's
        // "inside" its parent instead of resting in the world.
        obj.transform.SetParent(null);

        Collider col = obj.GetComponent<Collider>();
        if (col != null)
        {
            // Collider is re-enabled here, so while held it is expected to be off.
            col.enabled = true;
            if (dropPhysicsMaterial != null) col.material = dropPhysicsMaterial;
        }

        Rigidbody rb = obj.GetComponent<Rigidbody>();
        if (rb != null)
        {
            rb.isKinematic = false;
            rb.useGravity = true;

            // 1. Surface penetration defense (GTA V clash protection)
            rb.collisionDetectionMode = CollisionDetectionMode.ContinuousDynamic;
            rb.interpolation = RigidbodyInterpolation.Interpolate;

            // Clamp mass for stable simulation (prevents ODE instability from extreme mass values)
            float objectMass = pickupManager.GetObjectMass(obj);
            // A mass of zero or less becomes 0.01, keeping the square root in the spin divisor
            // above zero.
            rb.mass = Mathf.Max(0.01f, objectMass);

            // Granny-style drop: only Space (drop) uses gravity, minimal velocity
            // 2. Mass-scaled spin (Elite feature: lighter objects = more spin, heavier = less)
            rb.angularVelocity = maxDropSpin > 0f ? Random.insideUnitSphere * (maxDropSpin / Mathf.Sqrt(rb.mass)) : Vector3.zero;

            // Small forward nudge only (much smaller than throw force)
            if (playerCamera != null && dropForwardForce > 0f)
            {
                // An impulse divides by mass, so 1 unit of force gives a 1 kg object 1 m/s but a 4
                // kg one 0.25 m/s.
                rb.AddForce(playerCamera.transform.forward * dropForwardForce, ForceMode.Impulse);
            }
        }

        // Adds a new marker on every drop, so one object dropped several times ends up with
        // several markers.
        DroppedObject droppedMarker = obj.AddComponent<DroppedObject>();
        droppedMarker.dropSound = pickupManager.GetDropSound(obj);
        droppedMarker.groundTag = groundTag;

        // A drop by the player always sounds, however softly it lands.
        ItemDropSound itemDropSound = obj.GetComponent<ItemDropSound>();
        if (itemDropSound != null)
            itemDropSound.MarkAsDropped();

        // Cleared after the physics is set up because the steps above still ask the manager about
        // the object.
        pickupManager.ClearHeldObject();
        ShowUI(false);

        Debug.Log("[DropSystem] Dropped: " + obj.name + (rb != null ? $" with Mass: {rb.mass}" : ""));
    }

    void ShowUI(bool show)
    {
        if (dropUI != null)
            dropUI.SetActive(show);

        // Always keep message text assigned
        if (dropText != null)
            dropText.text = dropMessage;
    }
}
