/*
 * Plays both escape routes through the player's look-and-press controls. Prying two planks off
 * with a held crowbar unblocks the kitchen back door. The main door needs the cupboard pushed, a
 * screwdriver, and two screw groups taken out in order. Each target is a box two metres from the
 * camera at 1.6 m, chosen by heading alone, and Look turns the camera, presses a key and steps one
 * frame. Each test fills one of the manager's data blocks, then walks a sequence of looks,
 * checking prompts, door state and the loaded scene.
 */
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// Job 16: EscapeSystemManager and EscapeInteractable, with the player's PickupManager, DropSystem
// and PlayerInteractor.
public class EscapeSystemTests : TestBase
{
    EscapeSystemManager manager;
    Camera camera;
    PickupManager hands;
    TextMeshProUGUI prompt;

    public EscapeSystemTests()
    {
        // Made first, so it blocks the doors before the player's first E.
        manager = new GameObject("Escape").AddComponent<EscapeSystemManager>();
        GameObject player = new GameObject("Player");
        camera = new GameObject("Camera").AddComponent<Camera>();
        camera.transform.position = new Vector3(0f, 1.6f, 0f);
        Transform hold = new GameObject("Hold").transform;
        hold.SetParent(camera.transform);
        // Below the line of sight, so a box set down here blocks no later look.
        hold.localPosition = new Vector3(0.5f, -0.5f, 0.5f);
        hands = player.AddComponent<PickupManager>();
        hands.playerCamera = camera;
        hands.holdPoint = hold;
        player.AddComponent<DropSystem>().pickupManager = hands;
        PlayerInteractor interactor = player.AddComponent<PlayerInteractor>();
        interactor.playerCamera = camera;
        interactor.promptText = prompt = new GameObject("Prompt").AddComponent<TextMeshProUGUI>();
    }

    // A box two metres from the camera at the given heading.
    static GameObject At(string name, float yaw, float size = 0.5f)
    {
        GameObject go = new GameObject(name);
        // Yaw 0 puts the box at (0,1.6,2), yaw 90 at (2,1.6,0) and yaw 180 at (0,1.6,-2). Boxes
        // 45° apart are about 1.5 m apart, so a level ray at one heading hits only that box.
        go.transform.position = new Vector3(0f, 1.6f, 0f) + Quaternion.Euler(0f, yaw, 0f) * Vector3.forward * 2f;
        go.AddComponent<BoxCollider>().size = Vector3.one * size;
        return go;
    }

    GameObject Escape(string name, float yaw, EscapeInteractableType type)
    {
        GameObject go = At(name, yaw);
        EscapeInteractable interactable = go.AddComponent<EscapeInteractable>();
        interactable.manager = manager;
        interactable.type = type;
        return go;
    }

    EscapeSystemManager.ScrewData Screw(string name, float yaw)
    {
        return new EscapeSystemManager.ScrewData { screwObject = Escape(name, yaw, EscapeInteractableType.Screw) };
    }

    void Look(float yaw, KeyCode key = KeyCode.E)
    {
        // Only the rotation changes. The camera stays at 1.6 m, so every ray is level.
        camera.transform.rotation = Quaternion.Euler(0f, yaw, 0f);
        Host.Press(key);
        Host.Step(0.02f);
    }

    [Fact]
    public void PlanksPriedOffWithCrowbarUnblockKitchenDoorWhichLoadsNextScene()
    {
        GameObject crowbar = At("Crowbar", 90f);
        hands.pickupObjects = new[] { crowbar };
        GameObject plank1 = Escape("Plank1", 0f, EscapeInteractableType.Plank);
        GameObject plank2 = Escape("Plank2", 45f, EscapeInteractableType.Plank);
        DoorInteract door = At("Door", 180f, 1f).AddComponent<DoorInteract>();
        EscapeSystemManager.KitchenBackDoorData kitchen = manager.kitchenBackDoor;
        kitchen.backDoorLock = door;
        kitchen.pickupManager = hands;
        kitchen.crowbarObject = crowbar;
        kitchen.playerCamera = camera;
        kitchen.plank1.plankObject = plank1;
        kitchen.plank2.plankObject = plank2;
        kitchen.nextSceneName = "Street";

        // Before any plank is off, E on the door gives only the blocking message.
        Look(180f);
        Assert.Equal("Something is blocking the door", prompt.text);
        Look(0f);
        Assert.Equal("Need a crowbar to remove this plank", prompt.text);
        // Without the crowbar in hand the plank stays fixed, with no Rigidbody added.
        Assert.Null(plank1.GetComponent<Rigidbody>());

        // Looking at 90° picks up the crowbar. The next press on the first plank adds a Rigidbody
        // to it.
        Look(90f);
        Look(0f);
        Assert.NotNull(plank1.GetComponent<Rigidbody>());
        // One plank off is not enough, and the door stays shut.
        Look(180f);
        Assert.False(door.isOpen);

        Look(45f);
        Look(180f);
        // With both planks off the door opens, and the scene change shows one frame later.
        Assert.True(door.isOpen);
        Host.Step(0.02f);
        Assert.Equal("Street", SceneManager.GetActiveScene().name);
    }

