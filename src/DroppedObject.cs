using UnityEngine;

/// <summary>
/// When a dropped object settles on the ground, broadcasts a sound event via
/// AISoundEvents so enemies can react to the drop.</summary>
public class DroppedObject : MonoBehaviour
{
    // Tags tend not to come along for the ride when an asset is copy-pasted into a
    // new scene, so if this object reports as the wrong (or no) tag, set the tag
    // asset (Edit > Project Settings > Tags and Layers) to match the correct tag.
    [Tooltip("Only settles (freezes physics) once it lands on something with this tag - " +
             "avoids freezing mid-air or at a weird angle from an incidental bump against a " +
             "wall or piece of furniture on the way down.")]
    public string groundTag = "Ground";

    [Tooltip("Sound played when this object hits the ground (set automatically by DropSystem)")]
    public AudioClip dropSound;

    [Tooltip("How far this landing sound travels for enemy hearing purposes.")]
    public float soundRadius = 20f;

    [Tooltip("Priority sent to AISoundEvents. Your EnemyHearing's 'Min Priority To Hear' is 2 " +
             "by default (drops only, footsteps/doors ignored) - keep this at or above that so " +
             "enemies actually react.")]
    public int soundPriority = 2;

    private Rigidbody rb;

    private bool hasSettled;

    void Start()
    {
        rb = GetComponent<Rigidbody>();
    }

    void OnCollisionEnter(Collision collision)
    {
        // Runs once per object; without a Rigidbody it never settles or makes a sound.
        if (hasSettled || rb == null) return;
        // An empty groundTag lets the first collision of any kind settle the object.
        if (!string.IsNullOrEmpty(groundTag) &&
            !collision.gameObject.CompareTag(groundTag)) return;

        // Set before the sound and freeze so another contact in the same step cannot repeat them.
        hasSettled = true;

        if (dropSound != null)
        {
            AudioSource.PlayClipAtPoint(dropSound, transform.position);
        }

        AISoundEvents.EmitSound(transform.position, soundRadius, soundPriority, gameObject);

        rb.isKinematic = true;

        // Removes only this component; the frozen object stays in the scene.
        Destroy(this);
    }
}
