/*
 * Gives a caller patrol targets and wait times. GetNextPoint advances a stored index either in
 * order or at random, and in random mode with two or more points it never repeats the previous
 * point.
 */
using UnityEngine;

public class EnemyPatrol : MonoBehaviour
{
    [Header("Patrol Settings")]
    [Tooltip("Drag empty GameObjects here to mark patrol points")]
    public Transform[] patrolPoints;
    
    [Tooltip("How long the enemy waits at each patrol point")]
    public float waitTimeAtPoint = 2f;

    [Tooltip("If true, picks random points. If false, goes in order.")]
    public bool randomPatrol = false;

    [Header("Patrol Randomness")]
    [Tooltip("Random +/- seconds applied on top of waitTimeAtPoint so the enemy doesn't wait an identical, predictable amount at every point")]
    public float waitTimeVariance = 1f;

    /// <summary>
    /// Starts at -1 so the first sequential call lands on index 0.
    /// </summary>
    private int currentIndex = -1;

    public Transform GetNextPoint()
    {
        if (patrolPoints == null || patrolPoints.Length == 0) return null;

        if (randomPatrol)
        {
            if (patrolPoints.Length == 1)
            {
                currentIndex = 0;
            }
            else
            {
                int newIndex;
                do
                {
                    // Retries until the index differs from the last one. With exactly two points
                    // this alternates between them.
                    newIndex = Random.Range(0, patrolPoints.Length);
                } while (newIndex == currentIndex);

                currentIndex = newIndex;
            }
        }
        else
        {
            // With 3 points the index runs -1→0→1→2→0.
            currentIndex = (currentIndex + 1) % patrolPoints.Length;
        }

        return patrolPoints[currentIndex];
    }

    public float GetWaitTime()
    {
        // With wait 2 and variance 1 the result lies between 1 and 3 s. The 0.1 floor keeps it
        // positive when the variance exceeds the base wait.
        return Mathf.Max(0.1f, waitTimeAtPoint + Random.Range(-waitTimeVariance, waitTimeVariance));
    }

    void OnDrawGizmosSelected()
    {
        if (patrolPoints == null) return;

        Gizmos.color = Color.green;
        foreach (Transform point in patrolPoints)
        {
            if (point != null)
            {
                Gizmos.DrawSphere(point.position, 0.3f);
            }
        }
    }
}
