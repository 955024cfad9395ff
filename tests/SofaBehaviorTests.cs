/*
 * Runs SofaBehavior as the only behavior of an EnemyAI built by EnemyAITests' helpers, with the
 * player 40 m away and out of sight. The constructor shortens idling, makes the sofa trigger as
 * soon as idling ends, and fixes the sit, sit-down and stand-up times so the sequence is
 * repeatable. Watch steps 0.02 s frames and records each change in the enemy's state plus its sofa
 * animator flag. The tests therefore compare the order of states, not exact frames.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

// Job 12: SofaBehavior run through EnemyAI's behaviors.
public class SofaBehaviorTests : TestBase
{
    readonly Transform player;
    readonly EnemyAI ai;
    readonly SofaBehavior sofa;
    readonly Transform sitPoint;

    public SofaBehaviorTests()
    {
        player = EnemyAITests.Player(0f, -40f);
        ai = EnemyAITests.Enemy(player);
        ai.idleMinDuration = ai.idleMaxDuration = 0.2f;
        ai.animator = ai.gameObject.AddComponent<Animator>();
        sitPoint = EnemyAITests.Point(0f, 4f);
        sitPoint.rotation = Quaternion.Euler(0f, 45f, 0f);
        sofa = ai.gameObject.AddComponent<SofaBehavior>();
        sofa.enemyAI = ai;
        sofa.sitPoint = sitPoint;
        // A rate of 1000 per second makes the sofa start right after idling.
        sofa.triggerChancePerSecond = 1000f;
        sofa.sitDownDuration = sofa.standUpDuration = 0.5f;
        sofa.minSitDuration = sofa.maxSitDuration = 1f;
        sofa.enableDebugLogs = false;
        ai.behaviors = new EnemyBehavior[] { sofa };
        ai.gameObject.SetActive(true);
    }

    // Steps the frames and lists what the enemy went through: its state and its sofa pose.
    List<string> Watch(float seconds)
    {
        List<string> seen = new List<string>();
        // The 0.0001 margin keeps float drift in t from adding an extra frame, so 2.6 s is 130
        // frames.
        for (float t = 0f; t < seconds - 0.0001f; t += 0.02f)
        {
            Host.Step(0.02f);
            Animator a = ai.animator;
            // The flags are checked in the order sittingDown, sitting, standingUp, and the first
            // one that is set names the pose.
            string now = ai.CurrentState + (a.GetBool("sittingDown") ? " down" : a.GetBool("sitting") ? " sit" : a.GetBool("standingUp") ? " up" : "");
            // Only changes are recorded, so the list shows the sequence of states and not how long
            // each one lasted.
            if (seen.Count == 0 || seen[seen.Count - 1] != now)
            {
                seen.Add(now);
            }
        }
        return seen;
    }

    [Fact]
    public void WalksToTheSofaTurnsSitsStandsAndHandsBackToPatrol()
    {
        Assert.Equal(new[] { "Idle", "ScriptedBehavior", "ScriptedBehavior down", "ScriptedBehavior sit" }, Watch(2.6f));
        // After 2.6 s the enemy is within arrivalDistance of the sit point and turned to its
        // 45-degree yaw.
        Assert.True(Vector3.Distance(sitPoint.position, ai.transform.position) <= sofa.arrivalDistance);
        Assert.InRange(ai.transform.eulerAngles.y, 44f, 46f);

        // The 1 s sit and the 0.5 s stand-up fit in the next 1.5 s, ending in Patrol with the
        // behavior released and agent rotation handed back.
        Assert.Equal(new[] { "ScriptedBehavior sit", "ScriptedBehavior up", "Patrol" }, Watch(1.5f));
        Assert.Null(ai.ActiveScriptedBehavior);
        Assert.True(ai.agent.updateRotation);
    }

    // Issue 15: a behavior that stalls the enemy past the stuck check still ends at the ceiling.
    [Fact]
    public void StalledBehaviorIsForceEndedAtItsMaximumDuration()
    {
        // A walk speed of 0 keeps the enemy from ever reaching the sofa.
        ai.walkSpeed = 0f;
        ai.maxScriptedBehaviorDuration = 5f;
        Assert.Equal(new[] { "Idle", "ScriptedBehavior" }, Watch(0.5f));

        // The trigger chance drops to 0 so the behavior does not restart once the 5 s ceiling ends
        // it.
        sofa.triggerChancePerSecond = 0f;
        Assert.Equal(new[] { "ScriptedBehavior", "Patrol" }, Watch(5f));
    }

    // Issue 15: a sound handed to the enemy mid-behavior ends the behavior's claim, and with no
    // heard sound pending the enemy still walks to it.
    [Fact]
    public void InvestigateSoundMidBehaviorReleasesItAndWalksToTheSound()
    {
        Watch(0.5f);
        Vector3 noise = new Vector3(-3f, 0f, 0f);
        // InvestigateSound switches the state at once, before any frame is stepped.
        ai.InvestigateSound(noise);
        Assert.Equal(EnemyAI.EnemyState.Investigate, ai.CurrentState);
        Assert.Null(ai.ActiveScriptedBehavior);

        Host.Run(2f);
        Assert.True(Vector3.Distance(noise, ai.transform.position) < 0.6f);
    }

    [Fact]
    public void SeatedEnemyThatSeesThePlayerStandsUpThenChases()
    {
        sofa.minSitDuration = sofa.maxSitDuration = 20f;
        Watch(2.6f);

        // The player now stands 10 m ahead in view, so the seated enemy stands up, passes through
        // Patrol and only then chases.
        player.position = new Vector3(3f, 0f, 10f);

        Assert.Equal(new[] { "ScriptedBehavior sit", "ScriptedBehavior up", "Patrol", "Chase" }, Watch(1.2f));
    }

    [Fact]
    public void WalkingEnemyThatHearsANoiseDropsTheSofaAtOnce()
    {
        Assert.Equal(new[] { "Idle", "ScriptedBehavior" }, Watch(0.5f));

        Vector3 noise = new Vector3(-3f, 0f, 0f);
        // Here the sound goes through AISoundEvents instead of being handed in directly. Within
        // two frames the enemy passes through Patrol into Investigate, with its agent aimed at the
        // exact point.
        AISoundEvents.EmitSound(noise, 10f, 2);

        Assert.Equal(new[] { "Patrol", "Investigate" }, Watch(0.04f));
        Assert.Equal(noise, ai.agent.destination);
    }
}
