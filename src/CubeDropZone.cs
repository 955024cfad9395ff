/*
 * Counts distinct tracked cubes entering this trigger; a per-cube flag means a cube that leaves
 * and re-enters is counted only once.
 */
using UnityEngine;

public class CubeDropZone : MonoBehaviour
{
    public GameObject[] trackedCubes;
    [HideInInspector] public int cubesPlacedCount = 0;

    private bool[] placed;

    void Start()
    {
        // Sized here, so it must run before any trigger event reaches OnTriggerEnter.
        placed = new bool[trackedCubes.Length];
    }

    void OnTriggerEnter(Collider other)
    {
        for (int i = 0; i < trackedCubes.Length; i++)
        {
            if (trackedCubes[i] == other.gameObject && !placed[i])
            {
                placed[i] = true;
                cubesPlacedCount++;
            }
        }
    }
}
