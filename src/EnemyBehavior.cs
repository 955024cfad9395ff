/*
 * Base for components that react to EnemyAI state changes. Each hook does nothing unless it is
 * overridden.
 */
using UnityEngine;

public abstract class EnemyBehavior : MonoBehaviour
{
    public virtual void OnStateEnter(EnemyAI.EnemyState state) { }
    public virtual void OnStateUpdate(EnemyAI.EnemyState state) { }
    public virtual void OnStateExit(EnemyAI.EnemyState state) { }
}
