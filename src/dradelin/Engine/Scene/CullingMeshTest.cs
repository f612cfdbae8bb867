/*
 * Writes the attached MeshFilter's mesh to a text file when the component starts. Each attribute
 * gets its own section, headed by its count. Export relies on the filter cached in Start, so
 * calling it earlier writes nothing.
 */
using UnityEngine;
using System.IO;

namespace dradelin.Engine.Scene
{
    [RequireComponent(typeof(MeshFilter))]
    public class CullingMeshTest : MonoBehaviour
    {

        /// <summary>
        /// Cached in Start. RequireComponent makes sure the object has a MeshFilter.
        /// </summary>
        MeshFilter meshFilter;

        public void Start()
        {
            meshFilter = this.GetComponent<MeshFilter>();
            Export();
        }

        public void Export()
        {
            // Reading mesh rather than sharedMesh makes Unity give this filter its own mesh
            // instance.
            if (meshFilter && meshFilter.mesh)
            {
                string meshInfo = string.Empty;

                // Each attribute is copied into a local array. An attribute the mesh lacks, such
                // as tangents, yields a count of 0 and an empty section.
                int vertexCnt = meshFilter.mesh.vertexCount;
                Vector3[] vertices = new Vector3[vertexCnt];
                meshFilter.mesh.vertices.CopyTo(vertices, 0);

                int normalCnt = meshFilter.mesh.normals.Length;
                Vector3[] normals = new Vector3[normalCnt];
                meshFilter.mesh.normals.CopyTo(normals, 0);

                int tangentCnt = meshFilter.mesh.tangents.Length;
                Vector4[] tangents = new Vector4[tangentCnt];
                meshFilter.mesh.tangents.CopyTo(tangents, 0);

                int uvCnt = meshFilter.mesh.uv.Length;
                Vector2[] uvs = new Vector2[uvCnt];
                meshFilter.mesh.uv.CopyTo(uvs, 0);

                int idxCnt = meshFilter.mesh.triangles.Length;
                int[] indices = new int[idxCnt];
                meshFilter.mesh.triangles.CopyTo(indices, 0);

                // The text grows by repeated concatenation, one line per element.
                meshInfo += string.Format("Vertices: {0}\n", vertexCnt);
                for (int i = 0; i < vertexCnt; ++i)
                    meshInfo += string.Format("{0}\n", vertices[i]);

                meshInfo += string.Format("Normals: {0}\n", normalCnt);
                for (int i = 0; i < normalCnt; ++i)
                    meshInfo += string.Format("{0}\n", normals[i]);

                meshInfo += string.Format("Tangents: {0}\n", tangentCnt);
                for (int i = 0; i < tangentCnt; ++i)
                    meshInfo += string.Format("{0}\n", tangents[i]);

                meshInfo += string.Format("UVs: {0}\n", uvCnt);
                for (int i = 0; i < uvCnt; ++i)
                    meshInfo += string.Format("{0}\n", uvs[i]);

                meshInfo += string.Format("Indices: {0}\n", idxCnt);
                // Arguments are evaluated left to right and each one advances i, so every line
                // holds one triangle. Indices {0,1,2,2,3,0} print as "0 1 2" and "2 3 0".
                for (int i = 0; i < idxCnt; )
                    meshInfo += string.Format("{0} {1} {2}\n", indices[i++], indices[i++], indices[i++]);

                string fileName = "DebugMesh";
                string fileExt = ".txt";
                string directory = "Assets/Resources/";
                // The path is relative to the working directory. StreamWriter creates the file, or
                // overwrites any existing one.
                string path = directory + fileName + fileExt;
                using (StreamWriter writer = new StreamWriter(path))
                {
                    writer.Write(meshInfo);
                }
                Debug.Log("Successfully generated " + path);
            }
        }
    }
}
