/*
 * Checks that GameManager leaves exactly one ObjectiveSequenceManager and one GameFlowManager.
 * When the scene has none, it adds both to a shared object named _GameManagers and they become the
 * singletons. When a GameFlowManager already exists, that one is kept and no second is added.
 */
using UnityEngine;
using Xunit;

public class GameManagerTests : TestBase
{
    [Fact]
    public void AddsBothManagersToSharedObjectWhenSceneHasNone()
    {
        new GameObject("Game").AddComponent<GameManager>();

        GameObject root = GameObject.Find("_GameManagers");
        Assert.NotNull(root);
        Assert.Same(root.GetComponent<ObjectiveSequenceManager>(), ObjectiveSequenceManager.Instance);
        Assert.Same(root.GetComponent<GameFlowManager>(), GameFlowManager.Instance);
        Assert.Single(Object.FindObjectsOfType<ObjectiveSequenceManager>());
        Assert.Single(Object.FindObjectsOfType<GameFlowManager>());
    }

    [Fact]
    public void ReusesAnExistingManager()
    {
        GameFlowManager existing = new GameObject("Flow").AddComponent<GameFlowManager>();

        new GameObject("Game").AddComponent<GameManager>();

        Assert.Same(existing, Object.FindObjectOfType<GameFlowManager>());
        Assert.Single(Object.FindObjectsOfType<GameFlowManager>());
        // _GameManagers is still created, since Find's result is used without a null check, but it
        // holds no GameFlowManager of its own.
        Assert.Null(GameObject.Find("_GameManagers").GetComponent<GameFlowManager>());
    }
}
