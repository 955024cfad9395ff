/*
 * Exercises DoorInteract through its own prompt and E input while the camera looks at the door 2
 * units ahead along +z. A door the player opens plays its clip, and the EnemyHearing further along
 * z records that sound.
 */
using TMPro;
using UnityEngine;
using Xunit;

// Job 8: a door with its own look prompt, key lock, block and enemy access.
public class DoorTests : TestBase
{
    Camera camera;
    DoorInteract door;
    TextMeshProUGUI prompt;
    EnemyHearing ear;
    AudioClip openClip = new AudioClip();

    public DoorTests()
    {
        camera = new GameObject("Camera").AddComponent<Camera>();
        camera.transform.position = new Vector3(0f, 1.6f, 0f);
        prompt = new GameObject("Prompt").AddComponent<TextMeshProUGUI>();
        ear = new GameObject("Enemy").AddComponent<EnemyHearing>();
        ear.transform.position = new Vector3(0f, 0f, 6f);

        GameObject go = Inactive("Door", new Vector3(0f, 1.6f, 2f));
        // With worldPositionStays false the panel takes the door's place: a unit box from z 1.5 to
        // 2.5 that the camera's ray meets at distance 1.5.
        new GameObject("Panel").AddComponent<BoxCollider>().transform.SetParent(go.transform, false);
        door = go.AddComponent<DoorInteract>();
        door.playerCamera = camera;
        door.interactionText = prompt;
        door.audioSource = go.AddComponent<AudioSource>();
        door.openSound = openClip;
        go.SetActive(true);
    }

    void PressE()
    {
        Host.Press(KeyCode.E);
        Host.Step(0.02f);
    }

    [Fact]
    public void PromptFadesInAndEOpensDoorSlowlyWithNoiseTheEnemyHears()
    {
        Host.Step(0.02f);
        Assert.True(prompt.gameObject.activeSelf);
        Assert.Equal("(E) to Open", prompt.text);
        // One 0.02 s frame lifts the prompt's alpha only to 0.2, so the prompt fades in rather
        // than appearing at once.
        Assert.Equal(0.2f, prompt.GetComponent<CanvasGroup>().alpha, 3);

        PressE();
        Assert.True(door.IsOpen);
        Assert.Equal(new[] { openClip }, Host.PlayedClips);
        Assert.True(ear.TryGetHeardSound(out Vector3 heard));
        Assert.True(heard == door.transform.position);
        float y = door.transform.localRotation.eulerAngles.y;
        // After one frame the door has begun to turn but is still far from its open angle of 90
        // degrees.
        Assert.InRange(y, 1f, 30f);

        Host.Run(2f);
        Assert.Equal("(E) to Close", prompt.text);
        Assert.True(Quaternion.Angle(door.transform.localRotation, Quaternion.Euler(0f, 90f, 0f)) < 1f);

        // Facing -z, the camera's ray no longer meets the panel, and within 0.2 s the prompt is
        // hidden.
        camera.transform.rotation = Quaternion.Euler(0f, 180f, 0f);
        Host.Run(0.2f);
        Assert.False(prompt.gameObject.activeSelf);
    }

    [Fact]
    public void CooldownSwallowsASecondToggle()
    {
        PressE();
        Host.Run(0.2f);
        // The first press ends near 0.02 s and this one near 0.24 s, so it is swallowed. The press
        // near 0.66 s closes the door, so the cooldown ends between those times.
        PressE();
        Assert.True(door.IsOpen);

        Host.Run(0.4f);
        PressE();
        Assert.False(door.IsOpen);
    }

    [Fact]
    public void LockedDoorOpensOnlyForTheHeldKeyThenStaysUnlocked()
    {
        GameObject key = new GameObject("Key");
        GameObject cup = new GameObject("Cup");
        PickupManager hands = new GameObject("Hands").AddComponent<PickupManager>();
        hands.playerCamera = camera;
        hands.pickupObjects = new[] { key, cup };
        door.requiredKey = key;
        door.pickupManager = hands;
        // The door checks what its PickupManager holds; here that is the cup, not the required
        // key.
        hands.ExternalPickUp(cup);

        PressE();
        Assert.False(door.IsOpen);
        Assert.Equal("Padlock key needed", prompt.text);

        // A refused try starts no cooldown: the key works in the very next frame.
        hands.ClearHeldObject();
        hands.ExternalPickUp(key);
        PressE();
        Assert.True(door.IsOpen);

        hands.ClearHeldObject();
        // With the key put away the open door still offers to close and does close, so the lock
        // stays undone once the door has been opened.
        Host.Run(1f);
        Assert.Equal("(E) to Close", prompt.text);
        PressE();
        Assert.False(door.IsOpen);
    }

    [Fact]
    public void BlockedDoorRefusesPlayerAndEnemy()
    {
        door.isBlocked = true;
        door.enemyCanBypassLock = true;

        PressE();
        Assert.Equal("Something is blocking the door", prompt.text);
        Assert.False(door.RequestOpenByEnemy());
        Assert.False(door.IsOpen);

        door.isBlocked = false;
        PressE();
        Assert.True(door.IsOpen);
    }

    [Fact]
    public void EnemyOpensOnlyWithBypassAndSilentlyForItself()
    {
        Assert.False(door.RequestOpenByEnemy());
        Assert.False(door.IsOpen);

        // The bypass lets the enemy through a locked door while the player holds nothing.
        door.requiredKey = new GameObject("Key");
        door.pickupManager = new GameObject("Hands").AddComponent<PickupManager>();
        door.enemyCanBypassLock = true;
        Assert.True(door.RequestOpenByEnemy());
        Assert.True(door.IsOpen);
        // A second request on an open door still succeeds but plays no clip again. The ear
        // registers nothing, although the enemy's open played one clip.
        Assert.True(door.RequestOpenByEnemy());
        Assert.True(door.IsOpen);
        Assert.Single(Host.PlayedClips);
        Assert.False(ear.TryGetHeardSound(out _));
    }
}