    // Issue 6: group 2 needs both the pushed cupboard and group 1 out, in either order.
    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void BoxesFreeCupboardHingeGroup2WaitsThenOpenedMainDoorLoadsNextScene(bool cupboardFirst)
    {
        GameObject cube = At("Cube", 45f);
        GameObject screwdriver = At("Screwdriver", 90f);
        hands.pickupObjects = new[] { cube, screwdriver };
        EscapeSystemManager.MainDoorData main = manager.mainDoor;
        main.cubes = new[] { cube };
        main.cupboardInteractObject = Escape("Cupboard", 0f, EscapeInteractableType.Cupboard);
        EscapeSystemManager.ScrewData first = Screw("Screw1", 180f);
        EscapeSystemManager.ScrewData second = Screw("Screw2", 270f);
        main.screwGroup1 = new[] { first };
        main.screwGroup2 = new[] { second };
        main.mainDoorLock = At("Door", 225f, 1f).AddComponent<DoorInteract>();
        main.pickupManager = hands;
        main.screwdriverObject = screwdriver;
        main.playerCamera = camera;
        main.nextSceneName = "Outside";

        // The cube is taken with E and put down with Space before the screwdriver at 90° is picked
        // up.
        Look(45f);
        Look(45f, KeyCode.Space);
        Look(90f);
        Look(270f);
        // Even with the screwdriver in hand, group 2 refuses while neither the cupboard nor group
        // 1 is done.
        Assert.Equal("Nothing to unscrew here yet", prompt.text);
        Look(225f);
        Assert.False(main.mainDoorLock.isOpen);

        // The cupboard is at 0° and the group 1 screw at 180°. Whichever comes first, group 2
        // still waits for the other.
        Look(cupboardFirst ? 0f : 180f);
        Look(270f);
        Assert.Equal("Nothing to unscrew here yet", prompt.text);
        Assert.False(second.isUnscrewed);

        Look(cupboardFirst ? 180f : 0f);
        // Both conditions are met only now, and group 2 unscrews on the next press.
        Assert.True(main.cupboardPushed && first.isUnscrewed);
        Look(270f);
        Assert.True(second.isUnscrewed);
        Look(225f);
        // The scene change shows one frame after the door press.
        Host.Step(0.02f);
        Assert.Equal("Outside", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void TooHeavyMessageFadesInAndOutAfterDisplayTime()
    {
        GameObject cube = At("Cube", 45f);
        hands.pickupObjects = new[] { cube };
        EscapeSystemManager.MainDoorData main = manager.mainDoor;
        main.cubes = new[] { cube };
        // The cupboard here has no EscapeInteractable. The cube was never picked up, so the look
        // shows the too-heavy panel and does not push the cupboard.
        main.cupboardInteractObject = At("Cupboard", 0f);
        main.pickupManager = hands;
        main.playerCamera = camera;
        GameObject heavy = main.cupboardTooHeavyUI = new GameObject("TooHeavy");

        Look(0f);
        // The CanvasGroup is fetched, not added, so the panel is expected to get one for the fade.
        CanvasGroup fade = heavy.GetComponent<CanvasGroup>();
        Assert.True(heavy.activeSelf);
        // The panel is fully faded in by 0.5 s and still shown at 2.9 s. By 3.2 s it is hidden
        // again with alpha 0.
        Host.Run(0.5f);
        Assert.Equal(1f, fade.alpha);
        Host.Run(2.4f);
        Assert.True(heavy.activeSelf);
        Host.Run(0.3f);
        Assert.False(heavy.activeSelf);
        Assert.Equal(0f, fade.alpha);
        Assert.False(main.cupboardPushed);
    }
}
