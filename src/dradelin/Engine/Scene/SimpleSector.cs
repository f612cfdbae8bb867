using System.Collections.Generic;
using UnityEngine;

namespace dradelin.Engine.Scene
{
	/// <summary>
	/// A room-sized volume of the level. A camera in one sector sees the sectors behind the
	/// portals it can see; the sector tells its members when it comes into or leaves a camera's
	/// view, and keeps one culling hull per camera that sees it.
	/// </summary>
	[AddComponentMenu("xlDev/Scene/SimpleSector")]
	public class SimpleSector : MonoBehaviour
	{
		/// <summary>The sector's volume, in its local space.</summary>
		public Bounds box;
		public SimplePortal[] portals = new SimplePortal[0];

		private readonly List<SimpleSectorMember> m_members = new List<SimpleSectorMember>();
		private readonly Dictionary<PortalCulling, CullingHull> m_hulls = new Dictionary<PortalCulling, CullingHull>();
		private bool m_enteredOnce;

		public bool Contains(Vector3 worldPosition)
		{
			return box.Contains(transform.InverseTransformPoint(worldPosition));
		}

		internal void AddMember(SimpleSectorMember member)
		{
			if (!m_members.Contains(member))
				m_members.Add(member);
		}

		internal void RemoveMember(SimpleSectorMember member)
		{
			m_members.Remove(member);
		}

		/// <summary>
		/// The first time, ICullingFirstEnterHandler runs before ICullingEnterHandler.
		/// </summary>
		public void OnCullingEnter()
		{
			bool first = !m_enteredOnce;
			m_enteredOnce = true;
			CullingEventData data = new CullingEventData { culler = gameObject };
			foreach (MonoBehaviour handler in MemberBehaviours())
			{
				if (first && handler is ICullingFirstEnterHandler)
					((ICullingFirstEnterHandler)handler).OnCullingFirstEnter(data);
			}
			foreach (MonoBehaviour handler in MemberBehaviours())
			{
				if (handler is ICullingEnterHandler)
					((ICullingEnterHandler)handler).OnCullingEnter(data);
			}
		}

		public void OnCullingExit()
		{
			CullingEventData data = new CullingEventData { culler = gameObject };
			foreach (MonoBehaviour handler in MemberBehaviours())
			{
				if (handler is ICullingExitHandler)
					((ICullingExitHandler)handler).OnCullingExit(data);
			}
		}

		private List<MonoBehaviour> MemberBehaviours()
		{
			List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
			foreach (SimpleSectorMember member in m_members.ToArray())
			{
				if (member != null)
					behaviours.AddRange(member.GetComponents<MonoBehaviour>());
			}
			return behaviours;
		}

		public CullingHull GetCullingHull(PortalCulling culling)
		{
			CullingHull hull;
			m_hulls.TryGetValue(culling, out hull);
			return hull;
		}

		public void RegisterCullingHull(PortalCulling culling, CullingHull hull)
		{
			m_hulls[culling] = hull;
		}

		/// <summary>Drops and returns the hull of culling's camera; null when there is none.</summary>
		public CullingHull UnregisterCullingHull(PortalCulling culling)
		{
			CullingHull hull;
			if (m_hulls.TryGetValue(culling, out hull))
				m_hulls.Remove(culling);
			return hull;
		}

		public void Unregister(CullingHull hull)
		{
			foreach (KeyValuePair<PortalCulling, CullingHull> pair in new List<KeyValuePair<PortalCulling, CullingHull>>(m_hulls))
			{
				if (pair.Value == hull)
					m_hulls.Remove(pair.Key);
			}
		}

		/// <summary>Takes this sector's hulls out of unusedCullingHulls: they are still in use.</summary>
		public void RemoveDuplication(ref List<CullingHull> unusedCullingHulls)
		{
			foreach (CullingHull hull in m_hulls.Values)
				unusedCullingHulls.Remove(hull);
		}
	}
}
