/*
 * Tests PlayerInteractor against several IInteractable kinds: pickups into ItemManager's one-item
 * hand, messages through MessageUI, a drawer revealing objects, a vent dropping free, a padlock
 * that needs an item and makes noise, and a door. The player is built inactive, with the camera
 * 1.6 m up facing +z, and enabled once the prompt is wired. MessageUI and ItemManager are created
 * as scene singletons and are reached through their Instance properties. Ahead puts each target
 * two metres in front at eye level so a single frame's look hits it, and PressE presses E and
 * steps one frame.
 */
using TMPro;
using UnityEngine;
using UnityEngine.AI;
using Xunit;

// Job 6: PlayerInteractor, the caller of IInteractable, and what it reaches.
public class InteractorTests : TestBase
{
    Camera camera;
    TextMeshProUGUI prompt;
    TextMeshProUGUI message;

    public InteractorTests()
    {
        GameObject player = Inactive("Player");
        camera = new GameObject("Camera").AddComponent<Camera>();
        camera.transform.SetParent(player.transform);
        camera.transform.localPosition = new Vector3(0f, 1.6f, 0f);
        prompt = new GameObject("Prompt").AddComponent<TextMeshProUGUI>();
        PlayerInteractor interactor = player.AddComponent<PlayerInteractor>();
        interactor.playerCamera = camera;
        interactor.promptText = prompt;
        player.SetActive(true);

        GameObject ui = new GameObject("UI");
        message = new GameObject("Message").AddComponent<TextMeshProUGUI>();
        ui.AddComponent<MessageUI>().messageText = message;
        new GameObject("Hand").AddComponent<ItemManager>();
    }

    // Something with a box collider two metres ahead of the camera.
    static GameObject Ahead(string name)
    {
        GameObject go = new GameObject(name);
        go.transform.position = new Vector3(0f, 1.6f, 2f);
        go.AddComponent<BoxCollider>();
        return go;
    }

    static void PressE()
    {
        Host.Press(KeyCode.E);
        Host.Step(0.02f);
    }

    [Fact]
    public void LookingAtPickupShowsPromptAndEPutsItInTheHand()
    {
        PickupItem item = Ahead("Key").AddComponent<PickupItem>();
        item.itemId = "Key";

        // A single frame of looking sets the prompt from the pickup's itemId.
        Host.Step(0.02f);
        Assert.Equal("Pick up Key", prompt.text);
        Assert.True(prompt.gameObject.activeSelf);

        PressE();
        // The key is now in the hand and the pickup object is destroyed. Unity's == null reports a
        // destroyed object as null.
        Assert.True(ItemManager.Instance.HasItem("Key"));
        Assert.True(item == null);

        Host.Step(0.02f);
        // With the pickup gone the ray hits nothing, and the prompt hides.
        Assert.False(prompt.gameObject.activeSelf);
    }

    // The refusal passes -1 as its duration: MessageUI's defaultDuration applies.
    [Fact]
    public void SecondPickupIsRefusedWithMessageForTheDefaultTime()
    {
        MessageUI.Instance.defaultDuration = 0.5f;
        // A Box taken with no object or source fills the single slot.
        ItemManager.Instance.TryPickUp("Box", null, null);
        PickupItem item = Ahead("Key").AddComponent<PickupItem>();
        item.itemId = "Key";

        PressE();
        Host.Step(0.02f);

        // The key stays in the world and the box stays in the hand.
        Assert.True(item != null);
        Assert.True(ItemManager.Instance.HasItem("Box"));
        Assert.Equal("I can only carry one item at a time", message.text);
        // Still shown at 0.4 s and hidden by 0.5 s, matching the 0.5 s default.
        Host.Run(0.4f);
        Assert.True(message.gameObject.activeSelf);
        Host.Run(0.1f);
        Assert.False(message.gameObject.activeSelf);
    }

    [Fact]
    public void MessageStaysForItsOwnDurationInGameTime()
    {
        SimpleMessageInteractable note = Ahead("Note").AddComponent<SimpleMessageInteractable>();
        note.message = "Locked from outside";
        note.messageDuration = 1f;

        PressE();
        Assert.Equal("Locked from outside", message.text);
        // Two paused seconds do not count. The message still needs its full 1 s of game time after
        // time resumes.
        Time.timeScale = 0f;
        Host.Run(2f);
        Time.timeScale = 1f;
        Host.Run(0.9f);
        Assert.True(message.gameObject.activeSelf);
        Host.Run(0.1f);
        Assert.False(message.gameObject.activeSelf);
    }

    // DrawerInteractable, the name older scenes use, runs DrawerOpenInteractable's code.
    [Fact]
    public void DrawerRevealsItsObjectsOnceThenSaysItIsOpen()
    {
        GameObject note = Inactive("Note");
        GameObject go = Ahead("Drawer");
        // DrawerInteractable is held in a DrawerOpenInteractable variable, so it must derive from
        // it.
        DrawerOpenInteractable drawer = go.AddComponent<DrawerInteractable>();
        drawer.drawerAnimator = go.AddComponent<Animator>();
        drawer.objectsToReveal = new[] { note };
        drawer.openAudio = go.AddComponent<AudioSource>();
        drawer.openAudio.clip = new AudioClip();

        PressE();
        Assert.True(note.activeSelf);
        Assert.True(drawer.drawerAnimator.GetBool("Open"));
        // Hiding the note marks it taken, and the second press must not reveal it again.
        note.SetActive(false); // taken by the player

        PressE();
        Assert.False(note.activeSelf);
        // The open sound played only on the first press. The second press gives the already-open
        // message, and the prompt reads "Drawer open".
        Assert.Single(Host.PlayedClips);
        Assert.Equal("Drawer open", prompt.text);
        Assert.Equal("Drawer is already open", message.text);
    }

