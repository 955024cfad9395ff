/*
 * Drives RobberAI against a PlayerController, so that sight, hiding and the attack lock all act on
 * the same player the robber reads. The constructor builds the player with a CharacterController
 * centred at height 1, an Animator and a camera pivot. It also builds the robber with a
 * NavMeshAgent and an Animator, both wired into RobberAI's fields. The tests place patrol points,
 * walls and NoiseEmitter objects, run seconds of frames, and then read the robber's animator flags
 * and its distance to points.
 */
using UnityEngine;
using UnityEngine.AI;
using Xunit;

// Job 15: RobberAI, told of noises by NoiseEmitter.
public class RobberAITests : TestBase
{
    GameObject robberObject;
    RobberAI robber;
    NavMeshAgent agent;
    Animator animator;
    PlayerController player;

    public RobberAITests()
    {
        robberObject = new GameObject("Robber");
        GameObject playerObject = new GameObject("Player");
        CharacterController body = playerObject.AddComponent<CharacterController>();
        body.center = new Vector3(0f, 1f, 0f);
        player = playerObject.AddComponent<PlayerController>();
        player.controller = body;
        player.animator = playerObject.AddComponent<Animator>();
        player.cameraPivot = new GameObject("Camera").transform;
        player.cameraPivot.SetParent(playerObject.transform);

        agent = robberObject.AddComponent<NavMeshAgent>();
        animator = robberObject.AddComponent<Animator>();
        robber = robberObject.AddComponent<RobberAI>();
        robber.agent = agent;
        robber.animator = animator;
        robber.player = playerObject.transform;
        robber.playerController = player;
    }

    static Transform Point(float x, float z)
    {
        Transform point = new GameObject("Point").transform;
        point.position = new Vector3(x, 0f, z);
        return point;
    }

    float Distance(Transform point) => Vector3.Distance(robberObject.transform.position, point.position);

    [Fact]
    public void SeenPlayerIsChasedAndAttackEndsInGameOver()
    {
        GameObject gameOver = new GameObject("GameOver");
        new GameObject("Flow").AddComponent<GameFlowManager>().gameOverRoot = gameOver;
        // With the player 8 m ahead along z and nothing between them, the robber is chasing within
        // a second and has already passed z 3.
        player.transform.position = new Vector3(0f, 0f, 8f);

        Host.Run(1f);
        Assert.True(animator.GetBool("IsChasing"));
        Assert.True(robberObject.transform.position.z > 3f);

        // One second later the robber has reached the player and the attack shows as IsCrawling.
        Host.Run(1f);
        Assert.True(animator.GetBool("IsCrawling"));
        // Mid-attack the player is locked and a noise does not pull the robber away.
        Vector3 robberAt = robberObject.transform.position;
        Vector3 playerAt = player.transform.position;
        Host.SetAxis("Vertical", 1f);
        NoiseEmitter noise = Point(0f, -5f).gameObject.AddComponent<NoiseEmitter>();
        noise.EmitNoise();
        Host.Run(1f);
        // Unity's Vector3 == compares approximately, so float drift below its tolerance still
        // counts as not moving.
        Assert.True(robberObject.transform.position == robberAt);
        Assert.True(player.transform.position == playerAt);
        Assert.False(gameOver.activeSelf);

        // The game-over root appears only after the further two seconds, and time is frozen along
        // with it.
        Host.Run(2f);
        Assert.True(gameOver.activeSelf);
        Assert.Equal(0f, Time.timeScale);
    }

    [Fact]
    public void PatrolsIdlesAtEachPointAndWrapsAround()
    {
        Transform first = Point(4f, 0f);
        Transform second = Point(-4f, 0f);
        robber.patrolPoints = new[] { first, second };
        // Keeping the player 50 m behind leaves the robber on patrol.
        player.transform.position = new Vector3(0f, 0f, -50f);

        // From the origin the first point is 4 m away. After 2.5 s the robber is within 0.35 m of
        // it and idling, and one second later it is still there.
        Host.Run(2.5f);
        Assert.True(Distance(first) < 0.35f);
        Assert.True(animator.GetBool("IsIdle"));
        Host.Run(1f);
        Assert.True(Distance(first) < 0.35f);
        // By the ten-second mark it has walked the 8 m to the second point. After another 4.5 s it
        // is walking again and has moved back past x -3 toward the first point, so the route wraps
        // around.
        Host.Run(6.5f);
        Assert.True(Distance(second) < 0.35f);
        Host.Run(4.5f);
        Assert.True(animator.GetBool("IsWalking"));
        Assert.True(robberObject.transform.position.x > -3f);
    }

    [Fact]
    public void NoiseWithinEmitterRadiusIsInvestigatedThenPatrolResumes()
    {
        Transform home = Point(0f, 0f);
        robber.patrolPoints = new[] { home };
        player.transform.position = new Vector3(0f, 0f, -50f);
        Transform near = Point(6f, 0f);
        NoiseEmitter heard = near.gameObject.AddComponent<NoiseEmitter>();
        // Only the near emitter is expected to be heard, since the far one sits 30 m out with a
        // radius of 10.
        NoiseEmitter tooFar = Point(30f, 0f).gameObject.AddComponent<NoiseEmitter>();
        tooFar.radius = 10f;
        Host.Step(0.02f);

        heard.EmitNoise();
        tooFar.EmitNoise();
        // After 3.5 s the robber stands at the noise, and four seconds later it is back at its
        // single patrol point.
        Host.Run(3.5f);
        Assert.True(Distance(near) < 0.1f);
        Host.Run(4f);
        Assert.True(Distance(home) < 0.35f);
    }

    [Fact]
    public void WallOrHidingKeepsThePlayerUnseen()
    {
        robber.patrolPoints = new[] { Point(0f, 0f) };
        player.transform.position = new Vector3(0f, 0f, 6f);
        GameObject wall = new GameObject("Wall");
        wall.transform.position = new Vector3(0f, 1.5f, 3f);
        // This 2 m wide, 3 m tall wall at z 3 stands between the robber at the origin and the
        // player at z 6.
        wall.AddComponent<BoxCollider>().size = new Vector3(2f, 3f, 0.2f);
        // Issue 15: a trigger volume on a layer outside visionBlockers does not block sight.
        robber.visionBlockers = 1;
        GameObject volume = new GameObject("Volume");
        volume.layer = 2;
        volume.transform.position = new Vector3(0f, 1.5f, 4f);
        BoxCollider trigger = volume.AddComponent<BoxCollider>();
        trigger.size = new Vector3(2f, 3f, 0.2f);
        trigger.isTrigger = true;

        Host.Run(1f);
        Assert.False(animator.GetBool("IsChasing"));

        // With the wall gone, 0.3 s is enough for the robber to spot the player.
        wall.SetActive(false);
        Host.Run(0.3f);
        Assert.True(animator.GetBool("IsChasing"));

        // Within two seconds of hiding the chase ends and the robber has gone back toward its
        // patrol point at z 0.
        player.EnterHideState(null);
        Host.Run(2f);
        Assert.False(animator.GetBool("IsChasing"));
        Assert.True(robberObject.transform.position.z < 0.5f);
    }
}
