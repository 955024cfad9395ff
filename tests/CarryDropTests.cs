/*
 * Tests the carry-and-drop path end to end: a PickupManager and DropSystem share the player's
 * camera and hold point, E takes a listed object from the camera's line, Space releases it, and a
 * later collision message decides whether it settles and makes a noise the EnemyHearing picks up.
 */
using UnityEngine;
using Xunit;

// Job 10: carrying a listed object and dropping it where the enemy can hear it land.
public class CarryDropTests : TestBase
{
    Transform hold;
    PickupManager hands;
    EnemyHearing ear;
    AudioClip thud = new AudioClip();

    public CarryDropTests()
    {
        Camera camera = new GameObject("Camera").AddComponent<Camera>();
        camera.transform.position = new Vector3(0f, 1.6f, 0f);
        hold = new GameObject("Hold").transform;
        hold.SetParent(camera.transform, false);
        // Under the unrotated camera at (0, 1.6, 0), this puts the hold at world (0.3, 1.3, 0.5),
        // where a carried object must then sit.
        hold.localPosition = new Vector3(0.3f, -0.3f, 0.5f);

        GameObject player = Inactive("Player");
        hands = player.AddComponent<PickupManager>();
        hands.playerCamera = camera;
        hands.holdPoint = hold;
        DropSystem drops = player.AddComponent<DropSystem>();
        drops.pickupManager = hands;
        drops.playerCamera = camera;
        player.SetActive(true);

        ear = new GameObject("Enemy").AddComponent<EnemyHearing>();
        ear.transform.position = new Vector3(0f, 0f, 8f);
    }

    static GameObject Body(string name)
    {
        GameObject go = new GameObject(name);
        // The camera faces +z unrotated, so this unit box lies 2 units straight ahead of it, and a
        // ray from the camera meets its near face at z 1.5, distance 1.5.
        go.transform.position = new Vector3(0f, 1.6f, 2f);
        go.AddComponent<BoxCollider>();
        go.AddComponent<Rigidbody>();
        return go;
    }

    static void Press(KeyCode key)
    {
        Host.Press(key);
        Host.Step(0.02f);
    }

    [Fact]
    public void CarriedObjectDropsWithItsMassAndLandsAudiblyOnGround()
    {
        GameObject vase = Body("Vase");
        hands.pickupObjects = new[] { vase };
        hands.objectMasses = new[] { 4f };
        hands.dropSounds = new[] { thud };
        Rigidbody rb = vase.GetComponent<Rigidbody>();

        Press(KeyCode.E);
        Assert.Same(hold, vase.transform.parent);
        Assert.True(vase.transform.position == hold.position);
        Assert.True(rb.isKinematic);
        // Disabled while carried, so the collider search in Physics skips it and later rays from
        // the camera pass through the held object.
        Assert.False(vase.GetComponent<Collider>().enabled);

        Press(KeyCode.Space);
        Assert.Null(hands.GetHeldObject());
        Assert.Null(vase.transform.parent);
        Assert.False(rb.isKinematic);
        Assert.True(rb.useGravity);
        Assert.Equal(4f, rb.mass);
        // Force and Acceleration pushes leave velocity at zero here, so this needs an Impulse or
        // VelocityChange push; as an Impulse it is a push of 1 along z divided by the mass of 4.
        Assert.Equal(0.25f, rb.velocity.z, 3);
        Assert.True(vase.GetComponent<Collider>().enabled);
        Assert.Same(thud, vase.GetComponent<DroppedObject>().dropSound);

        GameObject floor = new GameObject("Floor");
        floor.tag = "Ground";
        Host.Step(0.02f);
        vase.SendMessage("OnCollisionEnter", new Collision(floor.AddComponent<BoxCollider>()));
        Assert.True(rb.isKinematic);
        Assert.Equal(new[] { thud }, Host.PlayedClips);
        Assert.True(ear.TryGetHeardSound(out Vector3 heard));
        Assert.True(heard == vase.transform.position);
    }

    [Fact]
    public void UnlistedIsNotTakenAndUnsetMassIsOneAndWallDoesNotSettle()
    {
        GameObject crate = Body("Crate");
        Press(KeyCode.E);
        Assert.Null(hands.GetHeldObject());

        GameObject cup = Body("Cup");
        // Moved off the camera's line so the ray meets only the cup. At an equal distance Raycast
        // keeps the collider it visits later, since it skips only a greater distance.
        crate.transform.position = new Vector3(3f, 0f, 0f);
        hands.pickupObjects = new[] { cup };
        hands.objectMasses = new[] { 0f };
        Press(KeyCode.E);
        Press(KeyCode.Space);
        Rigidbody rb = cup.GetComponent<Rigidbody>();
        Assert.Equal(1f, rb.mass);

        Host.Step(0.02f);
        cup.SendMessage("OnCollisionEnter", new Collision(crate.GetComponent<Collider>()));
        Assert.False(rb.isKinematic);
        Assert.False(ear.TryGetHeardSound(out _));
        Assert.NotNull(cup.GetComponent<DroppedObject>());
    }

    [Fact]
    public void ItemDropSoundNeedsImpactSpeedUnlessThePlayerDroppedIt()
    {
        GameObject can = Body("Can");
        ItemDropSound sound = can.AddComponent<ItemDropSound>();
        sound.audioSource = can.AddComponent<AudioSource>();
        sound.dropClip = thud;
        Collision soft = new Collision(new GameObject("Table").AddComponent<BoxCollider>(), Vector3.down * 0.5f);

        can.SendMessage("OnCollisionEnter", soft);
        Assert.Empty(Host.PlayedClips);

        hands.pickupObjects = new[] { can };
        Press(KeyCode.E);
        Press(KeyCode.Space);
        // Two soft hits after a player drop give one clip, so the drop lifts the speed check for
        // the first impact only; a 2 m/s hit then clears the check where 0.5 did not.
        can.SendMessage("OnCollisionEnter", soft);
        can.SendMessage("OnCollisionEnter", soft);
        Assert.Single(Host.PlayedClips);
        Assert.True(ear.TryGetHeardSound(out _));

        can.SendMessage("OnCollisionEnter", new Collision(soft.collider, Vector3.down * 2f));
        Assert.Equal(2, Host.PlayedClips.Count);
    }
}