    [Fact]
    public void VentIsReleasedOnceAndSoundsOnlyOnItsFirstLanding()
    {
        VentDoorInteractable vent = Ahead("Vent").AddComponent<VentDoorInteractable>();
        vent.groundHitSfx = new AudioClip();
        // The Rigidbody is fetched, not added. The vent is expected to bring one, kinematic until
        // opened.
        Rigidbody body = vent.GetComponent<Rigidbody>();
        Host.Step(0.02f);
        Assert.True(body.isKinematic);
        Assert.Equal("Open Vent", prompt.text);

        PressE();
        Host.Step(0.02f);
        Assert.False(body.isKinematic);
        // Once released, the vent offers no prompt.
        Assert.False(prompt.gameObject.activeSelf);

        Collider wall = new GameObject("Wall").AddComponent<BoxCollider>();
        Collider floor = new GameObject("Floor").AddComponent<BoxCollider>();
        floor.tag = "Ground";
        // An untagged wall hit plays nothing. The first Ground hit plays the clip, and a second
        // Ground hit adds none.
        vent.gameObject.SendMessage("OnCollisionEnter", new Collision(wall));
        Assert.Empty(Host.PlayedClips);
        vent.gameObject.SendMessage("OnCollisionEnter", new Collision(floor));
        vent.gameObject.SendMessage("OnCollisionEnter", new Collision(floor));
        Assert.Single(Host.PlayedClips);
    }

    static T Listener<T>(Vector3 position) where T : Component
    {
        GameObject go = new GameObject(typeof(T).Name);
        go.transform.position = position;
        return go.AddComponent<T>();
    }

    /// <summary>
    /// The robber gets a NavMeshAgent so its reaction to noise shows as a destination and movement.
    /// </summary>
    static RobberAI Robber(Vector3 position)
    {
        RobberAI robber = Listener<RobberAI>(position);
        robber.agent = robber.gameObject.AddComponent<NavMeshAgent>();
        return robber;
    }

    // Listeners beyond the noise's radius stand within EnemyHearing's own hearingRadius (20), so
    // only the emitter's radius keeps them out.
    [Fact]
    public void RequiredItemIsNeededThenConsumedForSuccessAndANoiseHeardWithinItsRadius()
    {
        GameObject go = Ahead("Padlock");
        RequiredItemInteractable padlock = go.AddComponent<RequiredItemInteractable>();
        padlock.requiredItemId = "Crowbar";
        padlock.consumeRequiredItem = true;
        bool opened = false;
        padlock.onSuccess.AddListener(() => opened = true);
        padlock.noiseEmitter = go.AddComponent<NoiseEmitter>();
        padlock.noiseEmitter.radius = 5f;
        // From the padlock at (0,1.6,2), near and nearRobber are about 3.4 m away and far and
        // farRobber about 10.1 m. The 5 m radius separates them.
        EnemyHearing near = Listener<EnemyHearing>(new Vector3(3f, 0f, 2f));
        EnemyHearing far = Listener<EnemyHearing>(new Vector3(0f, 0f, 12f));
        RobberAI nearRobber = Robber(new Vector3(-3f, 0f, 2f));
        RobberAI farRobber = Robber(new Vector3(0f, 0f, -8f));

        // Without the crowbar the press fails with a message and makes no noise, not even for the
        // near listener.
        PressE();
        Assert.False(opened);
        Assert.Equal("Required item missing", message.text);
        Assert.False(near.TryGetHeardSound(out _));

        ItemManager.Instance.TryPickUp("Crowbar", null, null);
        PressE();
        Assert.True(opened);
        // consumeRequiredItem removes the crowbar from the hand on success.
        Assert.False(ItemManager.Instance.HasItem("Crowbar"));
        Assert.True(near.TryGetHeardSound(out Vector3 heard));
        Assert.Equal(go.transform.position, heard);
        Assert.False(far.TryGetHeardSound(out _));
        // The near robber is sent to the padlock and has moved toward it, past x -3. The far
        // robber gets no path.
        Assert.Equal(go.transform.position, nearRobber.agent.destination);
        Assert.True(nearRobber.transform.position.x > -3f);
        Assert.False(farRobber.agent.hasPath);
    }

    // PlayerInteractor and DoorInteract both read E; the door's cooldown keeps it to one toggle.
    [Fact]
    public void OnePressTogglesADoorOnce()
    {
        DoorInteract door = Ahead("Door").AddComponent<DoorInteract>();
        door.playerCamera = camera;

        Host.Step(0.02f);
        // One frame of looking shows the door's own prompt through PlayerInteractor.
        Assert.Equal("(E) to Open", prompt.text);
        PressE();
        Assert.True(door.isOpen);
    }
}
