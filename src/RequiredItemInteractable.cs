/*
 * Interactable that fires onSuccess and emits noise when the player holds the required item,
 * optionally consuming it. With no required id it succeeds every time; otherwise a missing item or
 * missing manager shows missingItemMessage.
 */
using UnityEngine;
using UnityEngine.Events;

public class RequiredItemInteractable : MonoBehaviour, IInteractable
{
    public string requiredItemId;
    public bool consumeRequiredItem;
    public string interactPrompt = "Interact";

    [TextArea]
    public string missingItemMessage = "Required item missing";

    public UnityEvent onSuccess;
    public NoiseEmitter noiseEmitter;

    public void Interact()
    {
        if (string.IsNullOrEmpty(requiredItemId))
        {
            onSuccess?.Invoke();
            noiseEmitter?.EmitNoise();
            return;
        }

        if (ItemManager.Instance == null || !ItemManager.Instance.HasItem(requiredItemId))
        {
            MessageUI.Instance?.Show(missingItemMessage, -1f);
            return;
        }

        if (consumeRequiredItem)
        {
            // The TryConsume result is ignored; HasItem already passed, and success runs either
            // way.
            ItemManager.Instance.TryConsume(requiredItemId);
        }

        onSuccess?.Invoke();
        noiseEmitter?.EmitNoise();
    }

    public string GetInteractText()
    {
        return interactPrompt;
    }
}
