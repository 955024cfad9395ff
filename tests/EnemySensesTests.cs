/*
 * Tests what EnemyAI's senses let through. Vision needs its detection meter filled while the
 * player stays in sight, and the meter falls while a wall hides the player. Hearing drops the
 * enemy's own footsteps, sounds from an ignored source's children, sounds below the priority
 * threshold, and sounds whose radius or distance falls short. A zero timeScale holds the idle and
 * detection timers. Each test builds the enemy with EnemyAITests' builders, changes a field or
 * two, then activates it.
 */
using UnityEngine;
using Xunit;

// Job 11's rules for what the enemy notices and when.
public class EnemySensesTests : TestBase
{
    [Fact]
    public void SightNeedsTheFullDetectionTimeDecaysAndIsBlockedByWalls()
    {
        EnemyAI ai = EnemyAITests.Enemy(EnemyAITests.Player(0f, 6f));
        ai.vision.detectionTime = 1f;
        ai.gameObject.SetActive(true);
        GameObject wall = new GameObject("Wall");
        // The wall at z 3 stands between the eye and the player at z 6. It spans -0.5 to 2.5 in
        // height, covering the sight line at 1.6 m.
        wall.transform.position = new Vector3(0f, 1f, 3f);
        wall.AddComponent<BoxCollider>().size = new Vector3(4f, 3f, 0.2f);
        wall.SetActive(false);

        // 0.8 s of sight on a 1 s meter is not yet enough.
        Host.Run(0.8f);
        Assert.Equal(EnemyAI.EnemyState.Idle, ai.CurrentState);
        wall.SetActive(true);
        Host.Run(0.6f);
        wall.SetActive(false);
        Host.Run(0.6f);
        // 1.4 s in sight by now, but the meter fell while the wall hid the player.
        Assert.Equal(EnemyAI.EnemyState.Idle, ai.CurrentState);
        Host.Run(0.3f);
        Assert.Equal(EnemyAI.EnemyState.Chase, ai.CurrentState);
    }

    [Fact]
    public void HearingIgnoresItsOwnStepsIgnoredSourcesQuietAndFarSounds()
    {
        EnemyAI ai = EnemyAITests.Enemy(EnemyAITests.Player(0f, -40f));
        AudioClip step = new AudioClip();
        ai.enemyAudio.footstepSounds = new[] { step };
        // Its own footsteps (priority 1) would pass this threshold.
        ai.hearing.minPriorityToHear = 1;
        ai.hearing.hearingRadius = 10f;
        GameObject other = new GameObject("OtherEnemy");
        GameObject otherFeet = new GameObject("Feet");
        otherFeet.transform.SetParent(other.transform);
        ai.hearing.ignoredSources = new[] { other };
        // A far patrol point keeps the enemy walking, so its footsteps play during the watch.
        ai.patrol.patrolPoints = new[] { EnemyAITests.Point(0f, 30f) };
        ai.idleMinDuration = ai.idleMaxDuration = 0f;
        ai.gameObject.SetActive(true);

        Assert.DoesNotContain(EnemyAI.EnemyState.Investigate, EnemyAITests.Watch(ai, 2f));
        Assert.Contains(step, Host.PlayedClips);

        Vector3 at = ai.transform.position;
        // Each of these four must go unheard. The first comes from a child of an ignored object,
        // the second has priority 0 under the threshold 1, and the third is 12 m away, past the 10
        // m hearingRadius despite its 50 m radius. The last has a 3 m radius, short of its 4 m
        // distance.
        AISoundEvents.EmitSound(at, 5f, 3, otherFeet);
        AISoundEvents.EmitSound(at, 5f, 0);
        AISoundEvents.EmitSound(at + Vector3.right * 12f, 50f, 3);
        AISoundEvents.EmitSound(at + Vector3.right * 4f, 3f, 3);
        Host.Step(0.02f);
        Assert.Equal(EnemyAI.EnemyState.Patrol, ai.CurrentState);

        // The same spot 4 m away is heard now: radius 5 reaches it and priority 1 meets the
        // threshold.
        AISoundEvents.EmitSound(at + Vector3.right * 4f, 5f, 1);
        Host.Step(0.02f);
        Assert.Equal(EnemyAI.EnemyState.Investigate, ai.CurrentState);
    }

    [Fact]
    public void PausedGameFreezesTheEnemysTimers()
    {
        EnemyAI ai = EnemyAITests.Enemy(EnemyAITests.Player(0f, 6f));
        ai.idleMinDuration = ai.idleMaxDuration = 1.5f;
        ai.gameObject.SetActive(true);
        // One frame at normal time starts the enemy before the pause.
        Host.Step(0.02f);

        Time.timeScale = 0f;
        Host.Run(3f);
        // Neither the idle countdown nor the detection meter ran.
        Assert.Equal(EnemyAI.EnemyState.Idle, ai.CurrentState);

        Time.timeScale = 1f;
        // 0.6 s at normal speed outlasts the 0.5 s detection time but not the 1.5 s idle, so the
        // chase comes from sight.
        Host.Run(0.6f);
        Assert.Equal(EnemyAI.EnemyState.Chase, ai.CurrentState);
    }
}
