/*
 * Shifts the cupboard through the objective manager once the manager allows it, and otherwise
 * shows the configurable too-heavy message. Nothing happens while the manager is absent.
 */
using UnityEngine;

public class CupboardShiftInteractable : MonoBehaviour, IInteractable
{
    public string interactPrompt = "Shift cupboard";

    [TextArea]
    public string heavyMessage = "The cupboard is too heavy, I have to remove some weight";

    public void Interact()
    {
        if (ObjectiveSequenceManager.Instance == null)
            return;

        if (!ObjectiveSequenceManager.Instance.CanShiftCupboard())
        {
            MessageUI.Instance?.Show(heavyMessage);
            return;
        }

        ObjectiveSequenceManager.Instance.TryShiftCupboard();
    }

    public string GetInteractText()
    {
        return interactPrompt;
    }
}
