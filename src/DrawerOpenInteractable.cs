/*
 * Opens a drawer only once. The first Interact fires the animator trigger, activates the reveal
 * objects and plays the audio. Later calls only show the already-open message. After opening, the
 * prompt becomes a fixed "Drawer open" text.
 */
using UnityEngine;

public class DrawerOpenInteractable : MonoBehaviour, IInteractable
{
    public Animator drawerAnimator;
    public string openTriggerName = "Open";
    public string interactPrompt = "Open drawer";

    [TextArea]
    public string alreadyOpenMessage = "Drawer is already open";

    public GameObject[] objectsToReveal;
    public AudioSource openAudio;

    private bool isOpen;

    public void Interact()
    {
        if (isOpen)
        {
            MessageUI.Instance?.Show(alreadyOpenMessage);
            return;
        }

        isOpen = true;

        if (drawerAnimator != null)
            drawerAnimator.SetTrigger(openTriggerName);

        // Handles a null array and null entries by skipping them.
        if (objectsToReveal != null)
        {
            for (int i = 0; i < objectsToReveal.Length; i++)
            {
                if (objectsToReveal[i] != null)
                    objectsToReveal[i].SetActive(true);
            }
        }

        openAudio?.Play();
    }

    public string GetInteractText()
    {
        return isOpen ? "Drawer open" : interactPrompt;
    }
}
