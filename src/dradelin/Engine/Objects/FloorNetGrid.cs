/*
 * Builds the network layout of a generated floor. CreateNetGrid must run first: it gives each
 * main-path zone a NetGrid and groups that zone's rooms into NetSubSpace and NetSubGrid pairs. It
 * also resolves floorGen and the firewall prefab. CreateNetNodeSpawnsOnGrids then reads those
 * subspaces. Where consecutive subspaces use different grids, it places a door and sometimes a
 * firewall. CreateRoomConnectionsToNetGrid attaches a chain of rooms that lack a grid to the
 * nearest upstream grid. The node and link lists inherited from NetGrid are cleared when the game
 * unloads.
 */
using dradelin.Core;
using dradelin.Game;
using dradelin.Game.Level;
using dradelin.Engine.Level;
using dradelin.Engine.PCG;
using dradelin.Engine.Urbanize;
using dradelin.Engine.Utility;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace dradelin.Engine.Objects
{
	[AddComponentMenu("xlDev/Objects/FloorNetGrid")]
	public class FloorNetGrid : NetGrid, NetPin
	{
		/// <summary>
		/// If unset, this is taken from the building theme in CreateNetGrid; SpawnFirewall does
		/// nothing without it.
		/// </summary>
		public GameObject prefabFirewall;
		public FloorGenerator floorGen;
		/// <summary>
		/// The running area is checked before a room is added, so the room that crosses the cap
		/// still joins. With rooms of 60, 60 and 40 the totals are 60, 120 and 160, and the next
		/// room opens a new subnet.
		/// </summary>
		public float maxNetSubGridArea = 130f;

		public IEnumerator CreateNetGrid(GameZone[] zones, float stepDelay = 0f)
		{
			// The generator is looked up on this object first, then on its parents. The coroutine
			// stops if neither has one.
			if(floorGen == null)
				floorGen = GetComponent<FloorGenerator>();
			if(floorGen == null)
				floorGen = GetComponentInParent<FloorGenerator>();
			if(floorGen == null)
				yield break;

			if(prefabFirewall == null)
			{
				var building = floorGen ? floorGen.GetComponentInParent<Building>() : GetComponentInParent<Building>();
				if(building)
					prefabFirewall = building.GetPrefabObjectFromTheme(new Label("device"), new Label("firewall"));
			}

			NetSubSpace subnet = null;
			NetSubGrid subGrid = null;
			GameZone prevZone = null;
			RoomGameZone prevRoom = null;
			RoomGrid prevRoomGrid = null;
			// The subnet and previous-room state carry across zones through the ref arguments. A
			// subnet only continues into a new zone through an open room.
			foreach(var zone in zones)
			{
				if(zone.isMainPath == false)
					continue;

				zone.m_netGrid = zone.gameObject.AddComponent<NetGrid>();
				Register(zone.m_netGrid);

				ProcessZoneRoomsForSubNetGrid(zone, ref subnet, ref subGrid, ref prevRoom, ref prevRoomGrid);

				prevZone = zone;
			}

			// The subnet still open after the last zone is closed like the others.
			if(subnet != null)
			{
				// The last open subnet has not been closed inside the loop, so its out room and
				// registration are set here.
				subnet.outRoom = prevRoom ? prevRoom.room : null;
				subnet.zone.RegisterSubSpace(subnet);
			}
		}

		public IEnumerator CreateNetNodeSpawnsOnGrids(GameZone[] zones, float stepDelay = 0f)
		{
			if(floorGen == null)
				yield break;

			RoomGameZone prevRoomZone = null;
			RoomGrid prevRoomGrid = null;
			foreach(var zone in zones)
			{
				if(zone.isMainPath == false)
					continue;

				foreach(var subnet in zone.subSpaces)
				{
					CellRoom room = subnet.inRoom;
					RoomGameZone roomZone = room ? room.GetComponent<RoomGameZone>() : null;
					RoomGrid roomGrid = room ? room.GetComponent<RoomGrid>() : null;

					// check on room transition (to switch to another netSubGrid)
					if(prevRoomGrid && prevRoomGrid.Grid != roomGrid.Grid)
					{
						Transform prefabDoor = null;
						bool mustUseFirewall = false;
						// Across a zone change, half the time a firewall door is used. Otherwise a
						// plain themed door is placed and a firewall object is spawned separately,
						// which always happens for a boundary inside one zone.
						if(prevRoomZone && prevRoomZone.zone != roomZone.zone && floorGen.Rng.RandomValue < 0.5f)
						{
							prefabDoor = floorGen.Building.GetPrefabFromTheme(new Label("door"), new Label("firewall"));
						}
						else
						{
							prefabDoor = floorGen.Building.GetPrefabFromTheme(true, new Label("door"));
							mustUseFirewall = true;
						}

						// The door goes on the previous room's out portal, between that room and
						// this subspace's in room.
						if(prevRoomZone && prevRoomZone.room && prevRoomZone.room.hasOutPortal)
						{
							Cell portal = floorGen.CellDatabase[prevRoomZone.room.portalOutKey];
							floorGen.InstantiateDoor((PortalCell)portal, prevRoomZone.room, room, prefabDoor);
						}

						if(mustUseFirewall)
							SpawnFirewall(prevRoomZone.room, prevRoomGrid, room);
					}

					// The next boundary is compared against this subspace's out room, not its in
					// room.
					prevRoomZone = subnet.outRoom ? subnet.outRoom.GetComponent<RoomGameZone>() : null;
					prevRoomGrid = prevRoomZone ? prevRoomZone.GetComponent<RoomGrid>() : null;
				}
			}

			// Every portal the generator lists also gets its default door.
			foreach(var portalKey in floorGen.Portals)
			{
				floorGen.InstantiateDoor(portalKey);
			}
		}

		/// <summary>
		/// Walks back from endRoom through in portals until it reaches a room whose RoomGrid
		/// already has a Grid, pushing each grid-less room on the way. It then pops them in forward
		/// order, so the room next to the grid comes first. Each popped room is registered into
		/// that grid and its in and out nodes are linked.
		/// </summary>
		public void CreateRoomConnectionsToNetGrid(CellRoom endRoom, float stepDelay = 0f)
		{
			NetSubGrid endGrid = null;
			Cell cell = floorGen.CellDatabase[endRoom.key];
			var prevRoom = cell.instance ? cell.instance.GetComponent<CellRoom>() : null;
			if(prevRoom == null)
				return; // error

			RoomGrid prevGrid = prevRoom.GetComponent<RoomGrid>();
			Vector3 pos = prevRoom.transform.position;
			Stack<int> rooms = new Stack<int>();
			while(prevGrid && prevGrid.Grid == null)
			{
				// The first key pushed is endRoom's own, so it is popped last.
				rooms.Push(cell.Key);
				Cell portal = null;
				if(!prevRoom.hasInPortal || !floorGen.CellDatabase.TryGetValue(prevRoom.portalInKey, out portal))
					break;

				pos = portal.instance.transform.position;
				if(!floorGen.CellDatabase.TryGetValue(((PortalCell)portal).frontCell, out cell) || !cell.instance)
					break;

				prevRoom = cell.instance.GetComponent<CellRoom>();
				if(!prevRoom)
					break;

				prevGrid = prevRoom.GetComponent<RoomGrid>();
				if(!prevGrid)
					break;

				// The search stops at the first room with a grid. If that grid is not a
				// NetSubGrid, or the chain breaks, nothing is connected.
				endGrid = prevGrid.Grid as NetSubGrid;
			}

			if(endGrid == null)
				return;

			NetNode nextNode = null;
			NetNode prevNode = null;
			while(rooms.Count > 0)
			{
				int key = rooms.Pop();
				if(!floorGen.CellDatabase.TryGetValue(key, out cell))
					continue;

				CellRoom room = cell.instance.GetComponent<CellRoom>();
				RoomGrid newGrid = room.GetComponent<RoomGrid>();
				endGrid.Register(newGrid);
				room.transform.parent = endGrid.transform;

				// Only the first popped room looks for an entry node. It tries the in-portal
				// NetNode, then the nearest hull node, then the nearest node, then the firewall,
				// and then the node on the previous room's in portal.
				if(prevNode == null)
				{
					Cell inPortal = null;
					if(room.hasInPortal && floorGen.CellDatabase.TryGetValue(room.portalInKey, out inPortal))
					{
						if(inPortal.instance)
						{
							NetNode netInPortal = inPortal.instance.GetComponentInChildren<NetNode>();
							if(netInPortal)
							{
								endGrid.Register(netInPortal);
								prevGrid.ConnectInOutNodes(null, netInPortal, Vector3.zero);
								nextNode = prevNode = netInPortal;
							}
							else
							{
								nextNode = prevNode = prevGrid.FindNearestNodeOnHull(new Vector2XZ(inPortal.surface.center).xyz, null);
								if(!nextNode)
								{
									nextNode = prevNode = prevGrid.FindNearestNode(new Vector2XZ(inPortal.surface.center).xyz, null);
								}

								if(!nextNode)
								{
									// The firewall only becomes the next node; prevNode stays
									// null.
									nextNode = prevGrid.firewall;
								}

								if(!nextNode)
								{
									Cell frontPortal = null;
									if(prevRoom.hasInPortal && floorGen.CellDatabase.TryGetValue(prevRoom.portalInKey, out frontPortal))
									{
										if(frontPortal.instance)
										{
											nextNode = prevNode = frontPortal.instance.GetComponentInChildren<NetNode>();
										}
									}
								}
							}
						}
					}
				}

				Cell outPortal = null;
				if(room.hasOutPortal && floorGen.CellDatabase.TryGetValue(room.portalOutKey, out outPortal))
				{
					if(outPortal.instance)
					{
						NetNode netOutPortal = outPortal.instance.GetComponentInChildren<NetNode>();
						if(netOutPortal)
						{
							endGrid.Register(netOutPortal);
							nextNode = netOutPortal;
						}

						if(nextNode)
						{
							// On success the chain moves on. On failure prevNode is kept, so the
							// next room tries to link from the same node.
							bool isOk = newGrid.ConnectInOutNodes(prevNode, nextNode, Vector3.zero);
							if(isOk)
							{
								prevNode = nextNode;
								prevRoom = room;
								prevGrid = newGrid;
								nextNode = null;
							}
						}
					}
				}
			}
		}

		void ProcessZoneRoomsForSubNetGrid(GameZone zone,
			ref NetSubSpace subnet, ref NetSubGrid subGrid,
			ref RoomGameZone prevRoomZone, ref RoomGrid prevRoomGrid)
		{
			float area = 0;
			int number = 0;
			for(int i = 0; i < zone.rooms.Count; i++)
			{
				RoomGameZone roomZone = zone.rooms[i];
				var room = roomZone.room;
				if(!room)
					continue;

				// A cell off the main path is treated as a spare room. It is parented to the zone
				// and joins no subgrid.
				Cell corridor = !floorGen ? null : floorGen.CellDatabase[room.key];
				if(corridor != null)
				{
					// case of a corridor
					if(corridor.isMainPath == false)
					{
						// handle spare room case
						NetSubSpace visitedSubnet = zone.subSpaces.Count < 1 ? subnet : zone.subSpaces[0];
						if(visitedSubnet && !room.isOpen)
						{
							Rect overlap = room.surfaceRect.OverlappingRect(visitedSubnet.inRoom.surfaceRect);
							if(!overlap.IsInversed() && (overlap.size.x > 0 || overlap.size.y > 0))
							{
								// in-out case, spare room is corridor's outRoom
								visitedSubnet.spareRoom = room;
							}
							else
							{
								// The loop covers the directions from North to West in enum order.
								for(int j = (int)CellDirection.North; j <= (int)CellDirection.West; j++)
								{
									foreach(var e in corridor.edges[j])
									{
										if(e.otherCell.isMainPath && e.otherCell.isOpen && e.otherCell.HasDoorConnectedTo(visitedSubnet.inRoom.key))
										{
											// edge spare room case
											visitedSubnet.spareRoom = room;
										}
									}
								}
							}

						}

						room.transform.parent = zone.transform;
						// skip this room
						continue;
					}
				}

				RoomGrid roomGrid = room.GetComponent<RoomGrid>();

				// case of a room
				if(subnet != null)
				{
					// check area surface constraint
					if(((prevRoomZone == null || roomZone.zone == prevRoomZone.zone) && area < maxNetSubGridArea) ||
						room.isOpen)
					{
						subnet.bounds = subnet.bounds.Expanded(room.surfaceRect);
					}
					else
					{
						// The out room of the closed subnet is the last room that joined it.
						subnet.outRoom = prevRoomZone ? prevRoomZone.room : null;

						GameZone curGameZone = subnet.GetComponentInParent<GameZone>();
						if(curGameZone)
							curGameZone.RegisterSubSpace(subnet);

						subnet = null;
						subGrid = null;
						area = 0;
					}
				}

				// check if subnet is opened
				if(subnet == null)
				{
					area = 0;
					// The counter is local, so subnet names restart at zero for each zone. The
					// position is set before parenting, so it acts as a world position and
					// assigning the parent keeps it.
					subnet = new GameObject("NetGrid" + (number++) + "-" + zone.name).AddComponent<NetSubSpace>();
					subnet.transform.localPosition = new Vector3(zone.surface.center.x, 0f, zone.surface.center.y);
					subnet.transform.parent = zone.transform;
					subnet.zone = zone;
					subnet.inRoom = room;
					subGrid = subnet.CreateNetSubGrid(zone.m_netGrid);
				}

				subGrid.Register(roomGrid);
				area += room.surfaceRect.Area();
				room.transform.parent = subnet.transform;

				prevRoomZone = roomZone;
				// A room without a RoomGrid leaves the previous grid unchanged.
				if(roomGrid)
					prevRoomGrid = roomGrid;
			}
		}

		void SpawnFirewall(CellRoom prevRoom, RoomGrid prevRoomGrid, CellRoom room)
		{
			if(!prefabFirewall)
				return;

			// firewall
			Vector3 position = Vector3.zero;
			Quaternion quat = Quaternion.identity;
			if(floorGen)
			{
				CellDirection dir = CellDirection.North;
				// Without an in portal, the firewall sits at the transform's origin with no
				// rotation.
				Vector2 portalPos = room.surfaceRect.center;
				Vector2 roomPos = room.surfaceRect.center;
				Cell portal = null;
				float size = 2f;
				Vector2 right = Vector2.left;
				Vector2 up = Vector2.up;
				if(room.hasInPortal && floorGen.CellDatabase.TryGetValue(room.portalInKey, out portal))
				{
					var p = (PortalCell)portal;
					portalPos = portal.surface.center;
					up = (room.surfaceRect.center - portalPos).normalized;
					right = (portal.surface.max - portal.surface.min).normalized;
					// The rotation is flipped when the portal's front cell is this room itself.
					dir = p.frontCell != room.key ? p.frontDir : p.frontDir.Opposite();
					quat = Quaternion.LookRotation(dir.ToVector2XZ(), Vector3.up);
					position = new Vector2XZ(portalPos + Vector2.left * size); // left or anything, it will look the back of it
				}

				Cell outPortal = null;
				if(room.hasOutPortal && floorGen.CellDatabase.TryGetValue(room.portalOutKey, out outPortal))
				{
					up = (outPortal.surface.center - portalPos).normalized;
					// The offset side follows the sign of the dot product: with up·right above
					// zero the firewall is moved by -right, otherwise by right, 2 units from the
					// portal centre.
					position = new Vector2XZ((portalPos + (Vector2.Dot(up, right) > 0f ? -right : right) * size)); // left or anything, it will look the back of it
				}
			}

			// spawn firewall
			var firewall = InstanceManager.Spawn(
				prefabFirewall.transform, prefabFirewall.transform.localPosition + position, quat,
				prefabFirewall.transform.localScale, prevRoom.key, "Modules".GetStableHashCode(), null);
			// The firewall goes under the room's child module if there is one, otherwise under the
			// room. Its NetNode joins the previous room's grid.
			if(firewall)
			{
				var gen = prevRoom.GetComponent<RoomGenerator>();
				if(gen && gen.childModule)
					firewall.transform.parent = gen.childModule;
				else
					firewall.transform.parent = prevRoom.transform;

				prevRoomGrid.Register(firewall.GetComponent<NetNode>());
			}
		}

		/// <summary>
		/// Links node to netServer. When node is the server itself, it links to the previous server
		/// instead and returns false if there is none. The link goes into this grid and into the
		/// grid of the other endpoint, and both endpoints register it.
		/// </summary>
		public bool SetupZoneServerNetLink(NetLink netLink, NetNode node, NetNode prevNetServer, NetNode netServer)
		{
			if(node == netServer)
			{
				if(prevNetServer == null)
					return false;
				
				netLink.netNodes[0] = node;
				netLink.netNodes[1] = prevNetServer;

				links.Add(netLink);
				prevNetServer.netGrid.links.Add(netLink);
				netLink.netGrid = prevNetServer.netGrid;
			}
			else
			{
				netLink.netNodes[0] = node;
				netLink.netNodes[1] = netServer;

				links.Add(netLink);
				node.netGrid.links.Add(netLink);
				netLink.netGrid = node.netGrid;
			}

			netLink.netNodes[0].RegisterLink(netLink);
			netLink.netNodes[1].RegisterLink(netLink);
			return true;

		}

		/// <summary>
		/// Setups the neighbor netgrid spawn point
		/// </summary>
		/// <param name="entryPoint">Entry point.</param>
		/// <param name="toNet">To net.</param>
		public void SetupEntryPoint(NetNode entryPoint, NetGrid toNet)
		{
			if(entryPoint == null || toNet == null)
				return;

			Connectable entryConnect = entryPoint.GetComponent<Connectable>();
			if(entryConnect == null)
				return;

			NetSubGrid subNetGrid = toNet as NetSubGrid;
			if(subNetGrid == null)
				return;

			var src = transform.position;
			NetNode target = null;
			int dim = 0;
			NetLink link = subNetGrid.FindNearestLinkOnHull(src, out dim);

			NetNode node = null;
			if(link != null)
				node = link.FindNearestNode(src);

			if(node != null)
				target = node;
		}

		public override void RegisterNeighbor(NetPin pin)
		{
		}

		public override void UnregisterNeighbor(NetPin pin)
		{
		}

		public static void CreateTriggerDelegatesForZoneServer(NetNode netServer, NetGrid zoneNetGrid)
		{
			if(netServer == null || zoneNetGrid == null)
				return;
		}

		/// <summary>
		/// Subscribed in Awake and removed in OnDestroy, so grids left over from an unloading game
		/// give up their nodes and links.
		/// </summary>
		protected void HandleGameUnloading()
		{
			nodes.Clear();
			links.Clear();
		}

		protected override void Awake()
		{
			base.Awake();

			GameEvents.GameUnloading += HandleGameUnloading;
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
			
			GameEvents.GameUnloading -= HandleGameUnloading;
		}
	}
}
