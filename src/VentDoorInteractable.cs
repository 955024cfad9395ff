/*
 * Vent door held still as a kinematic rigidbody until interacted with, then released to fall under
 * gravity, playing a one-time sound when it first hits a collider with the ground tag.
 */
using UnityEngine;

[RequireComponent(typeof(Rigidbody))]
public class VentDoorInteractable : MonoBehaviour, IInteractable
{
    public string interactText = "Open Vent";

    [Header("Ground Impact SFX")]
    [Tooltip("Tag used to identify the ground/floor object.")]
    public string groundTag = "Ground";

    [Tooltip("Sound played when the vent door hits the ground.")]
    public AudioClip groundHitSfx;

    [Range(0f, 1f)]
    public float sfxVolume = 1f;

    private Rigidbody rb;
    private bool opened = false;
    private bool hasHitGround = false;

    void Awake()
    {
        rb = GetComponent<Rigidbody>();

        // Gravity is enabled up front so clearing isKinematic in Interact is all it takes to drop
        // the door.
        rb.isKinematic = true;
        rb.useGravity = true;
    }

    public void Interact()
    {
        if (opened)
            return;

        opened = true;

        rb.isKinematic = false;
    }

    public string GetInteractText()
    {
        // An empty prompt once opened, since further interaction does nothing.
        return opened ? "" : interactText;
    }

    void OnCollisionEnter(Collision collision)
    {
        // Only the first ground contact plays the sound; later bounces are ignored.
        if (hasHitGround)
            return;

        if (!collision.collider.CompareTag(groundTag))
            return;

        hasHitGround = true;

        if (groundHitSfx != null)
        {
            AudioSource.PlayClipAtPoint(
                groundHitSfx,
                transform.position,
                sfxVolume
            );
        }
    }
}
