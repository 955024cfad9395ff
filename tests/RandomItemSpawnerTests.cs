/*
 * Exercises RandomItemSpawner through its ItemData and SpawnPointData lists. Point builds a spawn
 * point at height 1 with a chance weight, and Spawn sets one item on an inactive spawner before
 * activating it. The first test reseeds Unity's random generator twenty times to see which points
 * a scene object ends up under. The second test checks that a prefab is cloned rather than moved.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

// Job 17: RandomItemSpawner.
public class RandomItemSpawnerTests : TestBase
{
    static RandomItemSpawner.SpawnPointData Point(string name, float x, float chance)
    {
        Transform point = new GameObject(name).transform;
        point.position = new Vector3(x, 1f, 0f);
        return new RandomItemSpawner.SpawnPointData { spawnPoint = point, spawnChance = chance };
    }

    static void Spawn(GameObject item, params RandomItemSpawner.SpawnPointData[] points)
    {
        GameObject spawner = Inactive("Spawner");
        spawner.AddComponent<RandomItemSpawner>().items = new[]
        {
            new RandomItemSpawner.ItemData { item = item, spawnLocations = points },
        };
        spawner.SetActive(true);
    }

    [Fact]
    public void SceneItemIsHiddenThenPlacedAtAWeightedPoint()
    {
        HashSet<string> chosen = new HashSet<string>();
        for (int seed = 0; seed < 20; seed++)
        {
            // Each seed starts from a reset host, so keys and points from earlier rounds do not
            // remain.
            Host.Reset();
            Random.InitState(seed);
            GameObject key = new GameObject("Key");
            // Across all twenty seeds the zero-chance point must never be picked, while each of
            // the two 50-weight points must be picked at least once. The key is already hidden
            // before the first step.
            Spawn(key, Point("Never", 0f, 0f), Point("Shelf", 2f, 50f), Point("Table", 4f, 50f));
            Assert.False(key.activeSelf);

            Host.Step(0.02f);
            Transform at = key.transform.parent;
            Assert.True(key.activeSelf);
            Assert.True(key.transform.position == at.position);
            chosen.Add(at.name);
        }
        Assert.Equal(new[] { "Shelf", "Table" }, chosen.OrderBy(name => name));
    }

    [Fact]
    public void PrefabIsClonedUnderThePointAndLeftUntouched()
    {
        GameObject coin = Host.Prefab("Coin");
        RandomItemSpawner.SpawnPointData point = Point("Shelf", 2f, 100f);
        Spawn(coin, point);

        Host.Step(0.02f);
        Transform clone = point.spawnPoint.GetChild(0);
        Assert.Equal("Coin(Clone)", clone.name);
        Assert.True(clone.gameObject.activeInHierarchy);
        Assert.True(clone.position == point.spawnPoint.position);
        Assert.True(coin.activeSelf);
        Assert.Null(coin.transform.parent);
        Assert.True(coin.transform.position == Vector3.zero);
    }
}
