// Stand-in for the Unity engine (not the engine): time, input, cursor, logging, attributes, and the
// camera, audio and animator components. It renders nothing, plays no sound and evaluates no
// animation clip: components keep what scripts set, so scripts and tests read it back.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static float time { get; internal set; }
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; internal set; }
    }

    public enum KeyCode
    {
        None,
        E,
        Space,
        LeftShift,
        Escape
    }

    public static class Input
    {
        public static bool GetKeyDown(KeyCode key) => Host.keysDown.Contains(key);

        /// <summary>
        /// Returns the set value at once, and 0 for an unknown axis. Unity smooths keyboard axes
        /// over time and throws for an axis that is not set up.
        /// </summary>
        public static float GetAxis(string axisName) => Host.axes.TryGetValue(axisName, out float v) ? v : 0f;
    }

    public enum CursorLockMode
    {
        None,
        Locked,
        Confined
    }

    public static class Cursor
    {
        public static CursorLockMode lockState { get; set; }
        public static bool visible { get; set; } = true;
    }

    public static class Application
    {
        public static void Quit()
        {
            // Only raises the flag and logs; nothing shuts down, unlike a built Unity player,
            // which closes.
            Host.QuitRequested = true;
            Debug.Log("Application.Quit()");
        }
    }

    public static class Debug
    {
        public static void Log(object message) => System.Console.WriteLine(message);
        public static void Log(object message, Object context) => Log(message);
        public static void LogWarning(object message) => System.Console.WriteLine("Warning: " + message);
        public static void LogWarning(object message, Object context) => LogWarning(message);
    }

    public static class Gizmos
    {
        public static Color color { get; set; }
        public static void DrawSphere(Vector3 center, float radius) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
        public static void DrawLine(Vector3 from, Vector3 to) { }
    }

    [System.AttributeUsage(System.AttributeTargets.Field, AllowMultiple = true)]
    public class HeaderAttribute : System.Attribute
    {
        public HeaderAttribute(string header) { }
    }

    [System.AttributeUsage(System.AttributeTargets.Field)]
    public class TooltipAttribute : System.Attribute
    {
        public TooltipAttribute(string tooltip) { }
    }

    [System.AttributeUsage(System.AttributeTargets.Field)]
    public class RangeAttribute : System.Attribute
    {
        public RangeAttribute(float min, float max) { }
    }

    [System.AttributeUsage(System.AttributeTargets.Field)]
    public class TextAreaAttribute : System.Attribute
    {
    }

    [System.AttributeUsage(System.AttributeTargets.Field)]
    public class SerializeField : System.Attribute
    {
    }

    [System.AttributeUsage(System.AttributeTargets.Field)]
    public class HideInInspector : System.Attribute
    {
    }

    [System.AttributeUsage(System.AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public class RequireComponent : System.Attribute
    {
        internal readonly System.Type required;

        public RequireComponent(System.Type requiredComponent)
        {
            required = requiredComponent;
        }
    }

    public class Camera : Behaviour
    {
    }

    public class Texture2D : Object
    {
    }

    public class AudioClip : Object
    {
    }

    // isPlaying stays true after Play or PlayOneShot until Stop; every clip played is kept in Host.PlayedClips.
    public class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public bool loop { get; set; }
        /// <summary>
        /// Unlike Unity, where isPlaying turns false when a non-looping clip ends, it stays true
        /// here until Stop.
        /// </summary>
        public bool isPlaying { get; private set; }

        public void Play()
        {
            isPlaying = true;
            Host.PlayedClips.Add(clip);
        }

        public void Stop() => isPlaying = false;

        public void PlayOneShot(AudioClip oneShot, float volumeScale = 1f)
        {
            isPlaying = true;
            Host.PlayedClips.Add(oneShot);
        }

        public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume = 1f) => Host.PlayedClips.Add(clip);
    }

    public class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
    }

    public enum AvatarIKGoal
    {
        LeftFoot,
        RightFoot,
        LeftHand,
        RightHand
    }

    // With no controller no named state is ever entered.
    public struct AnimatorStateInfo
    {
        public float normalizedTime => 0f;
        public bool IsName(string name) => false;
    }

    public class Animator : Behaviour
    {
        Dictionary<string, bool> bools = new Dictionary<string, bool>();
        Dictionary<string, float> floats = new Dictionary<string, float>();
        Dictionary<AvatarIKGoal, Vector3> ikPositions = new Dictionary<AvatarIKGoal, Vector3>();
        Dictionary<AvatarIKGoal, Quaternion> ikRotations = new Dictionary<AvatarIKGoal, Quaternion>();
        Dictionary<AvatarIKGoal, float> ikPositionWeights = new Dictionary<AvatarIKGoal, float>();
        Dictionary<AvatarIKGoal, float> ikRotationWeights = new Dictionary<AvatarIKGoal, float>();

        public bool applyRootMotion { get; set; }

        /// <summary>Stand-in getters for what SetLookAtPosition and SetLookAtWeight set.</summary>
        public Vector3 lookAtPosition { get; private set; }
        public float lookAtWeight { get; private set; }

        public void SetBool(string name, bool value) => bools[name] = value;
        public bool GetBool(string name) => bools.TryGetValue(name, out bool v) && v;
        /// <summary>
        /// The trigger stays set until SetBool clears it; in Unity, a transition that uses a
        /// trigger resets it.
        /// </summary>
        public void SetTrigger(string name) => bools[name] = true;
        public void SetFloat(string name, float value) => floats[name] = value;
        public float GetFloat(string name) => floats.TryGetValue(name, out float v) ? v : 0f;

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => default;
        public bool IsInTransition(int layerIndex) => false;

        public void SetIKPositionWeight(AvatarIKGoal goal, float value) => ikPositionWeights[goal] = value;
        public void SetIKRotationWeight(AvatarIKGoal goal, float value) => ikRotationWeights[goal] = value;
        public float GetIKPositionWeight(AvatarIKGoal goal) => ikPositionWeights.TryGetValue(goal, out float v) ? v : 0f;
        public void SetIKPosition(AvatarIKGoal goal, Vector3 goalPosition) => ikPositions[goal] = goalPosition;
        public void SetIKRotation(AvatarIKGoal goal, Quaternion goalRotation) => ikRotations[goal] = goalRotation;
        public Vector3 GetIKPosition(AvatarIKGoal goal) => ikPositions.TryGetValue(goal, out Vector3 v) ? v : transform.position;
        public Quaternion GetIKRotation(AvatarIKGoal goal) => ikRotations.TryGetValue(goal, out Quaternion q) ? q : transform.rotation;

        internal void ClearIKGoals()
        {
            ikPositions.Clear();
            ikRotations.Clear();
        }

        public void SetLookAtWeight(float weight, float bodyWeight, float headWeight, float eyesWeight, float clampWeight)
            => lookAtWeight = weight;

        public void SetLookAtPosition(Vector3 position) => lookAtPosition = position;

        internal override Component CloneFor(GameObject owner)
        {
            Animator a = (Animator)base.CloneFor(owner);
            a.bools = new Dictionary<string, bool>(bools);
            a.floats = new Dictionary<string, float>(floats);
            a.ikPositions = new Dictionary<AvatarIKGoal, Vector3>();
            a.ikRotations = new Dictionary<AvatarIKGoal, Quaternion>();
            a.ikPositionWeights = new Dictionary<AvatarIKGoal, float>();
            a.ikRotationWeights = new Dictionary<AvatarIKGoal, float>();
            return a;
        }
    }
}
