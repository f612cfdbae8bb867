// Stand-in for the Unity engine (UnityEngine.Networking, UNet HLAPI): ClientScene — the client's view: local players, readiness, registered prefabs, and the objects the server spawned (instantiated here, or shared with the server on the host).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Networking.NetworkSystem;

namespace UnityEngine.Networking
{
	public class ClientScene
	{
		static readonly List<PlayerController> s_LocalPlayers = new List<PlayerController>();
		static readonly Dictionary<NetworkInstanceId, NetworkIdentity> s_Objects = new Dictionary<NetworkInstanceId, NetworkIdentity>();
		static readonly Dictionary<string, GameObject> s_Prefabs = new Dictionary<string, GameObject>();
		static Dictionary<uint, NetworkIdentity> s_SpawnableObjects = new Dictionary<uint, NetworkIdentity>();
		static NetworkConnection s_ReadyConnection;
		static bool s_IsReady;

		ClientScene() { }

		public static List<PlayerController> localPlayers { get { return s_LocalPlayers; } }
		public static bool ready { get { return s_IsReady; } }
		public static NetworkConnection readyConnection { get { return s_ReadyConnection; } }
		public static Dictionary<NetworkInstanceId, NetworkIdentity> objects { get { return s_Objects; } }

		internal static NetworkConnection localClientConnection
		{
			get
			{
				foreach (NetworkClient c in NetworkClient.allClients)
					if (c is LocalClient) return c.connection;
				return null;
			}
		}

		// --- players and readiness -----------------------------------------------------------------
		public static bool AddPlayer(short playerControllerId) { return AddPlayer(null, playerControllerId, null); }

		public static bool AddPlayer(NetworkConnection readyConn, short playerControllerId) { return AddPlayer(readyConn, playerControllerId, null); }

		public static bool AddPlayer(NetworkConnection readyConn, short playerControllerId, MessageBase extraMessage)
		{
			// UNet also rejects an id above PlayerController.MaxPlayersPerClient, which is 32;
			// this stub sets no upper bound.
			if (playerControllerId < 0)
			{
				Debug.LogError("ClientScene::AddPlayer: playerControllerId of " + playerControllerId + " is negative");
				return false;
			}
			PlayerController existing;
			if (playerControllerId < s_LocalPlayers.Count && (existing = s_LocalPlayers[playerControllerId]) != null && existing.IsValid && existing.gameObject != null)
			{
				Debug.LogError("ClientScene::AddPlayer: playerControllerId of " + playerControllerId + " already in use.");
				return false;
			}
			if (!s_IsReady)
			{
				if (readyConn == null)
				{
					Debug.LogError("Must call AddPlayer() with a connection the first time to become ready.");
					return false;
				}
				Ready(readyConn);
			}
			AddPlayerMessage msg = new AddPlayerMessage();
			msg.playerControllerId = playerControllerId;
			if (extraMessage != null)
			{
				NetworkWriter writer = new NetworkWriter();
				extraMessage.Serialize(writer);
				msg.msgData = writer.ToArray();
				msg.msgSize = msg.msgData.Length;
			}
			s_ReadyConnection.Send(MsgType.AddPlayer, msg);
			return true;
		}

		public static bool Ready(NetworkConnection conn)
		{
			if (s_IsReady)
			{
				Debug.LogError("A connection has already been set as ready. There can only be one.");
				return false;
			}
			// UNet logs an error for a null connection here; this stub returns false without a
			// message.
			if (conn == null) return false;
			s_ReadyConnection = conn;
			s_IsReady = true;
			PrepareToSpawnSceneObjects();
			conn.isReady = true;
			conn.Send(MsgType.Ready, new EmptyMessage());
			return true;
		}

		internal static void SetNotReady()
		{
			s_IsReady = false;
		}

