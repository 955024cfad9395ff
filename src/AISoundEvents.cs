/*
 * Relays each emitted sound's position, radius, priority and optional source to all OnSoundEmitted
 * subscribers, and does nothing when there are none.
 */
using UnityEngine;

public static class AISoundEvents
{
    public static event System.Action<Vector3, float, int, GameObject> OnSoundEmitted;

    public static void EmitSound(Vector3 position, float radius, int priority = 1, GameObject source = null)
    {
        OnSoundEmitted?.Invoke(position, radius, priority, source);
    }
}
