/*
 * Checks PlayerController's looking, walking, falling, crouching, ladder climbing, pausing and
 * hiding by setting input axes and key presses and stepping 0.02 s frames. The constructor builds
 * one player at height 1 with a CharacterController, an Animator and a child camera pivot, and
 * hands all three to the controller. The tests then read the pivot height, the collider shape and
 * the animator parameters. Positions are compared within a tolerance through Near, since movement
 * builds up frame by frame.
 */
using UnityEngine;
using Xunit;

// Job 1: player movement.
public class PlayerControllerTests : TestBase
{
    PlayerController player;
    CharacterController controller;
    Animator animator;
    Transform pivot;

    public PlayerControllerTests()
    {
        // No pause menu here: a manager left over from another test would freeze time on pause.
        GameFlowManager.Instance = null;
        GameObject go = new GameObject("Player");
        go.transform.position = new Vector3(0f, 1f, 0f);
        pivot = new GameObject("CameraPivot").transform;
        pivot.SetParent(go.transform);
        controller = go.AddComponent<CharacterController>();
        animator = go.AddComponent<Animator>();
        player = go.AddComponent<PlayerController>();
        player.cameraPivot = pivot;
        player.controller = controller;
        player.animator = animator;
    }

    /// <summary>
    /// Accepts actual within 0.05 either side of expected. For example, Near(5f, x) passes for any
    /// x from 4.95 to 5.05.
    /// </summary>
    static void Near(float expected, float actual) => Assert.InRange(actual, expected - 0.05f, expected + 0.05f);

    [Fact]
    public void LooksWalksFallsAndCrouches()
    {
        Host.SetAxis("Mouse X", 22.5f); // 22.5 * 200 * 0.02 = 90 degrees of yaw
        Host.Step(0.02f);
        Host.SetAxis("Mouse X", 0f);
        Host.SetAxis("Vertical", 1f);
        // Fifty 0.02 s frames make one second of walking. After the 90-degree turn, forward points
        // along +x, so the expected x of 5 means a walking speed of 5 m per second.
        for (int frame = 0; frame < 50; frame++)
        {
            Host.Step(0.02f);
            // Issue 15: the head bob sways within its own amount of the standing height.
            Assert.InRange(pivot.localPosition.y, 1.559f, 1.641f);
        }

        Vector3 p = player.transform.position;
        Near(5f, p.x);
        Near(0f, p.z);
        // Starting from height 1, gravity brings the player down to exactly 0 within that second,
        // and the controller then reports grounded.
        Assert.Equal(0f, p.y);
        Assert.True(controller.isGrounded);
        Near(1f, animator.GetFloat("Speed"));
        Assert.Equal(CursorLockMode.Locked, Cursor.lockState);

        Host.SetAxis("Vertical", 0f);
        Host.Press(KeyCode.LeftShift);
        Host.Step(0.02f);
        // One LeftShift press halves the collider in a single frame: height 2 becomes 1 and the
        // centre drops to 0.5. The pivot only moves part way from 1.6 toward 1, and reaches 1
        // after a further second.
        Assert.Equal(1f, controller.height);
        Assert.Equal(new Vector3(0f, 0.5f, 0f), controller.center);
        Assert.True(animator.GetBool("IsCrouching"));
        Assert.InRange(pivot.localPosition.y, 1.01f, 1.59f);
        Host.Run(1f);
        Near(1f, pivot.localPosition.y);
    }

    [Fact]
    public void CrouchSlowsWalkingAndSecondPressStandsUp()
    {
        Host.Press(KeyCode.LeftShift);
        Host.SetAxis("Vertical", 1f);
        Host.Run(1f);
        // Crouched walking covers 2.5 m in one second, half the standing 5 m.
        Near(2.5f, player.transform.position.z);

        Host.SetAxis("Vertical", 0f);
        // A second LeftShift press restores height 2, centre 1 and pivot height 1.6.
        Host.Press(KeyCode.LeftShift);
        Host.Run(1f);
        Assert.Equal(2f, controller.height);
        Assert.Equal(new Vector3(0f, 1f, 0f), controller.center);
        Assert.False(animator.GetBool("IsCrouching"));
        Near(1.6f, pivot.localPosition.y);
    }

    [Fact]
    public void PitchIsClampedToNinetyDegreesBothWays()
    {
        // A Mouse Y of 1000 in one frame far overshoots, so the pitch lands on the clamp. Positive
        // input looks up to -90 about X, and negative input looks down to +90.
        Host.SetAxis("Mouse Y", 1000f);
        Host.Step(0.02f);
        Assert.InRange(Quaternion.Angle(pivot.localRotation, Quaternion.Euler(-90f, 0f, 0f)), 0f, 0.1f);

        Host.SetAxis("Mouse Y", -1000f);
        Host.Step(0.02f);
        Assert.InRange(Quaternion.Angle(pivot.localRotation, Quaternion.Euler(90f, 0f, 0f)), 0f, 0.1f);
    }

    [Fact]
    public void LadderCancelsGravityWhileClimbingAndFallStartsFromRest()
    {
        // Half a second of free fall from height 5 builds downward speed before the ladder is
        // touched.
        player.transform.position = new Vector3(0f, 5f, 0f);
        Host.Run(0.5f);
        GameObject ladder = new GameObject("Ladder");
        ladder.tag = "Ladder";
        BoxCollider rungs = ladder.AddComponent<BoxCollider>();
        rungs.isTrigger = true;
        // The trigger message is sent directly with a collider tagged Ladder, which puts the
        // player on the ladder.
        player.gameObject.SendMessage("OnTriggerEnter", rungs);
        float y = player.transform.position.y;

        Host.SetAxis("Vertical", 1f);
        Host.Run(1f);
        // Vertical input now climbs 3 m in one second instead of walking forward, so z stays at 0.
        Near(y + 3f, player.transform.position.y);
        Near(0f, player.transform.position.z);

        Host.SetAxis("Vertical", 0f);
        Host.Run(0.5f);
        // Releasing the input holds the height, which shows gravity does not act while on the
        // ladder.
        Near(y + 3f, player.transform.position.y);

        // The fall speed built before grabbing the ladder is gone: about 0.2 m, not 1.2 m.
        player.gameObject.SendMessage("OnTriggerExit", rungs);
        Host.Run(0.2f);
        Assert.InRange(y + 3f - player.transform.position.y, 0.1f, 0.4f);
    }

    [Fact]
    public void PauseAndHidingBlockMovementButEscapeStillWorks()
    {
        Host.SetAxis("Vertical", 1f);
        // Escape, pressed alongside forward input, pauses before any movement, so z stays 0 for
        // the whole half second.
        Host.Press(KeyCode.Escape);
        Host.Run(0.5f);
        Assert.True(player.IsPaused());
        Assert.Equal(0f, player.transform.position.z);

        Host.Press(KeyCode.Escape);
        Host.Step(0.02f);
        Assert.False(player.IsPaused());

        // Hiding with a null argument also freezes the position, yet Escape still toggles the
        // pause.
        player.EnterHideState(null);
        float z = player.transform.position.z;
        Host.Run(0.5f);
        Assert.Equal(z, player.transform.position.z);
        Host.Press(KeyCode.Escape);
        Host.Step(0.02f);
        Assert.True(player.IsPaused());

        // This Escape unpauses and ExitHideState ends hiding, so the held forward input moves the
        // player again.
        Host.Press(KeyCode.Escape);
        player.ExitHideState(null);
        Host.Run(0.5f);
        Assert.True(player.transform.position.z > z);
    }
}
