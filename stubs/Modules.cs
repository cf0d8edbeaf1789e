// Stand-in for Unity's modules (physics, navigation, animation, audio, particles, camera, UI, saving),
// written for this project: Unity can't be had here. Nothing is drawn and no sound is played.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using UnityEngine.AI;
using N = System.Numerics;

namespace UnityEngine
{
    public struct Bounds
    {
        public Vector3 center, extents;

        internal float SqrDistance(Vector3 point) =>
            N.Vector3.Max(N.Vector3.Abs((point - center).Numerics) - extents.Numerics, N.Vector3.Zero).LengthSquared();

        internal bool IntersectRay(Vector3 origin, Vector3 direction, out float distance) {
            N.Vector3 inverse = N.Vector3.One / direction.Numerics;
            N.Vector3 a = ((center - extents).Numerics - origin.Numerics) * inverse;
            N.Vector3 b = ((center + extents).Numerics - origin.Numerics) * inverse;
            N.Vector3 near = N.Vector3.Min(a, b), far = N.Vector3.Max(a, b);
            // A ray that starts inside a box gets distance 0 and counts as a hit here; Unity's
            // raycast does not detect a collider that contains its origin.
            distance = MathF.Max(MathF.Max(near.X, near.Y), MathF.Max(near.Z, 0));
            return distance <= MathF.Min(far.X, MathF.Min(far.Y, far.Z));
        }
    }

    public abstract class Collider : Component
    {
        public abstract Bounds bounds { get; }
    }

    // Axis-aligned about its transform's position; rotation and scale are left out.
    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = new Vector3(1, 1, 1);
        public override Bounds bounds => new Bounds { center = transform.position + center, extents = size * 0.5f };
    }

    public struct LayerMask
    {
        public int value;
        public static implicit operator int(LayerMask mask) => mask.value;
        public static implicit operator LayerMask(int value) => new LayerMask { value = value };
    }

    public struct RaycastHit
    {
        public Vector3 point;
    }

    public static class Physics
    {
        static IEnumerable<Collider> InLayers(int layerMask) =>
            Object.FindObjectsOfType<Collider>().Where(c => (layerMask & 1 << c.gameObject.layer) != 0);

        public static int OverlapSphereNonAlloc(Vector3 position, float radius, Collider[] results, int layerMask) {
            int count = 0;
            foreach (Collider collider in InLayers(layerMask)) {
                if (count < results.Length && collider.bounds.SqrDistance(position) <= radius * radius)
                    results[count++] = collider;
            }
            return count;
        }

        public static bool CheckSphere(Vector3 position, float radius, int layerMask) =>
            InLayers(layerMask).Any(c => c.bounds.SqrDistance(position) <= radius * radius);

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask) {
            hitInfo = default;
            bool isHit = false;
            direction = direction.normalized;
            foreach (Collider collider in InLayers(layerMask)) {
                if (collider.bounds.IntersectRay(origin, direction, out float distance) && distance <= maxDistance) {
                    maxDistance = distance;
                    hitInfo.point = origin + direction * distance;
                    isHit = true;
                }
            }
            return isHit;
        }
    }

    public struct AnimatorStateInfo
    {
        public float normalizedTime;
    }

    // Every clip lasts 1 s and loops: a trigger starts its clip at time 0.
    public class Animator : Component
    {
        readonly Dictionary<string, bool> _bools = new();
        float _normalizedTime;

        public void SetTrigger(string name) => _normalizedTime = 0;

        public void SetBool(string name, bool value) => _bools[name] = value;
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => new AnimatorStateInfo { normalizedTime = _normalizedTime };
        /// <summary>
        /// Always false here; Unity's animator reports true while it blends between states.
        /// </summary>
        public bool IsInTransition(int layerIndex) => false;
        internal override void Tick() => _normalizedTime += Time.deltaTime;
    }

    public class Camera : Component
    {
        public static Camera main => Object.FindObjectsOfType<Camera>().FirstOrDefault(c => c.gameObject.tag == "MainCamera");
    }

    public class AudioClip : Object
    {
        public float length { get; private set; }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name, length = (float)lengthSamples / frequency };
    }

    public class AudioSource : Component
    {
        public AudioClip clip;
        public float volume = 1;
        public bool isPlaying { get; private set; }
        /// <summary>
        /// isPlaying stays true until Stop, however long the clip; in Unity it turns false when a
        /// clip that does not loop ends.
        /// </summary>
        public void Play() => isPlaying = clip != null;
        public void Stop() => isPlaying = false;
    }

    public static class AudioListener
    {
        public static bool pause;
    }

    public class ParticleSystem : Component
    {
        public bool isPlaying { get; private set; }
        public void Play(bool withChildren = true) => isPlaying = true;
        public void Clear(bool withChildren = true) { }

        // As with the stop action Callback: the behaviours on this object get OnParticleSystemStopped.
        public void Stop() {
            isPlaying = false;
            foreach (Component component in gameObject.components.ToArray())
                component.Send("OnParticleSystemStopped");
        }
    }

    public class ScriptableObject : Object { }

    public class Texture2D : Object { }

    public static class JsonUtility
    {
        /// <summary>
        /// System.Text.Json writes public fields and public properties but skips private
        /// [SerializeField] fields; Unity's JsonUtility writes serialized fields and no properties.
        /// </summary>
        public static string ToJson(object obj, bool prettyPrint) =>
            JsonSerializer.Serialize(obj, obj.GetType(), new JsonSerializerOptions { IncludeFields = true, WriteIndented = prettyPrint });

        public static T FromJson<T>(string json) => JsonSerializer.Deserialize<T>(json, new JsonSerializerOptions { IncludeFields = true });
    }

    // Kept in memory for the life of the process.
    public static class PlayerPrefs
    {
        static readonly Dictionary<string, string> _values = new();
        public static void SetString(string key, string value) => _values[key] = value;
        public static string GetString(string key) => _values.TryGetValue(key, out string value) ? value : "";
        public static bool HasKey(string key) => _values.ContainsKey(key);
        public static void DeleteAll() => _values.Clear();
    }
}

