/*
 * Interactable that shows a fixed message for messageDuration seconds through MessageUI, doing
 * nothing when no MessageUI instance exists.
 */
using UnityEngine;

public class SimpleMessageInteractable : MonoBehaviour, IInteractable
{
    public string interactPrompt = "Interact";

    [TextArea]
    public string message = "Message";

    public float messageDuration = 2f;

    public void Interact()
    {
        MessageUI.Instance?.Show(message, messageDuration);
    }

    public string GetInteractText()
    {
        return interactPrompt;
    }
}
