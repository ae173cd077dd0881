/*
 * Stand-in for the Unity engine (not the engine itself): the built-in components the scripts use.
 * There is no renderer: cameras map between world and screen as an orthographic camera does,
 * meshes and materials hold their data, and the animator has no controller asset. Its host-side
 * state behaviours stand for the controller's states: a change of a bool or a trigger enters a new
 * state, which plays for stateLength seconds.
 */
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public float orthographicSize = 5f;
        public bool orthographic = true;
        public static Camera main
        {
            get
            {
                foreach (Camera c in FindObjectsOfType<Camera>()) if (c.isActiveAndEnabled && c.CompareTag("MainCamera")) return c;
                return null;
            }
        }
        public int pixelWidth => Screen.width;
        public int pixelHeight => Screen.height;
        public float aspect => (float)pixelWidth / pixelHeight;
        float pixelsPerUnit => pixelHeight / (2f * orthographicSize);
        public Vector3 WorldToScreenPoint(Vector3 world)
        {
            Vector3 d = world - transform.position;
            // The camera's rotation and the orthographic flag are ignored, so points always map as
            // for an unrotated orthographic camera looking along +z, unlike Unity, which applies
            // the camera's rotation and projection.
            return new Vector3(d.x * pixelsPerUnit + pixelWidth / 2f, d.y * pixelsPerUnit + pixelHeight / 2f, d.z);
        }
        public Vector3 ScreenToWorldPoint(Vector3 screen)
        {
            Vector3 p = transform.position;
            return new Vector3(p.x + (screen.x - pixelWidth / 2f) / pixelsPerUnit, p.y + (screen.y - pixelHeight / 2f) / pixelsPerUnit, p.z + screen.z);
        }
        public Ray ScreenPointToRay(Vector3 screen) => new Ray(ScreenToWorldPoint(new Vector3(screen.x, screen.y, 0)), transform.forward);
    }

    public class Material : Object
    {
        public Color color = Color.white;
        public Material() { }
        public Material(Material source) { color = source.color; name = source.name; }
    }

    public class Mesh : Object
    {
        /// <summary>
        /// These arrays are stored and returned as they are, so writing into a returned array
        /// changes the mesh, unlike Unity, whose getters return copies.
        /// </summary>
        public Vector3[] vertices { get; set; } = new Vector3[0];
        public Vector3[] normals { get; set; } = new Vector3[0];
        public int[] triangles { get; set; } = new int[0];
        public Vector2[] uv { get; set; } = new Vector2[0];
        public Color[] colors { get; set; } = new Color[0];
        public Bounds bounds { get; private set; }
        public void RecalculateBounds()
        {
            if (vertices.Length == 0) { bounds = default; return; }
            Vector3 min = vertices[0], max = vertices[0];
            foreach (Vector3 v in vertices)
            {
                min = new Vector3(Math.Min(min.x, v.x), Math.Min(min.y, v.y), Math.Min(min.z, v.z));
                max = new Vector3(Math.Max(max.x, v.x), Math.Max(max.y, v.y), Math.Max(max.z, v.z));
            }
            bounds = new Bounds((min + max) / 2f, max - min);
        }
    }

    /// <summary>
    /// mesh is the same object as sharedMesh here, unlike Unity, where reading mesh gives the
    /// filter its own copy of a shared mesh.
    /// </summary>
    public class MeshFilter : Component { public Mesh sharedMesh { get; set; } public Mesh mesh { get => sharedMesh; set => sharedMesh = value; } }
    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;
        public Material sharedMaterial { get; set; }
        public int sortingLayerID { get; set; }
        public int sortingOrder { get; set; }
    }
    public class MeshRenderer : Renderer { }

    public class Canvas : Behaviour
    {
        public float scaleFactor = 1f;
        public int sortingOrder;
        /// <summary>There is no layout pass to force; canvases are always current here.</summary>
        public static void ForceUpdateCanvases() { }
    }

    public class CanvasGroup : Behaviour
    {
        public float alpha = 1f;
        public bool interactable = true;
        public bool blocksRaycasts = true;
    }

    public struct AnimatorStateInfo
    {
        public float normalizedTime { get; internal set; }
        public float length { get; internal set; }
        public int fullPathHash { get; internal set; }
    }

    public abstract class StateMachineBehaviour : ScriptableObject
    {
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
    }

    public enum AnimatorUpdateMode { Normal = 0, UnscaledTime = 2 }

    public class Animator : Behaviour
    {
        readonly Dictionary<int, bool> bools = new Dictionary<int, bool>();
        readonly Dictionary<int, float> floats = new Dictionary<int, float>();
        readonly Dictionary<int, float> layerWeights = new Dictionary<int, float>();
        AnimatorStateInfo state;
        bool inState;
        int lastUpdatedFrame = -1;

        /// <summary>Host side: the controller's layer names, "Base Layer" first.</summary>
        public List<string> layers = new List<string> { "Base Layer" };
        /// <summary>Host side: the behaviours on the controller's states.</summary>
        public List<StateMachineBehaviour> behaviours = new List<StateMachineBehaviour>();
        /// <summary>Host side: how long each state plays, in seconds.</summary>
        public float stateLength = 0.25f;
        public AnimatorUpdateMode updateMode = AnimatorUpdateMode.Normal;

        /// <summary>
        /// The hash comes from string.GetHashCode, so its values are not the ones Unity gives for
        /// the same name.
        /// </summary>
        public static int StringToHash(string name) => name.GetHashCode();

        public int GetLayerIndex(string layerName) => layers.IndexOf(layerName);
        public void SetLayerWeight(int layerIndex, float weight) => layerWeights[layerIndex] = weight;
        public float GetLayerWeight(int layerIndex) => layerWeights.TryGetValue(layerIndex, out float w) ? w : layerIndex == 0 ? 1f : 0f;

        public void SetBool(string name, bool value) => SetBool(StringToHash(name), value);
        public void SetBool(int id, bool value)
        {
            bool changed = !bools.TryGetValue(id, out bool old) || old != value;
            bools[id] = value;
            if (changed) EnterState(id);
        }
        public bool GetBool(int id) => bools.TryGetValue(id, out bool v) && v;
        public bool GetBool(string name) => GetBool(StringToHash(name));
        public void SetFloat(string name, float value) => SetFloat(StringToHash(name), value);
        public void SetFloat(int id, float value) => floats[id] = value;
        public float GetFloat(int id) => floats.TryGetValue(id, out float v) ? v : 0f;
        public float GetFloat(string name) => GetFloat(StringToHash(name));
        public void SetTrigger(string name) => EnterState(StringToHash(name));
        public void SetTrigger(int id) => EnterState(id);

        /// <summary>
        /// layerIndex is ignored and every layer reports the one current state, unlike Unity, which
        /// keeps a state per layer.
        /// </summary>
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => state;

        void EnterState(int hash)
        {
            if (inState)
            {
                foreach (StateMachineBehaviour b in behaviours.ToArray()) b.OnStateExit(this, state, 0);
            }
            state = new AnimatorStateInfo { normalizedTime = 0f, length = stateLength, fullPathHash = hash };
            inState = true;
            // Every behaviour in the list gets each event with layer 0, whichever state or layer
            // it would sit on in a controller.
            foreach (StateMachineBehaviour b in behaviours.ToArray()) b.OnStateEnter(this, state, 0);
        }

        /// <summary>Steps the current state by deltaTime seconds.</summary>
        public void Update(float deltaTime)
        {
            lastUpdatedFrame = Time.frameCount;
            if (!inState) return;
            state.normalizedTime += stateLength > 0f ? deltaTime / stateLength : 1f;
            foreach (StateMachineBehaviour b in behaviours.ToArray()) b.OnStateUpdate(this, state, 0);
        }

        // The engine steps every active animator once a frame, after the scripts' Update.
        void LateUpdate()
        {
            if (lastUpdatedFrame == Time.frameCount) return;
            Update(updateMode == AnimatorUpdateMode.UnscaledTime ? Time.unscaledDeltaTime : Time.deltaTime);
        }
    }
}