namespace UnityEngine.AI
{
    public struct NavMeshHit
    {
        public Vector3 position;
    }

    // The ground plane y = 0 is the NavMesh everywhere.
    public static class NavMesh
    {
        public const int AllAreas = -1;

        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask) {
            hit = new NavMeshHit { position = new Vector3(sourcePosition.x, 0, sourcePosition.z) };
            return MathF.Abs(sourcePosition.y) <= maxDistance;
        }
    }

    // Walks in a straight line to its destination and stops exactly on it.
    public class NavMeshAgent : Component
    {
        public float speed = 3.5f;
        /// <summary>
        /// Never read here: the agent walks right onto its destination and never turns its
        /// transform. Unity's agent stops within this distance and by default turns to face where
        /// it moves.
        /// </summary>
        public float stoppingDistance;
        public bool isStopped;
        Vector3 _destination;
        bool _hasPath;

        public bool pathPending => false;
        public float remainingDistance => _hasPath ? (_destination - transform.position).magnitude : 0;
        public Vector3 velocity { get; private set; }

        public bool SetDestination(Vector3 target) {
            NavMesh.SamplePosition(target, out NavMeshHit hit, float.MaxValue, NavMesh.AllAreas);
            _destination = hit.position;
            _hasPath = true;
            return true;
        }

        public bool Warp(Vector3 newPosition) {
            transform.position = newPosition;
            _hasPath = false;
            return true;
        }

        internal override void Tick() {
            velocity = Vector3.zero;
            if (!_hasPath || isStopped)
                return;
            Vector3 next = Vector3.MoveTowards(transform.position, _destination, speed * Time.deltaTime);
            velocity = (next - transform.position) * (1 / Time.deltaTime);
            transform.position = next;
            _hasPath = remainingDistance > 0;
        }
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        UnityAction _calls;
        public void AddListener(UnityAction call) => _calls += call;
        public void RemoveAllListeners() => _calls = null;
        public void Invoke() => _calls?.Invoke();
    }
}

namespace UnityEngine.UI
{
    public class Image : Component
    {
        /// <summary>
        /// Any value is kept here; Unity's Image clamps fillAmount to 0..1.
        /// </summary>
        public float fillAmount = 1;
    }

    public class Button : Component
    {
        public Events.UnityEvent onClick { get; } = new();
    }
}

namespace UnityEngine.VFX
{
    // A renderer's effect: nothing is drawn here.
    public class VisualEffect : Component
    {
        public void Reinit() { }
        public void Play() { }
    }
}
