/*
 * Static singleton that hides the settings panel at start and shows or hides it on request; each
 * method does nothing when no panel is assigned.
 */
using UnityEngine;

public class SettingsPanelController : MonoBehaviour
{
    public static SettingsPanelController Instance;

    public GameObject settingsPanel;

    void Awake()
    {
        Instance = this;
    }

    void Start()
    {
        if (settingsPanel != null)
            settingsPanel.SetActive(false);
    }

    public void OpenSettings()
    {
        if (settingsPanel != null)
            settingsPanel.SetActive(true);
    }

    public void CloseSettings()
    {
        if (settingsPanel != null)
            settingsPanel.SetActive(false);
    }
}
