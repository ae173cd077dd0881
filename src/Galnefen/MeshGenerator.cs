/*
 * Builds a flat mesh from a 2D outline and assigns it, with a material, to the MeshFilter and
 * MeshRenderer on the same GameObject. Awake caches both components. Generate reads them, so they
 * must be cached before Generate runs. VoHelp2D.ShapeToMesh supplies the vertex, normal, triangle
 * and UV arrays that Generate copies into a new Mesh. CreateGenerator attaches or reuses the
 * component and builds the mesh straight away.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Galnefen
{
    [DisallowMultipleComponent, ExecuteInEditMode]
    [RequireComponent(typeof(MeshFilter))]
    [RequireComponent(typeof(MeshRenderer))]
    public class MeshGenerator : MonoBehaviour
    {
        public MeshFilter meshFilter { get; private set; }
        public MeshRenderer meshRenderer { get; private set; }
        //Path used to generate mesh
        public List<Vector2> outline;
        //material to use
        public Material material;
        //build mesh when component loads
        public bool generateOnAwake = true;

        /// <summary>
        /// When true, Generate gives every vertex the same color.
        /// </summary>
        public bool colorVertexes;
        [ColorUsage(true, true), ShowIfBool("colorVertexes")]
        public Color color;

        /// <summary>
        /// Three points is the fewest that can enclose an area, so shorter or null outlines are
        /// rejected.
        /// </summary>
        public bool isOutlineValid => outline != null && outline.Count >= 3;

        //--- LIFECYCLE ---//

        private void Awake()
        {
            meshFilter = GetComponent<MeshFilter>();
            meshRenderer = GetComponent<MeshRenderer>();
            if (generateOnAwake && isOutlineValid) Generate();
        }

        //--- METHODS ---//

        [ContextMenu("Force Regenerate")]
        public bool Generate()
        {
            if (!isOutlineValid)
            {
                Debug.LogWarning("Trying to build outline on " + name + ", but it has less than three points", this);
                // Clearing the mesh means a rejected outline leaves nothing from an earlier build
                // on screen.
                meshFilter.sharedMesh = null;
                return false;
            }

            VoHelp2D.ShapeToMesh(outline, out Vector3[] verts, out Vector3[] normals, out int[] triangles, out Vector2[] uvs);

            // Each call makes a new Mesh instead of editing the previous one.
            Mesh mesh = new Mesh();
            mesh.vertices = verts;
            mesh.normals = normals;
            mesh.triangles = triangles;
            mesh.uv = uvs;
            if (colorVertexes)
            {
                // For example, four vertices give four identical entries of color.
                Color[] colors = new Color[verts.Length];
                for (int i = 0; i < verts.Length; i++)
                {
                    colors[i] = color;
                }
                mesh.colors = colors;
            }

            // Bounds are rebuilt from the new vertices so that culling uses the shape's real
            // extent.
            mesh.RecalculateBounds();
            meshFilter.sharedMesh = mesh;

            meshRenderer.sharedMaterial = material;

            return true;
        }

        //--- STATICS ---//

        public static MeshGenerator CreateGenerator(GameObject gameObject, List<Vector2> path, Material material)
        {
            // Reusing an existing generator keeps one per GameObject, as DisallowMultipleComponent
            // requires. Generate runs whatever generateOnAwake is set to, and its result is
            // dropped.
            MeshGenerator gen = gameObject.GetComponent<MeshGenerator>();
            if (gen == null)
            {
                gen = gameObject.AddComponent<MeshGenerator>();
            }
            gen.outline = path;
            gen.material = material;
            gen.Generate();
            return gen;
        }
    }
}