		internal static void InternalAddPlayer(NetworkIdentity view, short playerControllerId)
		{
			while (playerControllerId >= s_LocalPlayers.Count) s_LocalPlayers.Add(new PlayerController());
			PlayerController player = new PlayerController(view.gameObject, playerControllerId);
			s_LocalPlayers[playerControllerId] = player;
			if (s_ReadyConnection != null) s_ReadyConnection.AddPlayerController(player);
		}

		internal static void HandleClientDisconnect(NetworkConnection conn)
		{
			if (conn != null && s_ReadyConnection == conn && s_IsReady)
			{
				s_IsReady = false;
				s_ReadyConnection = null;
			}
		}

		internal static void ClearPrefabs() { s_Prefabs.Clear(); }

		internal static void Shutdown()
		{
			s_Objects.Clear();
			s_SpawnableObjects.Clear();
			s_LocalPlayers.Clear();
			s_ReadyConnection = null;
			s_IsReady = false;
		}

		// --- prefabs -----------------------------------------------------------------------------------
		// A prefab is known by the key its NetworkIdentity carries, its name unless set before.
		public static void RegisterPrefab(GameObject prefab)
		{
			NetworkIdentity uv = prefab == null ? null : prefab.GetComponent<NetworkIdentity>();
			if (uv == null)
			{
				Debug.LogError("Could not register '" + (prefab == null ? "null" : prefab.name) + "' since it contains no NetworkIdentity component");
				return;
			}
			// UNet keys prefabs by a NetworkHash128 assetId; here the key is a string, so the
			// server's spawn message must carry the same string.
			if (string.IsNullOrEmpty(uv.m_AssetId)) uv.m_AssetId = uv.assetKey;
			s_Prefabs[uv.m_AssetId] = prefab;
		}

		internal static bool IsPrefab(GameObject go)
		{
			foreach (GameObject prefab in s_Prefabs.Values)
				if (prefab == go) return true;
			return false;
		}

		// --- objects -----------------------------------------------------------------------------------
		public static GameObject FindLocalObject(NetworkInstanceId netId)
		{
			NetworkIdentity uv;
			if (s_Objects.TryGetValue(netId, out uv) && uv != null) return uv.gameObject;
			return null;
		}

		internal static void SetLocalObject(NetworkInstanceId netId, GameObject obj)
		{
			if (obj == null) { s_Objects.Remove(netId); return; }
			s_Objects[netId] = obj.GetComponent<NetworkIdentity>();
		}

		internal static void ForgetObject(NetworkIdentity uv)
		{
			NetworkIdentity known;
			if (s_Objects.TryGetValue(uv.netId, out known) && ReferenceEquals(known, uv)) s_Objects.Remove(uv.netId);
		}

		// Destroys the objects the server spawned on this client; objects of the scene stay, unspawned,
		// until the server names them again. While this process hosts, the server's objects stay.
		public static void DestroyAllClientObjects()
		{
			foreach (NetworkIdentity uv in new List<NetworkIdentity>(s_Objects.Values))
			{
				if (uv == null || uv.gameObject == null) continue;
				if (uv.isServer) continue;
				uv.ClearClientState();
				// UNet deactivates such a scene object instead, and first offers each object to
				// any unspawn handler; here scene objects stay active.
				if (uv.m_SceneId == 0) Object.Destroy(uv.gameObject);
				else uv.SetNetworkInstanceId(NetworkInstanceId.Zero);
			}
			s_Objects.Clear();
		}

		// Scene objects not spawned yet, by the scene id the server will name them with.
		static void PrepareToSpawnSceneObjects()
		{
			s_SpawnableObjects = new Dictionary<uint, NetworkIdentity>();
			if (NetworkServer.active) return;
			foreach (NetworkIdentity uv in SceneObjects.Collect())
				s_SpawnableObjects[uv.m_SceneId] = uv;
		}

