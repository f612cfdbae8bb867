/*
 * Builds a frustum-shaped mesh from the camera of its assigned PortalCulling, then hands it to a
 * mesh filter and collider or draws it directly. Setting Frustum looks up the renderer, collider
 * and filter, so it has to happen before UpdateGeometry can produce anything. UpdateGeometry
 * rebuilds the mesh on every call and destroys the one before it. Reset detaches the hull from its
 * PortalCulling and sector and reparents it under the scene manager that Start cached.
 */
using UnityEngine;
using dradelin.Core;
using dradelin.Core.Utilities;
using dradelin.Core.Geometry;

namespace dradelin.Engine.Scene
{
    /// <summary>
    /// Culling hull.
    /// </summary>
    [AddComponentMenu("xlDev/Scene/CullingHull")]
    [ExecuteInEditMode]
    public partial class CullingHull : MonoBehaviour
    {
        public Bounds boundsWVP;
        public SimpleSector m_sector;
        private PortalCulling m_frustum;
        private PortalSceneManager portalMgr;
        private Mesh mesh;
        private dradelin.Engine.Graphics.MeshRendererProxy mshProxy;
        private MeshCollider mshCollider;
        private MeshRenderer mshRdr;
        private MeshFilter mshFilter;

        public PortalCulling Frustum
        {
            get
            {
                return m_frustum;
            }
            set
            {
                m_frustum = value;
                if (m_frustum != null)
                {
                    mshProxy = m_frustum.GetComponent<dradelin.Engine.Graphics.MeshRendererProxy>();
                    // Cleared before lookup so components found for a previously assigned frustum
                    // are not kept.
                    mshCollider = null; mshRdr = null; mshFilter = null;
                    if (mshProxy != null)
                    {
                        mshCollider = mshProxy.MeshCollider;
                        mshRdr = mshProxy.MeshRenderer;
                    }
                    // Falls back to components on the PortalCulling's camera object when there is
                    // no proxy, or the proxy lacks them.
                    if (mshCollider == null)
                        mshCollider = m_frustum.cam.GetComponent<MeshCollider>();
                    if (mshRdr == null)
                        mshRdr = m_frustum.cam.GetComponent<MeshRenderer>();
                    // The filter comes from the renderer's own object, so the mesh goes wherever
                    // that renderer draws.
                    if (mshRdr != null)
                        mshFilter = mshRdr.GetComponent<MeshFilter>();
                }
                else
                    mshRdr = null;
            }
        }
        /// <summary>
        /// reset for next culling frame
        /// </summary>
        internal void Reset()
        {
            // With undoSector true, the PortalCulling drops the sector, asks it to release its
            // hull, and sets that hull's Frustum to null.
            if (m_frustum)
                m_frustum.Unregister(m_sector, true);
            if (m_sector)
                m_sector.Unregister(this);
            // Unity's overloaded this != null is false for a destroyed object. The hull moves
            // under the manager, or to the root when there is none, only while it is active.
            if(this != null && this.isActiveAndEnabled && this.gameObject != null && this.gameObject.activeInHierarchy)
                this.transform.parent = portalMgr ? portalMgr.transform : null;
        }

        private void CreateMesh()
        {
            // Builds a unit box into the mesh field, recomputing normals and bounds.
            mesh = GeometryTools.CreateUnitBoxMesh();
            mesh.RecalculateNormals();
            mesh.RecalculateBounds();
            mesh.Optimize();
        }

        private void Start()
        {
            // Reset and OnRenderObject both read this cached manager.
            portalMgr = Singleton<PortalSceneManager>.instance;
        }

        public void UpdateGeometry()
        {
            if (mshRdr == null)
            {
                // Without a renderer the mesh reference is dropped. mshRdr is non-null only when
                // the Frustum setter ran with a non-null value, so m_frustum can be used below.
                mesh = null; return;
            }

            // bUseCamera becomes false only when the renderer is enabled and no proxy renderer
            // supplies it, which means a renderer found on the camera object itself.
            bool bUseCamera = true;
            if (mshRdr.enabled)
                if (mshProxy == null || mshProxy.MeshRenderer == null)
                    bUseCamera = false;

            // With center zero and size 2, this is a uniform 0.5 scale with no translation. For
            // example, the point (1,-1,1) maps to (0.5,-0.5,0.5).
            var b = new UnityEngine.Bounds(UnityEngine.Vector3.zero, new Vector3(2f, 2f, 2f));
            Matrix4x4 offsetMtx = new Matrix4x4();
            offsetMtx.SetColumn(0, new Vector4(1f / b.size.x, 0, 0, 0));
            offsetMtx.SetColumn(1, new Vector4(0, 1f / b.size.y, 0, 0));
            offsetMtx.SetColumn(2, new Vector4(0, 0, 1f / b.size.z, 0));
            offsetMtx.SetColumn(3, new Vector4(-b.center.x / b.size.x, -b.center.y / b.size.y, -b.center.z / b.size.z, 1));
            if (mesh != null)
            {
                // Edit mode needs DestroyImmediate, because deferred Destroy is only for play
                // mode.
                if (Application.isPlaying) Destroy(mesh); else DestroyImmediate(mesh);
            }
            mesh = GeometryTools.CreateFrustumMesh(m_frustum.GetComponent<Camera>(), offsetMtx, bUseCamera);
            mesh.RecalculateNormals();
            mesh.RecalculateBounds();
            mesh.Optimize();

            if (mshCollider)
            {
                // The collider is detached before the filter takes the new mesh, then pointed at
                // it, so it rebuilds from the new geometry.
                mshCollider.sharedMesh = null;
            }
            if (mshFilter)
                mshFilter.mesh = mesh;
            if (mshCollider)
            {
                mshCollider.sharedMesh = mesh;
            }
        }

        private void OnRenderObject()
        {
            // Draws by hand only as a fallback: a renderer exists but is disabled, and there is no
            // proxy renderer whose filter already shows a mesh.
            if (m_frustum == null || mesh == null || mshRdr == null || mshRdr.enabled ||
                (mshFilter != null && mshProxy != null && mshProxy.MeshRenderer != null && mshFilter.mesh != null))
                return;
            // Skips scene-view and other cameras.
            if (Camera.current != Camera.main)
                return;

            Material mtr = portalMgr.cullingHullMaterial;
            // A null material runs no passes. A pass whose SetPass fails is skipped, and the
            // identity matrix treats mesh vertices as world space.
            for (var p = 0; mtr != null && p < mtr.passCount; ++p)
            {
                if (!mtr.SetPass(p))
                    continue;
                UnityEngine.Graphics.DrawMeshNow(mesh, Matrix4x4.identity);
            }
        }

        public void SplitGeometry(Plane plane)
        {
            var locPlane = plane;
            CreateLocalPlane(plane, out locPlane);
        }
    }
}
