using System.Collections.Generic;
using UnityEngine;
using dradelin.Engine.Objects;
using dradelin.Engine.Utility;

namespace dradelin.Game.Objects
{
	/// <summary>Script that detect the netwoork links as the radar rotate.</summary>
	[AddComponentMenu("evlaVex/Objects/NetLinkRadarDetection")]
	public class NetLinkRadarDetection : MonoBehaviour
	{
		/// <summary>gameobject wher radarsense script is.</summary>
		public RotationMovement rotationMovement;

		/// <summary>Node where radarSense is.</summary>
		public NetNode node;

		/// <summary>Sensor rotating with the behind sensor.</summary>
		public Transform sensorTr;

		/// <summary>Sensor always behind.</summary>
		public Transform endSensorTr;

		/// <summary>Node's trap.</summary>
		private NetNodeTrap trap;

		/// <summary>Link available on the net for this Node.</summary>
		private List<NetLink> links = new List<NetLink>();

		/// <summary>Start message of the NetLinkRadarDetection class.</summary>
		private void Start()
		{
			// These lookups replace any references set in the inspector.
			rotationMovement = GetComponentInParent<RotationMovement>();
			node = GetComponentInParent<NetNode>();
			if (!node)
			{
				return;
			}

			// This is the same list object as node.connections, not a copy, so later changes to
			// the node's connections show up here.
			links = node.connections;
			trap = node.GetComponentInChildren<NetNodeTrap>();
		}

		/// <summary>Update method of NetLinkRadarDetection.</summary>
		private void Update()
		{
			if (!sensorTr || links == null || links.Count < 1)
			{
				return;
			}

			/// Running checking links under the sensor
			Vector3 _sensorDir = (sensorTr.position - transform.position).normalized;
			Vector3 _sensorEndDir = (endSensorTr.position - transform.position).normalized;
			foreach (NetLink _link in links)
			{
				if (!_link)
				{
					continue;
				}

				///If its an exit sensor
				if (Vector3.Distance(_link.GetFirstSegmentDirFrom(node), _sensorEndDir) < 0.2f)
				{
					foreach (NetLink _removeLink in links)
					{
						if (_removeLink == _link)
						{
							UntrapLink(_removeLink);
							break;
						}
					}
				}

				///If its an entry
				if (Vector3.Distance(_link.GetFirstSegmentDirFrom(node), _sensorDir) < 0.2f)
				{
					foreach (NetLink _link2 in links)
					{
						if (_link2 == _link)
						{
							TrapLink(_link2);
						}
						else
						{
							UntrapLink(_link2);
						}
					}
				}
			}

			if (trap)
			{
				// This node's own trap is re-armed every frame while detection runs. Only
				// OnDisable disarms it.
				trap.SetTrap(true);
			}
		}

		/// <summary>Called when disabling, untrap the links.</summary>
		private void OnDisable()
		{
			// If Start found no node, links is still the empty list and nothing is untrapped.
			foreach (NetLink _link in links)
			{
				if (!_link)
				{
					continue;
				}

				UntrapLink(_link);
			}

			if (trap)
			{
				trap.SetTrap(false);
			}
		}

		/// <summary>Trap all the targeted nodes at the other end of the trap link.</summary>
		protected void TrapLink(NetLink link)
		{
			if (!link || !link.LineRdr || !link.LineRdr.material)
			{
				return;
			}

			foreach (NetNode _trapNode in link.netNodes)
			{
				// The radar's own node is skipped, so only the nodes at the far end of the link
				// are armed.
				if (_trapNode == node)
				{
					continue;
				}

				NetNodeTrap _trap = _trapNode.transform.GetComponentInChildren<NetNodeTrap>();
				if (_trap)
				{
					_trap.SetTrap(true);
				}
			}

			link.LineRdr.material.SetColor("_Color", Color.red);
		}

		/// <summary>Untrap all the targeted nodes at the other end of the trap link.</summary>
		protected void UntrapLink(NetLink link)
		{
			if (!link || !link.LineRdr || !link.LineRdr.material)
			{
				return;
			}

			// The own node is skipped here as well, so untrapping a link never disarms the radar's
			// own node.
			link.LineRdr.material.SetColor("_Color", Color.white);

			foreach (NetNode _trapNode in link.netNodes)
			{
				if (_trapNode == node)
				{
					continue;
				}

				NetNodeTrap _trap = _trapNode.transform.GetComponentInChildren<NetNodeTrap>();
				if (_trap)
				{
					_trap.SetTrap(false);
				}
			}
		}
	}
}