		// --- message handlers ----------------------------------------------------------------------
		internal static void RegisterSystemHandlers(NetworkClient client, bool localClient)
		{
			// localClient is ignored: UNet registers separate handlers for a host's local client
			// and also handles messages such as ObjectHide and SyncEvent, which get no handler
			// here.
			client.RegisterHandlerSafe(MsgType.ObjectSpawn, OnObjectSpawn);
			client.RegisterHandlerSafe(MsgType.ObjectSpawnScene, OnObjectSpawnScene);
			client.RegisterHandlerSafe(MsgType.ObjectDestroy, OnObjectDestroy);
			client.RegisterHandlerSafe(MsgType.Owner, OnOwnerMessage);
			client.RegisterHandlerSafe(MsgType.LocalClientAuthority, OnClientAuthority);
			client.RegisterHandlerSafe(MsgType.UpdateVars, OnUpdateVarsMessage);
			client.RegisterHandlerSafe(MsgType.Rpc, OnRPCMessage);
			client.RegisterHandlerSafe(MsgType.SyncList, OnSyncListMessage);
		}

		static void OnObjectSpawn(NetworkMessage netMsg)
		{
			NetworkReader reader = netMsg.reader;
			NetworkInstanceId netId = reader.ReadNetworkId();
			string assetKey = reader.ReadString();
			Vector3 position = reader.ReadVector3();
			Quaternion rotation = reader.ReadQuaternion();
			NetworkIdentity uv;
			if (s_Objects.TryGetValue(netId, out uv) && uv != null)
			{
				ApplySpawnPayload(uv, position, rotation, reader, netId, netMsg.conn);
				return;
			}
			GameObject prefab;
			// When no prefab matches, UNet also tries handlers set with RegisterSpawnHandler; this
			// stub has none.
			if (!s_Prefabs.TryGetValue(assetKey, out prefab) || prefab == null)
			{
				Debug.LogError("Failed to spawn server object, assetId=" + assetKey + " netId=" + netId);
				return;
			}
			GameObject obj = (GameObject)Object.Instantiate(prefab, position, rotation);
			uv = obj.GetComponent<NetworkIdentity>();
			uv.ClaimState();
			ApplySpawnPayload(uv, position, rotation, reader, netId, netMsg.conn);
		}

		static void OnObjectSpawnScene(NetworkMessage netMsg)
		{
			NetworkReader reader = netMsg.reader;
			NetworkInstanceId netId = reader.ReadNetworkId();
			uint sceneId = reader.ReadPackedUInt32();
			Vector3 position = reader.ReadVector3();
			Quaternion rotation = reader.ReadQuaternion();
			NetworkIdentity uv;
			if (!(s_Objects.TryGetValue(netId, out uv) && uv != null))
			{
				if (!s_SpawnableObjects.TryGetValue(sceneId, out uv) || uv == null)
				{
					Debug.LogError("Spawn scene object not found for " + sceneId);
					return;
				}
				s_SpawnableObjects.Remove(sceneId);
			}
			ApplySpawnPayload(uv, position, rotation, reader, netId, netMsg.conn);
		}

		static void ApplySpawnPayload(NetworkIdentity uv, Vector3 position, Quaternion rotation, NetworkReader reader, NetworkInstanceId netId, NetworkConnection conn)
		{
			if (!uv.gameObject.activeSelf) uv.gameObject.SetActive(true);
			uv.transform.position = position;
			uv.transform.rotation = rotation;
			uv.OnDeserializeAll(reader, true);
			uv.SetNetworkInstanceId(netId);
			SetLocalObject(netId, uv.gameObject);
			uv.SetConnectionToServer(conn);
			uv.OnStartClient();
		}

		static void OnObjectDestroy(NetworkMessage netMsg)
		{
			NetworkInstanceId netId = netMsg.reader.ReadNetworkId();
			NetworkIdentity uv;
			if (!s_Objects.TryGetValue(netId, out uv) || uv == null) return;
			s_Objects.Remove(netId);
			if (uv.isServer) return;
			uv.OnNetworkDestroy();
			uv.ClearClientState();
			Object.Destroy(uv.gameObject);
		}

