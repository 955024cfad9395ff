/*
 * Ends the game in victory when the player interacts with this object or, if useTrigger is set,
 * when a Player-tagged collider enters its trigger. If requireAllObjectives is set and the
 * objective manager reports the main door is not ready, blockedMessage is shown instead.
 */
using UnityEngine;

public class EscapeZoneInteractable : MonoBehaviour, IInteractable
{
    public string interactPrompt = "Escape";
    public bool useTrigger;
    public bool requireAllObjectives;
    [TextArea]
    public string blockedMessage = "I'm not ready to leave yet";

    public void Interact()
    {
        TryEscape();
    }

    public string GetInteractText()
    {
        return interactPrompt;
    }

    private void OnTriggerEnter(Collider other)
    {
        if (!useTrigger || !other.CompareTag("Player"))
        {
            return;
        }

        TryEscape();
    }

    private void TryEscape()
    {
        // If no ObjectiveSequenceManager exists, the requirement is skipped and the escape goes
        // ahead.
        if (requireAllObjectives && ObjectiveSequenceManager.Instance != null && !ObjectiveSequenceManager.Instance.CanEscapeFromMainDoor())
        {
            MessageUI.Instance?.Show(blockedMessage, -1f);
            return;
        }

        // Does nothing if no GameFlowManager has registered an Instance.
        GameFlowManager.Instance?.WinGame();
    }
}
