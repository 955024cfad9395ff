/*
 * Central switchboard for game state. It shows and hides the pause, game-over and victory
 * overlays, freezes or resumes time through Time.timeScale, frees or locks the cursor for menus,
 * and loads the menu or new-game scene from button handlers.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class GameFlowManager : MonoBehaviour
{
    /// <summary>
    /// Assigned in Awake, so if several exist, whichever wakes last becomes Instance.
    /// </summary>
    public static GameFlowManager Instance;

    [Header("Scene Names")]
    public string mainMenuSceneName = "Main Menu";
    public string newGameSceneName = "Intro Scene";

    [Header("Menus")]
    public GameObject pauseMenuRoot;
    public GameObject gameOverRoot;
    public GameObject victoryRoot;
    public PlayerController playerController;

    void Awake()
    {
        Instance = this;
    }

    /// <summary>
    /// Time.timeScale is global and survives scene loads, so it is reset here before the overlays
    /// are hidden.
    /// </summary>
    void Start()
    {
        // Always start the game with a normal time scale.
        Time.timeScale = 1f;

        // Hide all overlays immediately so no pause/game-over state lingers from a previous play session.
        if (pauseMenuRoot != null)
        {
            pauseMenuRoot.SetActive(false);
        }

        if (gameOverRoot != null)
        {
            gameOverRoot.SetActive(false);
        }

        if (victoryRoot != null)
        {
            victoryRoot.SetActive(false);
        }
    }

    public void TogglePauseMenu(bool isShown)
    {
        if (pauseMenuRoot != null)
        {
            pauseMenuRoot.SetActive(isShown);
        }

        // Freeze or resume the game when the player opens/closes pause.
        Time.timeScale = isShown ? 0f : 1f; 
    }

    public void OnPlayerCaught()
    {
        if (gameOverRoot != null)
        {
            gameOverRoot.SetActive(true);
        }

        // The cursor is freed so the player can click the overlay's buttons.
        Cursor.lockState = CursorLockMode.None;
        Cursor.visible = true;
        Time.timeScale = 0f;
    }

    public void WinGame()
    {
        if (victoryRoot != null)
        {
            victoryRoot.SetActive(true);
        }

        Cursor.lockState = CursorLockMode.None;
        Cursor.visible = true;
        Time.timeScale = 0f;
    }

    // ---------------------------
    // BUTTON FUNCTIONS
    // ---------------------------

    public void ContinueGame()
    {
        // Time is restored before unpausing, in case the call comes from a frozen state.
        Time.timeScale = 1f;

        // Try to use the PlayerController to unpause cleanly if it exists
        if (playerController != null)
        {
             // PlayerController handles the menu itself. Without one, the pause menu is hidden
             // here directly.
             playerController.SetPaused(false);
        }
        else
        {
             TogglePauseMenu(false);
        }

        Cursor.lockState = CursorLockMode.Locked;
        Cursor.visible = false;
    }

    public void NewGame()
    {
        // Time.timeScale must be restored before loading, or the new scene would start frozen.
        Time.timeScale = 1f;

        if (playerController != null && playerController.IsPaused())
        {
            playerController.SetPaused(false);
        }

        SceneManager.LoadScene(newGameSceneName);
    }

    public void ReturnToMainMenu()
    {
        Time.timeScale = 1f;

        // Unpauses the player so its paused state does not carry into the menu.
        if (playerController != null && playerController.IsPaused())
        {
            playerController.SetPaused(false);
        }

        SceneManager.LoadScene(mainMenuSceneName);
    }

    public void OpenPauseSettings()
    {
        if (SettingsPanelController.Instance != null)
        {
            SettingsPanelController.Instance.OpenSettings();
        }
    }

    public void ExitGame()
    {
        Application.Quit();
    }
}
