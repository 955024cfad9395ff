using UnityEngine;

/// <summary>
/// Very simple, runtime-only IK script to keep enemy feet planted on the ground.
/// Attach this to the same GameObject as the Animator component.
/// </summary>
[RequireComponent(typeof(Animator))]
public class EnemyFootIK : MonoBehaviour
{
    [Header("Foot Placement Settings")]
    [Tooltip("The tag assigned to your floor/ground objects")]
    public string groundTag = "Ground";
    
    [Tooltip("Height offset so the foot doesn't clip into the floor (adjust based on shoe size)")]
    public float footOffset = 0.05f; 

    [Tooltip("How far above the foot to start the raycast")]
    public float raycastOriginHeight = 1.0f; 

    [Tooltip("How far down to look for the ground")]
    public float raycastDistance = 2.0f; 

    [Header("IK Smoothing")]
    public bool enableRotationAlignment = true;
    [Range(0f, 1f)] public float rightFootWeight = 1.0f;
    [Range(0f, 1f)] public float leftFootWeight = 1.0f;

    private Animator anim;

    private void Start()
    {
        anim = GetComponent<Animator>();
    }

    /// <summary>
    /// Runs natively during the Animator evaluation step.
    /// </summary>
    private void OnAnimatorIK(int layerIndex)
    {
        // Before Start has cached the Animator, no IK goals are touched.
        if (anim == null) return;
        
        // 1. Process Right Foot
        anim.SetIKPositionWeight(AvatarIKGoal.RightFoot, rightFootWeight);
        // Rotation shares the position weight, so a weight of 0 switches off both for that foot.
        anim.SetIKRotationWeight(AvatarIKGoal.RightFoot, rightFootWeight);
        SnapFootToGround(AvatarIKGoal.RightFoot);

        // 2. Process Left Foot
        anim.SetIKPositionWeight(AvatarIKGoal.LeftFoot, leftFootWeight);
        anim.SetIKRotationWeight(AvatarIKGoal.LeftFoot, leftFootWeight);
        SnapFootToGround(AvatarIKGoal.LeftFoot);
    }

    /// <summary>
    /// Raycasts down from the animated foot, and if it hits the correct
    /// ground tag, overrides the animator's foot position to perfectly match the dirt.
    /// </summary>
    private void SnapFootToGround(AvatarIKGoal foot)
    {
        // 1. Get the exact location the animation currently wants the foot to be at
        Vector3 animatedFootPos = anim.GetIKPosition(foot);
        
        // 2. Start a ray high above the animated foot, pointing straight down
        Ray ray = new Ray(animatedFootPos + Vector3.up * raycastOriginHeight, Vector3.down);

        // Only the nearest hit is tested, so any untagged collider in the way leaves the foot at
        // its animated spot. With origin 1.0 and distance 2.0, ground up to 1.0 below the animated
        // foot is found.
        if (Physics.Raycast(ray, out RaycastHit hit, raycastDistance))
        {
            if (hit.collider.CompareTag(groundTag))
            {
                // 3. Snap position
                Vector3 snappedFootPos = animatedFootPos;
                // Only height is replaced; x and z stay where the animation put the foot, so
                // stride length is unchanged.
                snappedFootPos.y = hit.point.y + footOffset;
                anim.SetIKPosition(foot, snappedFootPos);

                // 4. Snap rotation (aligns the foot flat with the slope of the terrain)
                if (enableRotationAlignment)
                {
                    Quaternion animatedFootRot = anim.GetIKRotation(foot);
                    // Multiplying on the left tilts the animated rotation in world space by the
                    // slope. Flat ground gives a normal of Vector3.up, so the rotation stays as
                    // animated.
                    Quaternion terrainAlignedRot = Quaternion.FromToRotation(Vector3.up, hit.normal) * animatedFootRot;
                    anim.SetIKRotation(foot, terrainAlignedRot);
                }
            }
        }
    }
}
