/*
 * Lets the player pick up a world item through IInteractable: the shared ItemManager is asked to
 * take it, and only if it accepts do the sound, noise, optional message and removal of this world
 * object follow.
 */
using UnityEngine;

public class PickupItem : MonoBehaviour, IInteractable
{
    public string itemId = "Item";
    public string pickupPrompt = "Pick up";
    public GameObject heldModel;
    public GameObject dropWorldPrefab;
    public AudioSource pickupAudio;
    public NoiseEmitter noiseEmitter;
    public bool destroyOnPickup = true;
    [TextArea]
    public string onPickupMessage;

    public void Interact()
    {
        if (ItemManager.Instance == null)
            return;

        // The id, held model and drop prefab go to the manager together; on refusal nothing below
        // runs, so this object stays in the world.
        if (!ItemManager.Instance.TryPickUp(itemId, heldModel, dropWorldPrefab))
        {
            MessageUI.Instance?.Show("I can only carry one item at a time", -1f);
            return;
        }

        if (pickupAudio != null)
        {
            pickupAudio.Play();
        }

        noiseEmitter?.EmitNoise();

        if (!string.IsNullOrWhiteSpace(onPickupMessage))
        {
            MessageUI.Instance?.Show(onPickupMessage, -1f);
        }

        if (destroyOnPickup)
        {
            Destroy(gameObject);
        }
    }

    public string GetInteractText()
    {
        return $"{pickupPrompt} {itemId}";
    }
}
