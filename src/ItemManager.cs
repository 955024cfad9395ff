/*
 * Holds at most one item: TryPickUp fills the empty slot and shows its model, HasItem compares
 * ids, and TryConsume clears the slot and hides the model so another pickup can succeed. Callers
 * reach it through Instance, which is set in Awake.
 */
using UnityEngine;

/// <summary>
/// The player's hand: holds one inventory item at a time.
/// </summary>
public class ItemManager : MonoBehaviour
{
    public static ItemManager Instance;

    private string heldItemId;
    private GameObject heldModel;
    private GameObject heldDropPrefab;

    void Awake()
    {
        Instance = this;
    }

    public bool TryPickUp(string itemId, GameObject heldModel, GameObject dropWorldPrefab)
    {
        // A full hand refuses; the caller tells the player.
        if (heldItemId != null)
            return false;

        heldItemId = itemId;
        this.heldModel = heldModel;
        heldDropPrefab = dropWorldPrefab;

        if (heldModel != null)
            heldModel.SetActive(true);

        return true;
    }

    public bool HasItem(string itemId)
    {
        // The null check makes HasItem(null) return false while the hand is empty, instead of
        // matching the empty slot.
        return heldItemId != null && heldItemId == itemId;
    }

    public bool TryConsume(string itemId)
    {
        if (!HasItem(itemId))
            return false;

        if (heldModel != null)
            heldModel.SetActive(false);

        heldItemId = null;
        heldModel = null;
        heldDropPrefab = null;
        return true;
    }
}
