using System.Collections.Generic;
using UnityEngine;
using dradelin.Core;

namespace dradelin.Engine.Scene
{
	/// <summary>
	/// Holds the level's sectors and portals and, every frame, finds for each culling camera the
	/// sectors it sees: the sector around the camera, then through every portal in view the sector
	/// on its other side. Sectors coming into or leaving a camera's view get their culling events,
	/// and each seen sector gets a culling hull for that camera.
	/// </summary>
	[AddComponentMenu("xlDev/Scene/PortalSceneManager")]
	public class PortalSceneManager : Singleton<PortalSceneManager>
	{
		public Material cullingHullMaterial;

		private readonly List<PortalCulling> m_cullings = new List<PortalCulling>();
		private readonly List<SimpleSector> m_sectors = new List<SimpleSector>();
		private readonly List<SimplePortal> m_portals = new List<SimplePortal>();
		private readonly Dictionary<PortalCulling, List<SimpleSector>> m_seen = new Dictionary<PortalCulling, List<SimpleSector>>();
		private readonly List<CullingHull> m_usedHulls = new List<CullingHull>();
		private readonly List<CullingHull> m_freeHulls = new List<CullingHull>();

		public void Register(PortalCulling culling)
		{
			if (culling != null && !m_cullings.Contains(culling))
				m_cullings.Add(culling);
		}

		/// <summary>The sectors the camera saw leave its view.</summary>
		public void Unregister(PortalCulling culling)
		{
			m_cullings.Remove(culling);
			List<SimpleSector> seen;
			if (!m_seen.TryGetValue(culling, out seen))
				return;
			m_seen.Remove(culling);
			foreach (SimpleSector sector in seen)
			{
				if (sector == null)
					continue;
				culling.NoMoreVisitedSector(sector);
				CullingHull hull = sector.UnregisterCullingHull(culling);
				if (hull != null)
					ReleaseHull(hull);
			}
			culling.UpdateCullingEvents();
		}

		public void Add(SimpleSector sector)
		{
			if (sector != null && !m_sectors.Contains(sector))
				m_sectors.Add(sector);
		}

		public void Add(SimplePortal portal)
		{
			if (portal != null && !m_portals.Contains(portal))
				m_portals.Add(portal);
		}

		private void Update()
		{
			List<CullingHull> unusedHulls = new List<CullingHull>(m_usedHulls);
			foreach (PortalCulling culling in m_cullings.ToArray())
			{
				if (culling == null || culling.cam == null)
					continue;
				List<SimpleSector> seen = FindSeenSectors(culling.cam);
				List<SimpleSector> before;
				m_seen.TryGetValue(culling, out before);

				culling.currentSector = seen.Count > 0 ? seen[0] : null;
				if (before != null)
				{
					foreach (SimpleSector sector in before)
					{
						if (sector != null && !seen.Contains(sector))
						{
							culling.NoMoreVisitedSector(sector);
							sector.UnregisterCullingHull(culling);
						}
					}
				}
				foreach (SimpleSector sector in seen)
				{
					if (before == null || !before.Contains(sector))
						culling.VisitedSector(sector);
					culling.Register(sector);
					CullingHull hull = sector.GetCullingHull(culling);
					if (hull == null)
						hull = TakeHull(culling, sector);
					hull.UpdateGeometry();
				}
				culling.RemoveDuplication(ref unusedHulls);
				culling.UpdateCullingEvents();
				m_seen[culling] = seen;
			}
			// Hulls no sector holds any more go back to the pool.
			foreach (CullingHull hull in unusedHulls)
				ReleaseHull(hull);
		}

		private List<SimpleSector> FindSeenSectors(Camera cam)
		{
			List<SimpleSector> seen = new List<SimpleSector>();
			Vector3 eye = cam.transform.position;
			foreach (SimpleSector sector in m_sectors)
			{
				if (sector != null && sector.Contains(eye))
				{
					seen.Add(sector);
					break;
				}
			}
			// Breadth first from the camera's sector, through the portals in view.
			for (int i = 0; i < seen.Count; ++i)
			{
				SimpleSector sector = seen[i];
				if (sector.portals == null)
					continue;
				foreach (SimplePortal portal in sector.portals)
				{
					if (portal == null)
						continue;
					SimpleSector other = portal.GetOtherSide(sector);
					if (other == null || seen.Contains(other) || !portal.IsSeenBy(cam))
						continue;
					seen.Add(other);
				}
			}
			return seen;
		}

		private CullingHull TakeHull(PortalCulling culling, SimpleSector sector)
		{
			CullingHull hull = null;
			while (hull == null && m_freeHulls.Count > 0)
			{
				hull = m_freeHulls[m_freeHulls.Count - 1];
				m_freeHulls.RemoveAt(m_freeHulls.Count - 1);
			}
			if (hull == null)
				hull = new GameObject("CullingHull", typeof(CullingHull)).GetComponent<CullingHull>();
			hull.transform.parent = sector.transform;
			hull.m_sector = sector;
			hull.Frustum = culling;
			sector.RegisterCullingHull(culling, hull);
			m_usedHulls.Add(hull);
			return hull;
		}

		private void ReleaseHull(CullingHull hull)
		{
			m_usedHulls.Remove(hull);
			if (hull == null)
				return;
			hull.Reset();
			hull.Frustum = null;
			hull.m_sector = null;
			m_freeHulls.Add(hull);
		}
	}
}
