/*
 * Checks the animator IK pass for the enemy. EnemyFootIK puts both feet on a Ground-tagged
 * collider below the body, lifted by footOffset, and follows the body as it moves. EnemyLookIK
 * turns the head toward the player once EnemyAI is chasing. The look test reuses EnemyAITests'
 * Enemy and Player builders, so its 0.5 s detection time and long idle come from there.
 */
using UnityEngine;
using Xunit;

// Job 13: EnemyFootIK and EnemyLookIK in the animator's IK pass.
public class EnemyIKTests : TestBase
{
    [Fact]
    public void FeetArePlacedOnlyOnGroundTaggedColliderBelow()
    {
        GameObject floor = new GameObject("Floor");
        floor.transform.position = new Vector3(0f, -0.5f, 0f);
        // The floor is centred at -0.5 with height 1, so its top is at y 0.
        floor.AddComponent<BoxCollider>().size = new Vector3(10f, 1f, 10f);
        GameObject enemy = new GameObject("Enemy");
        enemy.transform.position = new Vector3(1f, 0.4f, 2f);
        enemy.AddComponent<EnemyFootIK>().footOffset = 0.08f;
        // The Animator is fetched, not added, so EnemyFootIK is expected to bring one.
        Animator animator = enemy.GetComponent<Animator>();

        Host.Step(0.02f);
        // While the floor is untagged the left foot goal stays at the body height 0.4, not on the
        // floor.
        Assert.Equal(0.4f, animator.GetIKPosition(AvatarIKGoal.LeftFoot).y, 4);

        floor.tag = "Ground";
        Host.Step(0.02f);
        foreach (AvatarIKGoal foot in new[] { AvatarIKGoal.LeftFoot, AvatarIKGoal.RightFoot })
        {
            Vector3 placed = animator.GetIKPosition(foot);
            // 0.08 is the floor top at 0 plus footOffset 0.08, directly under the body at x 1, z
            // 2.
            Assert.True(placed == new Vector3(1f, 0.08f, 2f), placed.ToString());
            Assert.Equal(1f, animator.GetIKPositionWeight(foot));
        }

        // Walking on, the next frame's goals are under the new position, not last frame's spot.
        enemy.transform.position = new Vector3(3f, 0f, 4f);
        Host.Step(0.02f);
        foreach (AvatarIKGoal foot in new[] { AvatarIKGoal.LeftFoot, AvatarIKGoal.RightFoot })
        {
            Vector3 placed = animator.GetIKPosition(foot);
            Assert.True(placed == new Vector3(3f, 0.08f, 4f), placed.ToString());
        }
    }

    [Fact]
    public void HeadLooksAtThePlayerOnceChasing()
    {
        Transform player = EnemyAITests.Player(3f, 8f);
        EnemyAI ai = EnemyAITests.Enemy(player);
        EnemyLookIK look = ai.gameObject.AddComponent<EnemyLookIK>();
        look.enableRandomHeadTurns = false;
        look.maxLookWeight = 0.8f;
        Animator animator = ai.GetComponent<Animator>();
        ai.gameObject.SetActive(true);

        // At 0.4 s the 0.5 s detection has not filled, so the enemy still idles and the look
        // weight is zero.
        Host.Run(0.4f);
        Assert.Equal(EnemyAI.EnemyState.Idle, ai.CurrentState);
        Assert.Equal(0f, animator.lookAtWeight);

        Host.Run(0.8f);
        Assert.Equal(EnemyAI.EnemyState.Chase, ai.CurrentState);
        // Chasing, the weight reaches maxLookWeight 0.8, and the target lies within 0.5 m of a
        // point 1.5 m above the player's feet.
        Assert.Equal(0.8f, animator.lookAtWeight, 4);
        Assert.True(Vector3.Distance(player.position + Vector3.up * 1.5f, animator.lookAtPosition) < 0.5f);
    }
}
