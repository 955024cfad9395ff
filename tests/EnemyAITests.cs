/*
 * Exercises EnemyAI's states end to end: idling and patrolling between points, seeing the player
 * then chasing and catching it, losing sight then investigating and searching, reacting to a heard
 * drop, and opening only listed doors. The static builders Enemy, Player and Point are shared with
 * the IK and senses tests. Enemy returns the enemy inactive, so each test sets points, durations
 * and listeners before SetActive(true). Watch records only changes of CurrentState, so an asserted
 * sequence shows transitions and not frame counts.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;
using Xunit;

// Job 11: EnemyAI with its vision, hearing, patrol and audio on one GameObject.
public class EnemyAITests : TestBase
{
    // The enemy at the origin facing +z, idling long; still inactive so a test can tune it first.
    internal static EnemyAI Enemy(Transform player)
    {
        // With the default rotation the enemy stands at the origin facing +z.
        GameObject go = Inactive("Enemy");
        Transform eye = new GameObject("Eye").transform;
        eye.SetParent(go.transform);
        // The eye is 1.6 m up. The player's collider spans 0 to 2 m above its feet, so a level
        // sight line from the eye lands inside the body.
        eye.localPosition = new Vector3(0f, 1.6f, 0f);
        EnemyAI ai = go.AddComponent<EnemyAI>();
        ai.agent = go.AddComponent<NavMeshAgent>();
        ai.vision = go.AddComponent<EnemyVision>();
        ai.vision.player = player;
        ai.vision.eyeTransform = eye;
        // Layer 8 is the layer Player puts its collider on, so the vision's mask covers it.
        ai.vision.playerMask = 1 << 8;
        ai.vision.detectionTime = 0.5f;
        ai.hearing = go.AddComponent<EnemyHearing>();
        ai.patrol = go.AddComponent<EnemyPatrol>();
        // Zero variance and zero pause chance make patrol waits and choices fixed. The 100 s idle
        // keeps the enemy in Idle unless a test shortens it.
        ai.patrol.waitTimeVariance = 0f;
        ai.enemyAudio = go.AddComponent<EnemyAudio>();
        ai.enemyAudio.audioSource = go.AddComponent<AudioSource>();
        ai.player = player;
        ai.patrolPauseChance = 0f;
        ai.idleMinDuration = ai.idleMaxDuration = 100f;
        return ai;
    }

    // The player on layer 8 (the vision's playerMask), its body collider above its feet.
    internal static Transform Player(float x, float z)
    {
        GameObject go = new GameObject("Player");
        go.tag = "Player";
        go.layer = 8;
        BoxCollider body = go.AddComponent<BoxCollider>();
        body.center = Vector3.up;
        body.size = new Vector3(1f, 2f, 1f);
        go.transform.position = new Vector3(x, 0f, z);
        return go.transform;
    }

    internal static Transform Point(float x, float z)
    {
        Transform point = new GameObject("Point").transform;
        point.position = new Vector3(x, 0f, z);
        return point;
    }

    // Steps the frames and lists the states the enemy went through, in order.
    internal static List<EnemyAI.EnemyState> Watch(EnemyAI ai, float seconds)
    {
        List<EnemyAI.EnemyState> states = new List<EnemyAI.EnemyState>();
        // The 0.0001 margin keeps accumulated float error in t from adding a frame. For 5 s this
        // gives 250 steps, not a 251st taken while t sits just under 5.
        for (float t = 0f; t < seconds - 0.0001f; t += 0.02f)
        {
            Host.Step(0.02f);
            // The first state and then each change are recorded, so a state held for many frames
            // appears once.
            if (states.Count == 0 || states[states.Count - 1] != ai.CurrentState)
            {
                states.Add(ai.CurrentState);
            }
        }
        return states;
    }

    [Fact]
    public void PatrolsThenSeesChasesAndCatchesThePlayer()
    {
        GameObject gameOver = new GameObject("GameOver");
        // The catch later reaches this manager through GameFlowManager.Instance, the listener
        // added below.
        new GameObject("Flow").AddComponent<GameFlowManager>().gameOverRoot = gameOver;
        // The player stands 40 m behind, out of view for the whole patrol phase.
        Transform player = Player(0f, -40f);
        EnemyAI ai = Enemy(player);
        ai.idleMinDuration = ai.idleMaxDuration = 0.5f;
        ai.patrol.patrolPoints = new[] { Point(0f, 5f), Point(0f, 10f) };
        ai.patrol.waitTimeAtPoint = 1f;
        AudioClip stinger = new AudioClip();
        ai.enemyAudio.chaseStinger = stinger;
        ai.onPlayerCaught.AddListener(GameFlowManager.Instance.OnPlayerCaught);
        ai.gameObject.SetActive(true);

        // The expected list has one more Idle between the two patrol legs. By 5 s the enemy stands
        // between 9 and 10 on z, at or near the second point.
        Assert.Equal(new[] { EnemyAI.EnemyState.Idle, EnemyAI.EnemyState.Patrol, EnemyAI.EnemyState.Idle, EnemyAI.EnemyState.Patrol }, Watch(ai, 5f));
        Assert.InRange(ai.transform.position.z, 9f, 10f);

        // The player now stands ahead on the enemy's forward line. With detectionTime 0.5, the
        // chase and then the attack fit inside the three watched seconds.
        player.position = new Vector3(0f, 0f, 16f);
        Assert.Equal(new[] { EnemyAI.EnemyState.Patrol, EnemyAI.EnemyState.Chase, EnemyAI.EnemyState.Attack }, Watch(ai, 3f));
        // The stinger clip is expected to have played on the way into the chase. The caught event
        // shows the game-over root and stops time.
        Assert.Contains(stinger, Host.PlayedClips);
        Assert.True(gameOver.activeSelf);
        Assert.Equal(0f, Time.timeScale);
    }

    // Issue 15: a wait at a patrol point longer than the stuck check is not taken for being stuck.
    [Fact]
    public void WaitsOutAPatrolPointWaitLongerThanTheStuckCheck()
    {
        EnemyAI ai = Enemy(Player(0f, -40f));
        // Zero idle sends the enemy toward the first point at once.
        ai.idleMinDuration = ai.idleMaxDuration = 0f;
        ai.patrol.patrolPoints = new[] { Point(0f, 2f), Point(0f, 20f) };
        ai.patrol.waitTimeAtPoint = 4f;
        ai.gameObject.SetActive(true);

        // 4.3 s covers the walk of about 2 m and nearly all of the 4 s wait. If it is still in
        // Patrol with z in 1.4 to 2, it has not left the first point early.
        Host.Run(4.3f);
        Assert.Equal(EnemyAI.EnemyState.Patrol, ai.CurrentState);
        Assert.InRange(ai.transform.position.z, 1.4f, 2f);
    }

    [Fact]
    public void LosesSightThenInvestigatesSearchesAndPatrols()
    {
        // A fixed seed makes the random choices in investigate and search repeat from run to run.
        Random.InitState(1);
        Transform player = Player(0f, 12f);
        EnemyAI ai = Enemy(player);
        ai.investigateLookMinDuration = ai.investigateLookMaxDuration = 0.5f;
        ai.searchDuration = 3f;
        ai.gameObject.SetActive(true);
        // 0.6 s of sight outlasts the 0.5 s detection time, so the chase has begun.
        Host.Run(0.6f);
        Assert.Equal(EnemyAI.EnemyState.Chase, ai.CurrentState);

        // Moving the player 40 m behind breaks sight. Only the first four states are compared,
        // since later ones follow random choices.
        player.position = new Vector3(0f, 0f, -40f);
        List<EnemyAI.EnemyState> states = Watch(ai, 7f);

        Assert.Equal(new[] { EnemyAI.EnemyState.Chase, EnemyAI.EnemyState.Investigate, EnemyAI.EnemyState.Search, EnemyAI.EnemyState.Patrol }, states.GetRange(0, 4));
    }

    // Issue 5: after the look at a heard drop, the nearby investigate point is visited and looked at.
    [Fact]
    public void WalksToAHeardDropLooksThenVisitsOnlyTheNearbyPoint()
    {
        EnemyAI ai = Enemy(Player(0f, -40f));
        // The drop lands at (0,0,8). This point is 3 m away, inside the 5 m
        // investigatePointRadius; the point at z 20 is 12 m away and must be skipped.
        Transform near = Point(3f, 8f);
        ai.investigatePoints = new[] { Point(0f, 20f), near };
        ai.investigatePointRadius = 5f;
        ai.investigateLookMinDuration = ai.investigateLookMaxDuration = 1f;
        ai.investigatePointLookDuration = 2f;
        ai.gameObject.SetActive(true);
        GameObject floor = new GameObject("Floor");
        floor.tag = "Ground";
        Collider floorCollider = floor.AddComponent<BoxCollider>();
        GameObject cup = new GameObject("Cup");
        cup.transform.position = new Vector3(0f, 0f, 8f);
        cup.AddComponent<Rigidbody>();
        cup.AddComponent<DroppedObject>();
        // One frame runs first so the enemy and cup are active before the drop.
        Host.Step(0.02f);

        // The test delivers the floor collision to the cup itself; a hit on a Ground-tagged
        // collider is what counts as a drop.
        cup.SendMessage("OnCollisionEnter", new Collision(floorCollider));
        // By 4.2 s the enemy is expected to stand stopped at the drop, between 7 and 8 on z, still
        // investigating.
        Host.Run(4.2f);
        Assert.Equal(EnemyAI.EnemyState.Investigate, ai.CurrentState);
        Assert.True(ai.agent.isStopped);
        Assert.InRange(ai.transform.position.z, 7f, 8f);

        // After the 1 s look, the next destination is the nearby point.
        Host.Run(0.8f);
        Assert.Equal(near.position, ai.agent.destination);
        Host.Run(1.5f);
        Assert.True(ai.agent.isStopped);
        Assert.True(Vector3.Distance(near.position, ai.transform.position) < 0.6f);
        // The 2 s investigatePointLookDuration is still running here, and it has ended within the
        // next 0.5 s.
        Host.Run(1.3f);
        Assert.Equal(EnemyAI.EnemyState.Investigate, ai.CurrentState);
        Host.Run(0.5f);
        Assert.NotEqual(EnemyAI.EnemyState.Investigate, ai.CurrentState);
    }

    [Fact]
    public void OpensOnlyTheDoorsOnItsList()
    {
        EnemyAI ai = Enemy(Player(0f, -40f));
        // Both doors lie on the straight path to the point at z 14.
        DoorInteract listed = Door(4f);
        DoorInteract other = Door(9f);
        ai.interactableDoors = new[] { listed };
        ai.patrol.patrolPoints = new[] { Point(0f, 14f) };
        ai.idleMinDuration = ai.idleMaxDuration = 0f;
        ai.gameObject.SetActive(true);

        // After the walk only the listed door is expected open, though the enemy has gone past
        // both positions.
        Host.Run(6f);

        Assert.True(listed.IsOpen);
        Assert.False(other.IsOpen);
        Assert.InRange(ai.transform.position.z, 13f, 14f);
    }

    static DoorInteract Door(float z)
    {
        GameObject go = new GameObject("Door");
        go.transform.position = new Vector3(0f, 1f, z);
        // A 2 × 2 × 0.2 slab centred 1 m up lies across the path.
        go.AddComponent<BoxCollider>().size = new Vector3(2f, 2f, 0.2f);
        DoorInteract door = go.AddComponent<DoorInteract>();
        // The bypass is set on both doors, so a lock does not decide which opens; only the
        // interactableDoors list differs.
        door.enemyCanBypassLock = true;
        return door;
    }
}
