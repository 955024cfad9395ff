using UnityEngine;
using TMPro;

/// <summary>
/// The player's reach: shows the prompt of the IInteractable in front of the camera and uses it on
/// the interact key.
/// </summary>
public class PlayerInteractor : MonoBehaviour
{
    [Header("Raycast & Player Settings")]
    [Tooltip("Player camera the interaction ray is cast from")]
    public Camera playerCamera;
    [Tooltip("Maximum interaction reach distance")]
    public float interactionDistance = 3f;

    [Header("UI Message System (TextMeshPro)")]
    [Tooltip("Text box that shows the prompt of what is looked at")]
    public TextMeshProUGUI promptText;

    [Header("Controls")]
    public KeyCode interactKey = KeyCode.E;

    void Update()
    {
        IInteractable target = FindTarget();
        string prompt = target != null ? target.GetInteractText() : null;

        if (promptText != null)
        {
            bool show = !string.IsNullOrEmpty(prompt);
            promptText.text = show ? prompt : string.Empty;
            promptText.gameObject.SetActive(show);
        }

        if (target != null && Input.GetKeyDown(interactKey))
        {
            target.Interact();
        }
    }

    private IInteractable FindTarget()
    {
        if (playerCamera == null) return null;

        Ray ray = new Ray(playerCamera.transform.position, playerCamera.transform.forward);
        if (!Physics.Raycast(ray, out RaycastHit hit, interactionDistance))
        {
            return null;
        }

        // Parents count too, so a collider on a child (a handle, a door panel) reaches its script.
        return hit.collider.GetComponentInParent<IInteractable>();
    }
}