		static void OnOwnerMessage(NetworkMessage netMsg)
		{
			NetworkInstanceId netId = netMsg.reader.ReadNetworkId();
			short playerControllerId = (short)netMsg.reader.ReadPackedUInt32();
			NetworkIdentity uv;
			if (!s_Objects.TryGetValue(netId, out uv) || uv == null)
			{
				// UNet keeps an owner message for an object not yet spawned and applies it once
				// the object arrives; here it is dropped.
				Debug.LogError("Owner message for unknown object " + netId);
				return;
			}
			uv.SetConnectionToServer(netMsg.conn);
			InternalAddPlayer(uv, playerControllerId);
			uv.SetLocalPlayer(playerControllerId);
		}

		static void OnClientAuthority(NetworkMessage netMsg)
		{
			NetworkInstanceId netId = netMsg.reader.ReadNetworkId();
			bool authority = netMsg.reader.ReadBoolean();
			NetworkIdentity uv;
			if (s_Objects.TryGetValue(netId, out uv) && uv != null) uv.ForceAuthority(authority);
		}

		static void OnUpdateVarsMessage(NetworkMessage netMsg)
		{
			NetworkInstanceId netId = netMsg.reader.ReadNetworkId();
			NetworkIdentity uv;
			if (s_Objects.TryGetValue(netId, out uv) && uv != null)
			{
				if (!uv.isServer) uv.OnDeserializeAll(netMsg.reader, false);
			}
			else Debug.LogWarning("Did not find target for sync message for " + netId);
		}

		// [packed hash][netId][args]
		static void OnRPCMessage(NetworkMessage netMsg)
		{
			int cmdHash = (int)netMsg.reader.ReadPackedUInt32();
			NetworkInstanceId netId = netMsg.reader.ReadNetworkId();
			NetworkIdentity uv;
			if (s_Objects.TryGetValue(netId, out uv) && uv != null) uv.HandleRPC(cmdHash, netMsg.reader);
			else Debug.LogWarning("Did not find target for RPC message for " + netId);
		}

		// [netId][packed hash][list operation]
		static void OnSyncListMessage(NetworkMessage netMsg)
		{
			NetworkInstanceId netId = netMsg.reader.ReadNetworkId();
			int cmdHash = (int)netMsg.reader.ReadPackedUInt32();
			NetworkIdentity uv;
			if (s_Objects.TryGetValue(netId, out uv) && uv != null)
			{
				if (!uv.isServer) uv.HandleSyncList(cmdHash, netMsg.reader);
			}
			else Debug.LogWarning("Did not find target for SyncList message for " + netId);
		}
	}

	// Objects of the loaded scenes that no one has spawned: numbered 1..n by their path in the
	// hierarchy and the order they were made in, which are the same in every process that built the scene.
	internal static class SceneObjects
	{
		/// <summary>
		/// UNet stores each scene id with the scene when the scene is built; here ids are given at
		/// run time, anew each time this runs.
		/// </summary>
		internal static List<NetworkIdentity> Collect()
		{
			List<KeyValuePair<string, NetworkIdentity>> found = new List<KeyValuePair<string, NetworkIdentity>>();
			foreach (NetworkIdentity uv in Object.FindObjectsOfType<NetworkIdentity>())
			{
				if (!uv.netId.IsEmpty() || uv.gameObject.name.EndsWith("(Clone)") || ClientScene.IsPrefab(uv.gameObject)) continue;
				found.Add(new KeyValuePair<string, NetworkIdentity>(PathOf(uv.transform), uv));
			}
			// Same paths keep the order the objects were made in (a stable sort).
			found = found.OrderBy(kv => kv.Key, StringComparer.Ordinal).ToList();
			List<NetworkIdentity> result = new List<NetworkIdentity>();
			uint id = 1;
			foreach (KeyValuePair<string, NetworkIdentity> kv in found)
			{
				kv.Value.ClaimState();
				kv.Value.m_SceneId = id++;
				result.Add(kv.Value);
			}
			return result;
		}

		static string PathOf(Transform t)
		{
			string path = "";
			for (; t != null; t = t.parent)
				path = t.gameObject.name + "/" + path;
			return path;
		}
	}
}
