/*
 * Drives the three catch handlers against one enemy whose EnemyAudio has a single roar clip and a
 * single slap clip, so Host.PlayedClips shows exactly which sounds a catch made and in what order.
 * Host.Run calls follow one another, so each later check sits at the summed time since the catch.
 */
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.SceneManagement;
using Xunit;

// Job 14: PlayerCatchSequence, OnCaughtSound, SimpleCatchToScene.
public class CatchSequenceTests : TestBase
{
    GameObject enemy;
    Animator animator;
    EnemyAudio audio;
    AudioClip roar = new AudioClip();
    AudioClip slap = new AudioClip();

    public CatchSequenceTests()
    {
        enemy = new GameObject("Enemy");
        enemy.transform.position = new Vector3(3f, 0f, 0f);
        animator = enemy.AddComponent<Animator>();
        audio = enemy.AddComponent<EnemyAudio>();
        audio.audioSource = enemy.AddComponent<AudioSource>();
        audio.roarSounds = new[] { roar };
        audio.slapSounds = new[] { slap };
        audio.chaseStinger = new AudioClip();
        // The stinger is started so that the catch has a playing sound to stop, which isPlaying
        // checks later. The clip record is then cleared so that the tests count only catch sounds.
        audio.PlayChaseStinger();
        Host.PlayedClips.Clear();
    }

    [Fact]
    public void PlayerCatchSequenceLocksPlayerAttacksRoarsAndLoadsFinalScene()
    {
        GameObject player = new GameObject("Player");
        PlayerController controls = player.AddComponent<PlayerController>();
        GameObject body = new GameObject("Body");
        NavMeshAgent agent = enemy.AddComponent<NavMeshAgent>();
        EnemyAI ai = enemy.AddComponent<EnemyAI>();
        // A live path and a running animation give the catch something to stop; the checks below
        // expect both to be cleared.
        agent.SetDestination(new Vector3(3f, 0f, 20f));
        animator.SetBool("run", true);
        PlayerCatchSequence catcher = player.AddComponent<PlayerCatchSequence>();
        catcher.playerControlScripts = new MonoBehaviour[] { controls };
        catcher.playerBodyObjectsToHide = new[] { body };
        catcher.playerBody = player.transform;
        catcher.enemyTransform = enemy.transform;
        catcher.enemyAnimator = animator;
        catcher.enemyAgent = agent;
        catcher.enemyAI = ai;
        catcher.enemyAudio = audio;
        catcher.finalSceneName = "GameOver";

        // The second call must do nothing, as the single slap in the record below shows.
        catcher.TriggerCatch();
        catcher.TriggerCatch();
        Assert.False(controls.enabled);
        Assert.False(body.activeSelf);
        Assert.True(agent.isStopped && !agent.hasPath);
        Assert.False(ai.enabled);
        Assert.False(animator.GetBool("run"));
        Assert.False(audio.audioSource.isPlaying);

        // By 1.5 s the player at the origin has turned to face the enemy at (3, 0, 0), that is
        // along +x, and the stopped enemy has not moved.
        Host.Run(1.5f);
        Assert.True(Vector3.Angle(player.transform.forward, Vector3.right) < 1f);
        Assert.True(animator.GetBool("attack"));
        Assert.Equal(new[] { slap }, Host.PlayedClips);
        Assert.True(enemy.transform.position == new Vector3(3f, 0f, 0f));

        // At 3.5 s the attack has given way to the roar, but no scene has loaded yet; by 6.5 s the
        // final scene has.
        Host.Run(2f);
        Assert.False(animator.GetBool("attack"));
        Assert.True(animator.GetBool("roar"));
        Assert.Equal(new[] { slap, roar }, Host.PlayedClips);
        Assert.Equal("SampleScene", SceneManager.GetActiveScene().name);

        Host.Run(3f);
        Assert.Equal("GameOver", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void OnCaughtSoundRoarsThenSlapsAfterDelay()
    {
        OnCaughtSound sound = new GameObject("Catch").AddComponent<OnCaughtSound>();
        sound.enemyAudio = audio;

        sound.PlayCatchSounds();
        // The slap must fall after 1.4 s and no later than 1.6 s from the call.
        Host.Run(1.4f);
        Assert.Equal(new[] { roar }, Host.PlayedClips);
        Host.Run(0.2f);
        Assert.Equal(new[] { roar, slap }, Host.PlayedClips);
    }

    [Fact]
    public void SimpleCatchToSceneAttacksSlapsAndLoadsOnce()
    {
        SimpleCatchToScene catcher = new GameObject("Catch").AddComponent<SimpleCatchToScene>();
        catcher.enemyAnimator = animator;
        catcher.enemyAudio = audio;
        catcher.sceneToLoad = "GameOver";

        catcher.OnPlayerCaught();
        catcher.OnPlayerCaught();
        Assert.True(animator.GetBool("attack"));
        Assert.Equal(new[] { slap }, Host.PlayedClips);
        // A scene load takes effect at the end of a frame, so one step must pass before the active
        // scene changes.
        Host.Step(0.02f);
        Assert.Equal("GameOver", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void SimpleCatchToSceneWithoutSceneWarnsAndStays()
    {
        SimpleCatchToScene catcher = new GameObject("Catch").AddComponent<SimpleCatchToScene>();
        string log = Logged(() =>
        {
            catcher.OnPlayerCaught();
            Host.Step(0.02f);
        });
        Assert.Contains("Warning: [SimpleCatchToScene] Scene To Load is empty", log);
        Assert.Equal("SampleScene", SceneManager.GetActiveScene().name);
    }
}
