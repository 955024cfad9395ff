/*
 * Forwards prompt and interaction requests, tagged with this object's type and GameObject, to the
 * escape manager. Without a manager the prompt is empty and nothing happens.
 */
using UnityEngine;

public class EscapeInteractable : MonoBehaviour, IInteractable
{
    public EscapeSystemManager manager;
    public EscapeInteractableType type;

    public string GetInteractText()
    {
        if (manager == null)
            return string.Empty;

        return manager.GetInteractText(type, gameObject);
    }

    public void Interact()
    {
        if (manager == null)
            return;

        manager.TryInteract(type, gameObject);
    }
}
