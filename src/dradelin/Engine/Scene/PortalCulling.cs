/*
 * Tracks, per camera, which sectors are culled through its view and which ones it entered or left
 * this frame. Register and Unregister maintain the culled list. Unregister with undoSector also
 * makes the sector release its CullingHull and clears that hull's Frustum. VisitedSector and
 * NoMoreVisitedSector move a sector between the entered and exited lists, and UpdateCullingEvents
 * sends exit callbacks, then enter callbacks. LateUpdate empties all three lists every frame. The
 * component is disabled in Awake and enabled by GameInitializing, and enabling it registers it
 * with the PortalSceneManager singleton.
 */
using UnityEngine;
using System.Collections.Generic;
using dradelin.Core.Geometry;
using dradelin.Game;

namespace dradelin.Engine.Scene
{
    [AddComponentMenu("xlDev/Scene/PortalCulling")]
    [ExecuteInEditMode]
    public class PortalCulling : MonoBehaviour
    {
        public SimpleSector currentSector;
        public Camera cam;
        /// <summary>
        /// NoMoreVisitedSector adds to this list and VisitedSector to the next. Each first removes
        /// one occurrence from the other list, so the latest call decides where a sector lands.
        /// </summary>
        private List<SimpleSector> prevVisitedSectorList = new List<SimpleSector>(16);
        private List<SimpleSector> newVisitedSectorList = new List<SimpleSector>(16);
        /// <summary>
        /// Register's Contains check keeps this list free of duplicates.
        /// </summary>
        private List<SimpleSector> culledSectorList = new List<SimpleSector>(16);

        private PortalSceneManager portalMgr;
        public List<SimpleSector> Sectors { get { return culledSectorList; } }

        public void CleanCurrentSector()
        {
            if (currentSector != null)
            {
                // The default undoSector true also releases the sector's hull.
                Unregister(currentSector);
            }
            currentSector = null;
        }

        public void UpdateCullingEvents()
        {
            // Exit callbacks fire before enter callbacks.
            foreach (var s in prevVisitedSectorList)
                s.OnCullingExit();
            foreach (var s in newVisitedSectorList)
                s.OnCullingEnter();
        }

        public void Clear()
        {
            {
                // Works from a snapshot because Unregister removes entries from culledSectorList
                // while the loop runs.
                var sectors = culledSectorList.ToArray();
                for (int ii = sectors.Length, i = 0; i < ii; ++i)
                    Unregister(sectors[i]);
                // Anything still listed after the loop is logged as an error and dropped.
                if(culledSectorList.Count > 0)
                {
                    Debug.LogError("sectors should be cleared.");
                    culledSectorList.Clear();
                }
            }
            currentSector = null;
            prevVisitedSectorList.Clear();
            newVisitedSectorList.Clear();
        }

        public void NoMoreVisitedSector(SimpleSector sector)
        {
            if (sector == null)
                return;
            // IndexOf and RemoveAt remove only the first occurrence.
            var idx = newVisitedSectorList.IndexOf(sector);
            if (idx >= 0)
                newVisitedSectorList.RemoveAt(idx);
            prevVisitedSectorList.Add(sector);
        }

        public void VisitedSector(SimpleSector sector)
        {
            if (sector == null)
                return;
            var idx = prevVisitedSectorList.IndexOf(sector);
            if (idx >= 0)
                prevVisitedSectorList.RemoveAt(idx);
            newVisitedSectorList.Add(sector);
        }

        void Awake()
        {
            // Starting disabled delays manager registration in OnEnable until GameInitializing
            // fires.
            GameEvents.GameInitializing += HandleGameInit;
            this.enabled = false;
        }

        void OnDestroy()
        {
            GameEvents.GameInitializing -= HandleGameInit;
        }

        void HandleGameInit()
        {
            this.enabled = true;
        }

        void OnEnable()
        {
            // The assignment caches the manager. When no manager exists, the component turns
            // itself off.
            if ((portalMgr = dradelin.Core.Singleton<PortalSceneManager>.instance) == null)
            {
                this.enabled = false; return;
            }
            // Enabling a culler also switches the manager on.
            portalMgr.enabled = true;
            portalMgr.Register(this);
        }

        void OnDisable()
        {
            // The manager is fetched again rather than taken from the cache, and there is nothing
            // to do if it is gone.
            if ((portalMgr = dradelin.Core.Singleton<PortalSceneManager>.instance) == null)
                return;
            portalMgr.Unregister(this);
        }

        void Update()
        {
        }

        protected void LateUpdate()
        {
            // These lists hold only what was recorded since the last LateUpdate. Clearing
            // culledSectorList here does not notify sectors or hulls, unlike Clear.
            this.prevVisitedSectorList.Clear();
            this.newVisitedSectorList.Clear();

            this.culledSectorList.Clear();
        }

        /// <summary>
        /// Register, automatically called by <see cref="CullingHull">
        /// if not, no other sector culled via this one.
        /// </summary>
        /// <param name="sector"></param>
        public void Register(SimpleSector sector)
        {
            if (sector == null)
                return;
            if (culledSectorList.Contains(sector))
                return;
            culledSectorList.Add(sector);
        }

        public void Unregister(SimpleSector sector, bool undoSector = true)
        {
            if (sector == null)
                return;
            var idx = culledSectorList.IndexOf(sector);
            // An unknown sector is ignored, so no hull is released.
            if (idx < 0)
                return;
            culledSectorList.RemoveAt(idx);
            // With undoSector false, the sector is only dropped from the list and its hull is left
            // untouched.
            if (!undoSector)
                return;
            var hull = sector.UnregisterCullingHull(this);
            // Setting Frustum to null also clears the hull's cached renderer, so UpdateGeometry
            // stops building for it.
            hull.Frustum = null;
        }

        /// <summary>
        /// remove the duplication of the mesh in boundary at last frame.
        /// </summary>
        /// <param name="unusedCullingHulls"></param>
        public void RemoveDuplication(ref List<CullingHull> unusedCullingHulls)
        {
            for (int i = 0; i < culledSectorList.Count; ++i)
            {
                if (culledSectorList[i] == null)
                    return;
                // Every sector receives the same list by ref.
                culledSectorList[i].RemoveDuplication(ref unusedCullingHulls);
            }
        }
    }
}
