/*
 * Gives a box to the bed objective. If the player holds the box item, one is consumed and the
 * objective manager records a box on the bed. Otherwise a hint appears.
 */
using UnityEngine;

public class BedBoxDropZone : MonoBehaviour, IInteractable
{
    public string requiredBoxItemId = "Box";
    public string interactPrompt = "Place box on bed";

    public void Interact()
    {
        // If either singleton is missing, interacting does nothing at all, not even the hint.
        if (ItemManager.Instance == null || ObjectiveSequenceManager.Instance == null)
            return;

        if (!ItemManager.Instance.HasItem(requiredBoxItemId))
        {
            MessageUI.Instance?.Show("I need to bring a box here");
            return;
        }

        // Box is consumed from inventory and stored on the bed.
        ItemManager.Instance.TryConsume(requiredBoxItemId);
        ObjectiveSequenceManager.Instance.RegisterBoxStoredOnBed();
    }

    public string GetInteractText()
    {
        return interactPrompt;
    }
}
