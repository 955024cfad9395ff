/*
 * Covers GameFlowManager's pause, game over, victory, quit and scene-loading calls, the
 * PlayerController pause flag they share, the settings panel, and SceneSwitcher. The constructor
 * builds the player, the three overlay roots and the settings panel, and activates the manager
 * only after its fields are set. It starts one frame from a zero timeScale, so each test begins
 * from the state the manager's start-up leaves. AssertPaused checks five things that must change
 * together: the player flag, the menu, timeScale, cursor lock and cursor visibility.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// Jobs 2, 3 and 4: pause, game flow, scene buttons.
public class GameFlowTests : TestBase
{
    PlayerController player;
    GameFlowManager flow;
    GameObject pauseMenu;
    GameObject gameOver;
    GameObject victory;
    GameObject settings;

    public GameFlowTests()
    {
        GameObject go = new GameObject("Player");
        Transform pivot = new GameObject("CameraPivot").transform;
        pivot.SetParent(go.transform);
        player = go.AddComponent<PlayerController>();
        player.cameraPivot = pivot;
        player.controller = go.AddComponent<CharacterController>();
        player.animator = go.AddComponent<Animator>();

        pauseMenu = new GameObject("PauseMenu");
        gameOver = new GameObject("GameOver");
        victory = new GameObject("Victory");
        GameObject flowGo = Inactive("Flow");
        flow = flowGo.AddComponent<GameFlowManager>();
        flow.pauseMenuRoot = pauseMenu;
        flow.gameOverRoot = gameOver;
        flow.victoryRoot = victory;
        flow.playerController = player;
        flowGo.SetActive(true);

        settings = new GameObject("SettingsPanel");
        new GameObject("Settings").AddComponent<SettingsPanelController>().settingsPanel = settings;
        Time.timeScale = 0f; // as a game over in the previous scene left it
        // This frame runs the start-up with time frozen; StartHidesOverlaysAndRestoresTime checks
        // that time is back to 1.
        Host.Step(0.02f);
    }

    void AssertPaused(bool paused)
    {
        Assert.Equal(paused, player.IsPaused());
        Assert.Equal(paused, pauseMenu.activeSelf);
        Assert.Equal(paused ? 0f : 1f, Time.timeScale);
        Assert.Equal(paused ? CursorLockMode.None : CursorLockMode.Locked, Cursor.lockState);
        Assert.Equal(paused, Cursor.visible);
    }

    [Fact]
    public void EscapePausesAndResumesContinueAndSettings()
    {
        // Escape toggles: the first press pauses, the second resumes.
        Host.Press(KeyCode.Escape);
        Host.Step(0.02f);
        AssertPaused(true);
        Host.Press(KeyCode.Escape);
        Host.Step(0.02f);
        AssertPaused(false);

        Host.Press(KeyCode.Escape);
        Host.Step(0.02f);
        // Settings open over the pause menu and close through the panel's singleton, leaving the
        // game paused until ContinueGame.
        flow.OpenPauseSettings();
        Assert.True(settings.activeSelf);
        SettingsPanelController.Instance.CloseSettings();
        Assert.False(settings.activeSelf);
        flow.ContinueGame();
        AssertPaused(false);
        // The player's own pause flag was cleared, so the next Escape pauses again.
        Host.Press(KeyCode.Escape);
        Host.Step(0.02f);
        AssertPaused(true);
    }

    [Fact]
    public void CaughtShowsGameOverThenNewGameLoadsWithTimeRestored()
    {
        flow.OnPlayerCaught();
        Assert.True(gameOver.activeSelf);
        Assert.False(victory.activeSelf);
        // The caught screen freezes time and frees the cursor for the buttons.
        Assert.Equal(0f, Time.timeScale);
        Assert.True(Cursor.visible);

        // timeScale is back to 1 before the load shows a frame later. Time scale carries across
        // scene loads, so the new scene would otherwise start frozen.
        flow.NewGame();
        Assert.Equal(1f, Time.timeScale);
        Host.Step(0.02f);
        Assert.Equal("Intro Scene", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void WinShowsVictoryThenMainMenuOrQuit()
    {
        flow.WinGame();
        Assert.True(victory.activeSelf);
        Assert.False(gameOver.activeSelf);
        Assert.Equal(0f, Time.timeScale);
        Assert.Equal(CursorLockMode.None, Cursor.lockState);

        // ExitGame only records a quit request here, so the same test can go on to return to the
        // main menu.
        flow.ExitGame();
        Assert.True(Host.QuitRequested);
        flow.ReturnToMainMenu();
        Assert.Equal(1f, Time.timeScale);
        Host.Step(0.02f);
        Assert.Equal("Main Menu", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void StartHidesOverlaysAndRestoresTime()
    {
        Assert.False(pauseMenu.activeSelf || gameOver.activeSelf || victory.activeSelf || settings.activeSelf);
        Assert.Equal(1f, Time.timeScale);
    }

    [Fact]
    public void ContinueWithoutPlayerStillClosesPauseMenu()
    {
        // With no player, ContinueGame must still close the menu and restore time and the cursor
        // lock.
        flow.playerController = null;
        flow.TogglePauseMenu(true);
        flow.ContinueGame();
        Assert.False(pauseMenu.activeSelf);
        Assert.Equal(1f, Time.timeScale);
        Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
    }

    [Fact]
    public void SceneButtonLoadsItsScene()
    {
        SceneSwitcher button = new GameObject("Button").AddComponent<SceneSwitcher>();
        button.sceneName = "Level 2";
        button.LoadAssignedScene();
        Host.Step(0.02f);
        Assert.Equal("Level 2", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void SceneButtonWithEmptyNameWarnsAndLoadsNothing()
    {
        SceneSwitcher button = new GameObject("Button").AddComponent<SceneSwitcher>();
        // The log text written during the call and the next frame is captured for the check.
        string log = Logged(() =>
        {
            button.LoadAssignedScene();
            Host.Step(0.02f);
        });
        Assert.Contains("Warning: Scene name is empty", log);
        // The active scene stays the starting one.
        Assert.Equal("SampleScene", SceneManager.GetActiveScene().name);
        // Unity's != null also checks for a destroyed object; the button survives the failed load.
        Assert.True(button != null);
    }
}
