/*
 * Drives the objective chain end to end by placing the box, bed, cupboard and main door on a ring
 * two metres around a player, then aiming the player's camera at each one and pressing E. The
 * constructor wires up several objects so the tests can read the cupboard's position, the message
 * text and the victory root. These are a player with a camera and a PlayerInteractor, a message
 * label reached through MessageUI, and an ItemManager. One Managers object holds both
 * ObjectiveSequenceManager and GameFlowManager. The tests call Use in a fixed order, because the
 * sequence makes each step wait on the earlier ones.
 */
using TMPro;
using UnityEngine;
using Xunit;

// Job 7: boxes onto the bed, then the cupboard shifts, then the main door lets the player escape.
public class ObjectiveTests : TestBase
{
    Transform player;
    TextMeshProUGUI message;
    ObjectiveSequenceManager objectives;
    GameObject victory;
    Transform cupboard;
    EscapeZoneInteractable mainDoor;

    // The player stands at the origin; the box, bed, cupboard and main door are around them.
    public ObjectiveTests()
    {
        player = new GameObject("Player").transform;
        Camera camera = new GameObject("Camera").AddComponent<Camera>();
        camera.transform.SetParent(player);
        camera.transform.localPosition = new Vector3(0f, 1.6f, 0f);
        player.gameObject.AddComponent<PlayerInteractor>().playerCamera = camera;
        message = new GameObject("Message").AddComponent<TextMeshProUGUI>();
        new GameObject("UI").AddComponent<MessageUI>().messageText = message;
        new GameObject("Hand").AddComponent<ItemManager>();
        GameObject managers = new GameObject("Managers");
        objectives = managers.AddComponent<ObjectiveSequenceManager>();
        victory = new GameObject("Victory");
        managers.AddComponent<GameFlowManager>().victoryRoot = victory;

        At(0f, "Box").AddComponent<PickupItem>().itemId = "Box";
        At(90f, "Bed").AddComponent<BedBoxDropZone>();
        GameObject shelf = At(180f, "Cupboard");
        shelf.AddComponent<CupboardShiftInteractable>();
        cupboard = shelf.transform;
        objectives.cupboard = cupboard;
        objectives.cupboardTarget = new GameObject("Aside").transform;
        objectives.cupboardTarget.position = new Vector3(2f, 0f, -3f);
        mainDoor = At(270f, "MainDoor").AddComponent<EscapeZoneInteractable>();
        mainDoor.requireAllObjectives = true;
    }

    static GameObject At(float yaw, string name)
    {
        GameObject go = new GameObject(name);
        // Rotating the forward offset (0, 0, 2) by yaw puts the object two metres out at eye
        // height. Yaw 90 gives (2, 1.6, 0) and yaw 180 gives (0, 1.6, -2), so the camera at local
        // height 1.6 faces the object once the player turns to that yaw.
        go.transform.position = Quaternion.Euler(0f, yaw, 0f) * new Vector3(0f, 0f, 2f) + new Vector3(0f, 1.6f, 0f);
        go.AddComponent<BoxCollider>();
        return go;
    }

    // Turns toward yaw and presses E.
    void Use(float yaw)
    {
        // The camera is a child of the player, so turning the player aims it. The E press is then
        // handled in the single 0.02 s step that follows.
        player.rotation = Quaternion.Euler(0f, yaw, 0f);
        Host.Press(KeyCode.E);
        Host.Step(0.02f);
    }

    [Fact]
    public void BoxOnTheBedLetsTheCupboardShiftAndTheMainDoorWins()
    {
        Use(0f);
        Use(90f);
        Use(180f);
        // Shifting puts the cupboard exactly on the Aside target at (2, 0, -3) within that same
        // frame.
        Assert.Equal(objectives.cupboardTarget.position, cupboard.position);

        Use(270f);
        Assert.True(victory.activeSelf);
        // Winning shows the victory root and also freezes time.
        Assert.Equal(0f, Time.timeScale);
    }

    [Fact]
    public void BedCupboardAndMainDoorRefuseBeforeTheirTurn()
    {
        // Asking for two boxes means the one box delivered later leaves the bed short, so the
        // cupboard and the door must still refuse.
        objectives.requiredBoxesOnBed = 2;
        Vector3 start = cupboard.position;

        Use(90f);
        Assert.Equal("I need to bring a box here", message.text);
        Use(0f);
        Use(90f);
        Use(180f);
        Assert.Equal("The cupboard is too heavy, I have to remove some weight", message.text);
        Assert.Equal(start, cupboard.position);

        Use(270f);
        Assert.Equal("I'm not ready to leave yet", message.text);
        Assert.False(victory.activeSelf);
    }

    [Fact]
    public void WalkingIntoTheEscapeZoneWinsOnlyForThePlayerWhenItIsATrigger()
    {
        mainDoor.requireAllObjectives = false;
        Collider walker = new GameObject("Walker").AddComponent<CharacterController>();
        walker.tag = "Player";
        Collider box = new GameObject("Box").AddComponent<BoxCollider>();
        Host.Step(0.02f);

        // With useTrigger still false, even the Player-tagged walker does not win. After
        // useTrigger is set, the untagged box shows that a live trigger alone is not enough
        // either.
        mainDoor.gameObject.SendMessage("OnTriggerEnter", walker);
        mainDoor.useTrigger = true;
        mainDoor.gameObject.SendMessage("OnTriggerEnter", box);
        Assert.False(victory.activeSelf);

        mainDoor.gameObject.SendMessage("OnTriggerEnter", walker);
        Assert.True(victory.activeSelf);
    }
}
