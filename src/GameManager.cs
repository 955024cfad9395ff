/*
 * Makes sure an ObjectiveSequenceManager and a GameFlowManager exist when this component wakes,
 * adding any that are missing to a shared object named _GameManagers.
 */
using UnityEngine;

public class GameManager : MonoBehaviour
{
    void Awake()
    {
        EnsureManager<ObjectiveSequenceManager>();
        EnsureManager<GameFlowManager>();
    }

    static void EnsureManager<T>() where T : MonoBehaviour
    {
        // FindObjectOfType only searches active objects, so an inactive existing manager does not
        // count and a second one is added.
        if (Object.FindObjectOfType<T>() != null)
        {
            return;
        }

        // Reused when present, so both managers end up on the same object.
        GameObject root = GameObject.Find("_GameManagers");
        if (root == null)
        {
            root = new GameObject("_GameManagers");
        }

        root.AddComponent<T>();
    }
}
