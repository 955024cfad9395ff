using System.Collections.Generic;
using UnityEngine;

public class RandomItemSpawner : MonoBehaviour
{
    [Header("Spawner Settings")]
    [Tooltip("If TRUE: Spawns EVERY item in the list at one of its calculated spawn points.\nIf FALSE: Only picks ONE item from the list total.")]
    public bool spawnEveryItemInList = true;

    [Header("Items to Spawn")]
    public ItemData[] items;

    // Automatically hides all assigned Scene GameObjects (items and their spawn locations)
    // so they do not take up space or mess up the scene view when starting the project.
    // They are shown dynamically only when teleported/spawned by this script at runtime.
    void Awake()
    {
        // Runs before Start so scene-placed items stay hidden until SpawnItems puts them in place.
        if (items == null) return;

        foreach (var data in items)
        {
            if (data != null && data.item != null)
            {
                // Check if it is an actual instance/GameObject in the scene vs a Prefab asset file
                // If it's a scene instance, we disable it at Awake so it remains completely invisible at Start!
                if (data.item.scene.IsValid()) 
                {
                    data.item.SetActive(false);
                }
            }
        }
    }

    void Start()
    {
        SpawnItems();
    }

    void SpawnItems()
    {
        if (items == null || items.Length == 0)
        {
            Debug.LogWarning("[RandomItemSpawner] No items assigned!");
            return;
        }

        if (spawnEveryItemInList)
        {
            // Loop through and spawn EVERY item in the list
            foreach (var item in items)
            {
                ProcessAndSpawnItem(item);
            }
        }
        else
        {
            // Pick only 1 random item from the list
            int itemIndex = Random.Range(0, items.Length);
            ProcessAndSpawnItem(items[itemIndex]);
        }
    }

    // This helper function handles the weighted chance math and spawning for a single item
    void ProcessAndSpawnItem(ItemData chosenItem)
    {
        // A null ItemData entry would throw here; empty entries only log a warning.
        if (chosenItem.item == null || chosenItem.spawnLocations == null || chosenItem.spawnLocations.Length == 0)
        {
            Debug.LogWarning("[RandomItemSpawner] An item is missing its GameObject or has no spawn locations defined!");
            return;
        }

        // Step A: Calculate total weight sum of all assigned spawn points for THIS item
        float totalWeight = 0f;
        // Points with no transform add no weight, so they can never be chosen.
        foreach (var sp in chosenItem.spawnLocations)
        {
            if (sp.spawnPoint != null)
            {
                totalWeight += sp.spawnChance;
            }
        }

        if (totalWeight <= 0f)
        {
            Debug.LogWarning("[RandomItemSpawner] Total spawn chance for " + chosenItem.item.name + " is 0. It will not spawn!");
            return;
        }

        // Step B: Pick a random value between 0 and the total weight sum
        float randomPickValue = Random.Range(0f, totalWeight);

        // Step C: Iterate through the list to find which spawn point segment was hit
        Transform chosenSpawn = null;
        Transform lastWeightedSpawn = null;
        foreach (var sp in chosenItem.spawnLocations)
        {
            if (sp.spawnPoint == null) continue;
            if (sp.spawnChance > 0f) lastWeightedSpawn = sp.spawnPoint;

            randomPickValue -= sp.spawnChance;
            // Using <= lets a pick of exactly 0 choose the first point with weight.
            if (randomPickValue <= 0f)
            {
                chosenSpawn = sp.spawnPoint;
                break;
            }
        }

        // Safety fallback in case of floating point rounding errors: the last point with a
        // transform and weight, which the positive total weight guarantees.
        if (chosenSpawn == null)
        {
            chosenSpawn = lastWeightedSpawn;
        }

        // Calculate Rotation
        Quaternion finalRotation;
        if (chosenItem.possibleRotations != null && chosenItem.possibleRotations.Length > 0)
        {
            int rotIndex = Random.Range(0, chosenItem.possibleRotations.Length);
            finalRotation = Quaternion.Euler(chosenItem.possibleRotations[rotIndex]);
        }
        else
        {
            // The last chosen point's own rotation is used when no rotations are listed.
            finalRotation = chosenSpawn.rotation;
        }

        // Move the specific item to the spawner position
        if (chosenItem.item.scene.IsValid())
        {
            // Make the item a child of the spawn point so it stays attached to it.
            chosenItem.item.transform.SetParent(chosenSpawn);
            chosenItem.item.transform.SetPositionAndRotation(chosenSpawn.position, finalRotation);
            chosenItem.item.SetActive(true);
        }
        else
        {
            // Prefabs are cloned under the spawn point; the asset itself is never changed.
            GameObject.Instantiate(chosenItem.item, chosenSpawn.position, finalRotation, chosenSpawn).SetActive(true);
        }
    }

    // Class to hold individual spawn points with their own percentage chance
    [System.Serializable]
    public class SpawnPointData
    {
        [Tooltip("The actual transform in the scene where this item can spawn.")]
        public Transform spawnPoint;
        
        [Tooltip("The weight/probability of choosing this point. 100 = high chance, 10 = low chance, 0 = will never spawn here.")]
        [Range(0f, 100f)]
        public float spawnChance = 100f;
    }

    // Class to hold item prefabs/scene objects and their lists of possible spawn points
    [System.Serializable]
    public class ItemData
    {
        [Tooltip("The item to place. Can be a GameObject in the scene (moved) or a Prefab (cloned).")]
        public GameObject item;

        [Tooltip("List of possible spawn points and their individual spawn chances.")]
        public SpawnPointData[] spawnLocations;

        [Tooltip("Possible rotation angles (X,Y,Z). If empty, uses the spawn point's rotation.")]
        public Vector3[] possibleRotations;
    }
}
