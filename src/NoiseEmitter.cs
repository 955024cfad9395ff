using UnityEngine;

/// <summary>
/// Makes a noise at this object's position: enemies hear it through AISoundEvents, and robbers in
/// range are told directly.
/// </summary>
public class NoiseEmitter : MonoBehaviour
{
    [Header("Noise")]
    [Tooltip("How far this noise travels")]
    public float radius = 15f;

    [Tooltip("Priority sent to AISoundEvents; EnemyHearing reacts from 2 by default")]
    public int priority = 2;

    public void EmitNoise()
    {
        AISoundEvents.EmitSound(transform.position, radius, priority, gameObject);

        // RobberAI does not listen to AISoundEvents, so it gets the noise through its own hook.
        foreach (RobberAI robber in FindObjectsOfType<RobberAI>())
        {
            if (Vector3.Distance(robber.transform.position, transform.position) <= radius)
            {
                robber.OnNoiseHeard(transform.position);
            }
        }
    }
}
