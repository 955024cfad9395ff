/*
 * Drives a scripted play session on one level. Build fills the static fields with the objects and
 * components it creates. Run turns each input line into an axis hold, a key press, a wait or a
 * menu click, and Status reads the same fields back into one line. Time passes only through
 * Frames, which steps the host in fixed frames and applies a simple gravity pass after each one.
 * Blank lines and lines starting with # are skipped, and reading stops at the end of input or once
 * the game has asked to quit.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using TMPro;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.SceneManagement;

// The start: one level built as its scene file would hold it (objects inactive, Inspector fields
// set, then activated) from the game's own scripts; then the host's frame loop runs on commands
// from standard input, printing one status line after each.
public static class Program
{
    /// <summary>
    /// Every command advances time in whole frames of this length, in seconds.
    /// </summary>
    const float Frame = 0.02f;
    static readonly List<GameObject> scene = new List<GameObject>();
    static readonly List<string> itemIds = new List<string>();
    static GameObject player, settings;
    static PlayerController playerController;
    static PickupManager pickup;
    static TextMeshProUGUI prompt, pickupText, message;
    static GameFlowManager flow;
    static EnemyAI enemy;
    static BoxCollider floor;

    public static void Main(string[] args)
    {
        // Status formats its numbers in the current culture, so fixing it to invariant keeps a dot
        // as the decimal point in every status line.
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        // Saved before the console is redirected, so status lines still reach standard output when
        // the game's logs are silenced.
        TextWriter output = System.Console.Out;
        // The game's Debug.Log lines go to the console only when asked for.
        if (System.Array.IndexOf(args, "--log") < 0)
        {
            System.Console.SetOut(TextWriter.Null);
        }
        Random.InitState(7);
        Build();

        string line;
        while ((line = System.Console.In.ReadLine()) != null)
        {
            line = line.Trim();
            if (line.Length > 0 && line[0] != '#')
            {
                // Every rejection in Run and Click happens before any frame is stepped, so a bad
                // command prints its error and costs no game time.
                output.WriteLine(Run(line) ? Status() : "bad command: " + line);
            }
            if (Host.QuitRequested)
            {
                break;
            }
        }
    }

    // A new object of the level: a root starts inactive, so Awake sees the fields set before it.
    static GameObject Make(string name, Vector3 position, GameObject parent = null)
    {
        GameObject go = new GameObject(name);
        // Only roots go into the scene list and start inactive. A child is inactive in the
        // hierarchy through its root, so it needs no flag of its own.
        if (parent == null)
        {
            go.SetActive(false);
            scene.Add(go);
        }
        else
        {
            go.transform.SetParent(parent.transform, false);
        }
        go.transform.localPosition = position;
        return go;
    }

    static GameObject Solid(string name, Vector3 position, Vector3 size, GameObject parent = null)
    {
        GameObject go = Make(name, position, parent);
        go.AddComponent<BoxCollider>().size = size;
        return go;
    }

    static TextMeshProUGUI Text(string name, GameObject parent) => Make(name, Vector3.zero, parent).AddComponent<TextMeshProUGUI>();

    // The player starts at the origin facing +z. Ahead: a box on a shelf. Right (+x): the bedroom
    // door, then the bed; right of the bed, the cupboard, with the main door behind it. Left (-x):
    // a bottle on a shelf, then the garden where the enemy patrols, 22 to 40 m away.
    static void Build()
    {
        floor = Solid("Floor", new Vector3(0f, -0.1f, 0f), new Vector3(100f, 0.2f, 100f)).GetComponent<BoxCollider>();
        floor.tag = "Ground";

        GameObject canvas = Make("Canvas", Vector3.zero);
        prompt = Text("Prompt", canvas);
        GameObject pickupUI = Make("PickupPrompt", Vector3.zero, canvas);
        pickupText = Text("ItemName", pickupUI);
        GameObject pauseMenu = Make("PauseMenu", Vector3.zero, canvas);
        GameObject gameOver = Make("GameOver", Vector3.zero, canvas);
        GameObject victory = Make("Victory", Vector3.zero, canvas);
        settings = Make("SettingsPanel", Vector3.zero, canvas);
        canvas.AddComponent<SettingsPanelController>().settingsPanel = settings;
        GameObject messageBox = Make("MessageBox", Vector3.zero, canvas);
        message = Text("Message", messageBox);
        messageBox.AddComponent<MessageUI>().messageText = message;

        player = Make("Player", Vector3.zero);
        player.tag = "Player";
        // Layer 6 is what the enemy's vision mask selects below: 1 << 6 = 64.
        player.layer = 6;
        CharacterController body = player.AddComponent<CharacterController>();
        body.center = new Vector3(0f, 1f, 0f);
        // Eye height is 1.6 m, where the camera sits. PlayerInteractor's ray starts here, level
        // with the bottle's centre at 1.6 m.
        GameObject pivot = Make("CameraPivot", new Vector3(0f, 1.6f, 0f), player);
        Camera cam = Make("Camera", Vector3.zero, pivot).AddComponent<Camera>();
        playerController = player.AddComponent<PlayerController>();
        playerController.cameraPivot = pivot.transform;
        playerController.controller = body;
        playerController.animator = player.AddComponent<Animator>();
        PlayerInteractor interactor = player.AddComponent<PlayerInteractor>();
        interactor.playerCamera = cam;
        interactor.promptText = prompt;

        GameObject bottle = Solid("Bottle", new Vector3(-2.5f, 1.6f, 0f), new Vector3(0.3f, 0.4f, 0.3f));
        bottle.AddComponent<Rigidbody>().isKinematic = true;
        pickup = player.AddComponent<PickupManager>();
        pickup.playerCamera = cam;
        // As a child of the camera, a held item follows the view: 0.3 m right, 0.4 m below and 0.6
        // m ahead of the eye.
        pickup.holdPoint = Make("HoldPoint", new Vector3(0.3f, -0.4f, 0.6f), cam.gameObject).transform;
        pickup.interactionUI = pickupUI;
        pickup.itemMessageText = pickupText;
        pickup.pickupObjects = new[] { bottle };
        pickup.objectMessages = new[] { "(E) Carry the bottle" };
        pickup.dropSounds = new[] { new AudioClip { name = "GlassClink" } };
        pickup.holdRotations = new[] { Vector3.zero };
        pickup.objectMasses = new[] { 0.5f };
        DropSystem drop = player.AddComponent<DropSystem>();
        drop.pickupManager = pickup;
        drop.playerCamera = cam;

        GameObject managers = Make("Managers", Vector3.zero);
        managers.AddComponent<ItemManager>();
        flow = managers.AddComponent<GameFlowManager>();
        flow.pauseMenuRoot = pauseMenu;
        flow.gameOverRoot = gameOver;
        flow.victoryRoot = victory;
        flow.playerController = playerController;
        ObjectiveSequenceManager objectives = managers.AddComponent<ObjectiveSequenceManager>();
        managers.AddComponent<GameManager>();

        PickupItem box = Solid("Box", new Vector3(0f, 1.5f, 2f), new Vector3(0.6f, 0.6f, 0.6f)).AddComponent<PickupItem>();
        box.itemId = "Box";
        box.onPickupMessage = "A box... it belongs on the bed";
        itemIds.Add(box.itemId);

        // The door turns about its hinge; its panel is a child, so the panel's collider swings away.
        GameObject hinge = Make("BedroomDoor", new Vector3(2f, 0f, -0.7f));
        // The closed panel stands at (2, 1.1, 0) in the world (the hinge's position plus this
        // offset), 0.1 m thin in x, so it blocks the way to the right.
        Solid("DoorPanel", new Vector3(0f, 1.1f, 0.7f), new Vector3(0.1f, 2.2f, 1.2f), hinge);
        DoorInteract door = hinge.AddComponent<DoorInteract>();
        door.playerCamera = cam;
        door.player = player;
        door.pickupManager = pickup;

        Solid("Bed", new Vector3(6.5f, 0.3f, 0f), new Vector3(2f, 0.6f, 2f)).AddComponent<BedBoxDropZone>();
        GameObject cupboard = Solid("Cupboard", new Vector3(5f, 1f, -2.5f), new Vector3(1.2f, 2f, 0.8f));
        cupboard.AddComponent<CupboardShiftInteractable>();
        objectives.cupboard = cupboard.transform;
        // Once enough boxes are on the bed, TryShiftCupboard moves the cupboard here, from x 5 to
        // x 6.5, uncovering the main door 1.5 m behind its old place.
        objectives.cupboardTarget = Make("CupboardTarget", new Vector3(6.5f, 1f, -2.5f)).transform;
        EscapeZoneInteractable exit = Solid("MainDoor", new Vector3(5f, 1.1f, -4f), new Vector3(1.2f, 2.2f, 0.2f)).AddComponent<EscapeZoneInteractable>();
        exit.interactPrompt = "Open the main door and escape";
        exit.requireAllObjectives = true;

        GameObject e = Make("Enemy", new Vector3(-28f, 0f, 0f));
        // Turned 90 degrees about y, so the enemy starts facing +x, toward the player 28 m away.
        e.transform.rotation = Quaternion.Euler(0f, 90f, 0f);
        EnemyVision vision = e.AddComponent<EnemyVision>();
        vision.player = player.transform;
        vision.eyeTransform = Make("Eye", new Vector3(0f, 1.6f, 0f), e).transform;
        vision.playerMask = 1 << player.layer;
        EnemyPatrol patrol = e.AddComponent<EnemyPatrol>();
        patrol.patrolPoints = new[]
        {
            Make("PatrolPoint1", new Vector3(-22f, 0f, 0f)).transform,
            Make("PatrolPoint2", new Vector3(-40f, 0f, 0f)).transform
        };
        EnemyAudio enemyAudio = e.AddComponent<EnemyAudio>();
        enemyAudio.audioSource = e.AddComponent<AudioSource>();
        enemy = e.AddComponent<EnemyAI>();
        enemy.agent = e.AddComponent<NavMeshAgent>();
        enemy.vision = vision;
        enemy.hearing = e.AddComponent<EnemyHearing>();
        enemy.patrol = patrol;
        enemy.enemyAudio = enemyAudio;
        enemy.player = player.transform;
        enemy.onPlayerCaught.AddListener(() => GameFlowManager.Instance.OnPlayerCaught());

        foreach (GameObject go in scene)
        {
            go.SetActive(true);
        }
        // One frame after activation runs every Start and a first Update, so the first command
        // starts from a running level.
        Frames(Frame);
    }

    static bool Run(string line)
    {
        string[] w = line.Split(' ', System.StringSplitOptions.RemoveEmptyEntries);
        float value = 0f;
        float seconds = 0f;
        // A command is held when its last two words are a value from -1000 to 1000 and a duration
        // from 0 to 1000, with at least one axis word between them and the verb. For example,
        // "move Vertical 1 0.5" gives value 1 for 0.5 seconds.
        bool held = w.Length >= 4 && Number(w[w.Length - 2], out value) && Number(w[w.Length - 1], out seconds, 0f);
        // The axis is every word between the verb and the value. "turn Mouse X 5 1" has five
        // words, so 5 - 3 = 2 words from index 1 are joined into "Mouse X".
        string axis = held ? string.Join(" ", w, 1, w.Length - 3) : null;
        switch (w[0])
        {
            case "move":
            case "turn":
                string[] axes = w[0] == "move" ? new[] { "Horizontal", "Vertical" } : new[] { "Mouse X", "Mouse Y" };
                if (!held || System.Array.IndexOf(axes, axis) < 0)
                {
                    return false;
                }
                // The axis holds for the whole duration and is reset to 0 afterwards, so no
                // movement carries into the next command.
                Host.SetAxis(axis, value);
                Frames(seconds);
                Host.SetAxis(axis, 0f);
                return true;
            case "press":
                // Only a KeyCode name is accepted. TryParse also takes numbers, and "1" would pass
                // IsDefined as E, so text starting with a digit is refused; "-1" fails IsDefined.
                if (w.Length != 2 || !System.Enum.TryParse(w[1], out KeyCode key) || !System.Enum.IsDefined(key) || char.IsDigit(w[1][0]))
                {
                    return false;
                }
                Host.Press(key);
                // Press arms the key for the next frame only, so exactly one frame runs for
                // GetKeyDown to report it.
                Frames(Frame);
                return true;
            case "wait":
                if (w.Length != 2 || !Number(w[1], out seconds, 0f))
                {
                    return false;
                }
                Frames(seconds);
                return true;
            case "click":
                return w.Length == 2 && Click(w[1]);
        }
        return false;
    }

    // A menu button, wired in the Inspector to its GameFlowManager / SettingsPanelController call.
    static bool Click(string button)
    {
        if (GameFlowManager.Instance == null)
        {
            return false;
        }
        switch (button)
        {
            case "Continue": flow.ContinueGame(); break;
            case "Settings": flow.OpenPauseSettings(); break;
            case "CloseSettings": SettingsPanelController.Instance.CloseSettings(); break;
            case "NewGame": flow.NewGame(); break;
            case "MainMenu": flow.ReturnToMainMenu(); break;
            case "Quit": flow.ExitGame(); break;
            default: return false;
        }
        Frames(Frame);
        return true;
    }

    /// <summary>
    /// Accepts values from min to 1000. NaN fails both comparisons and infinities fall outside the
    /// range, so neither gets through.
    /// </summary>
    static bool Number(string text, out float value, float min = -1000f)
        => float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value) && value >= min && value <= 1000f;

    static void Frames(float seconds)
    {
        // Durations round to whole frames. 0.5 s is 25 frames, while 0.01 s is exactly half a
        // frame and rounds to even, giving none.
        for (int i = (int)System.Math.Round(seconds / Frame); i > 0; i--)
        {
            Host.Step(Frame);
            Fall();
        }
    }

    // The engine's physics as far as this level needs it: a free body falls, and on reaching the
    // floor gets OnCollisionEnter with it.
    static void Fall()
    {
        foreach (Rigidbody rb in Object.FindObjectsOfType<Rigidbody>())
        {
            // Only free bodies fall. Kinematic ones, those without gravity and any with a parent
            // (such as an item under the hold point) stay where scripts put them.
            if (rb.isKinematic || !rb.useGravity || rb.transform.parent != null)
            {
                continue;
            }
            // Velocity is updated first, then position. With timeScale 1, one 0.02 s frame from
            // rest gives a speed of 0.1962 m/s and a drop of about 0.0039 m.
            rb.velocity += Vector3.down * 9.81f * Time.deltaTime;
            Vector3 p = rb.transform.position + rb.velocity * Time.deltaTime;
            // The floor's top is at y 0, so a box rests with its centre at half its height: 0.2
            // for the 0.4 m bottle.
            float half = rb.GetComponent<BoxCollider>().size.y / 2f;
            bool landed = p.y <= half;
            rb.transform.position = landed ? new Vector3(p.x, half, p.z) : p;
            if (landed)
            {
                // The collision carries the speed at impact, since it is sent before the velocity
                // is zeroed.
                rb.gameObject.SendMessage("OnCollisionEnter", new Collision(floor, rb.velocity));
                rb.velocity = Vector3.zero;
            }
        }
    }

    /// <summary>
    /// Values within 0.05 of zero print as 0.0, so a drift such as -0.01 does not show as -0.0.
    /// </summary>
    static string Round(float v) => (System.Math.Abs(v) < 0.05f ? 0f : v).ToString("0.0");

    static string If(bool shown, string text) => shown ? " | " + text : "";

    static string Status()
    {
        string end = If(Host.QuitRequested, "QUIT") + " | scene " + SceneManager.GetActiveScene().name;
        if (player == null)
        {
            return "level unloaded" + end;
        }
        Vector3 p = player.transform.position;
        string s = $"t {Time.time:0.00} | pos ({Round(p.x)}, {Round(p.y)}, {Round(p.z)}) facing {player.transform.eulerAngles.y:0}"
            + If(prompt.gameObject.activeSelf, $"prompt \"{prompt.text}\"")
            + If(pickupText.gameObject.activeInHierarchy, $"prompt \"{pickupText.text}\"")
            + If(message.gameObject.activeSelf, $"message \"{message.text}\"");
        foreach (string id in itemIds)
        {
            s += If(ItemManager.Instance.HasItem(id), "hand " + id);
        }
        GameObject carried = pickup.GetHeldObject();
        return s + If(carried != null, "carrying " + carried?.name)
            + $" | enemy {enemy.CurrentState}, {Vector3.Distance(enemy.transform.position, p):0.0} m away"
            + If(playerController.IsPaused(), "PAUSED") + If(settings.activeSelf, "SETTINGS")
            + If(flow.gameOverRoot.activeSelf, "GAME OVER") + If(flow.victoryRoot.activeSelf, "VICTORY") + end;
    }
}
