// Stand-in for the Unity engine (UnityEngine.Networking, UNet HLAPI): NetworkServer — the server side of the high-level API: connections (the host's own client as connection 0, TCP peers, external connections), spawned objects, players, readiness, commands, and state sent to clients.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine.Networking.NetworkSystem;

namespace UnityEngine.Networking
{
	public sealed class NetworkServer
	{
		sealed class ServerSimpleWrapper : NetworkServerSimple
		{
			public override void OnConnected(NetworkConnection conn) { NetworkServer.OnConnected(conn); }
			public override void OnDisconnected(NetworkConnection conn) { NetworkServer.OnDisconnected(conn); }
		}

		static ServerSimpleWrapper s_Simple = new ServerSimpleWrapper();
		static bool s_Active;
		static bool s_LocalClientActive;
		static bool s_DontListen;
		static LocalConnectionToClient s_LocalConnection;
		static uint s_NextNetId = 1;
		static readonly Dictionary<NetworkInstanceId, NetworkIdentity> s_Objects = new Dictionary<NetworkInstanceId, NetworkIdentity>();
		static readonly HashSet<NetworkConnection> s_ExternalConnections = new HashSet<NetworkConnection>();
		static readonly NetworkWriter s_Writer = new NetworkWriter();

		NetworkServer() { }

		public static bool active { get { return s_Active; } }
		public static bool localClientActive { get { return s_LocalClientActive; } }
		public static bool dontListen { get { return s_DontListen; } set { s_DontListen = value; } }
		public static int listenPort { get { return s_Simple.listenPort; } }
		public static ReadOnlyCollection<NetworkConnection> connections { get { return s_Simple.connections; } }
		public static Dictionary<NetworkInstanceId, NetworkIdentity> objects { get { return s_Objects; } }

		// --- start / stop ----------------------------------------------------------------------------
		public static bool Listen(int serverPort)
		{
			if (!s_DontListen && !s_Simple.Listen(serverPort)) return false;
			s_Active = true;
			RegisterMessageHandlers();
			NetworkPump.Ensure();
			return true;
		}

		static void RegisterMessageHandlers()
		{
			s_Simple.RegisterHandler(MsgType.Ready, OnClientReadyMessage);
			s_Simple.RegisterHandler(MsgType.Command, OnCommandMessage);
			s_Simple.RegisterHandler(MsgType.RemovePlayer, OnRemovePlayerMessage);
		}

		public static void Shutdown()
		{
			s_Simple.Stop();
			s_Simple = new ServerSimpleWrapper();
			s_DontListen = false;
			s_Active = false;
			s_LocalClientActive = false;
			s_LocalConnection = null;
			s_ExternalConnections.Clear();
			foreach (NetworkIdentity uv in new List<NetworkIdentity>(s_Objects.Values))
				if (uv != null) uv.ClearServerState();
			s_Objects.Clear();
		}

		// Forgets the handlers and connections of a previous session, keeping nothing running.
		public static void Reset()
		{
			bool keepDontListen = s_DontListen;
			Shutdown();
			s_DontListen = keepDontListen;
		}

		public static void RegisterHandler(short msgType, NetworkMessageDelegate handler) { s_Simple.RegisterHandler(msgType, handler); }

		public static void UnregisterHandler(short msgType) { s_Simple.UnregisterHandler(msgType); }

		// --- connections -----------------------------------------------------------------------------
		internal static void Update()
		{
			if (!s_Active) return;
			s_Simple.Update();
			foreach (NetworkIdentity uv in new List<NetworkIdentity>(s_Objects.Values))
				if (uv != null && !uv.serverOnly) uv.UNetUpdate(s_Writer);
			foreach (NetworkConnection conn in s_Simple.connections.ToArrayFix())
				if (conn != null) conn.FlushChannels();
		}

		static void OnConnected(NetworkConnection conn) { conn.InvokeHandlerNoData(MsgType.Connect); }

		static void OnDisconnected(NetworkConnection conn)
		{
			conn.InvokeHandlerNoData(MsgType.Disconnect);
			if (conn.playerControllers.Count > 0)
				Debug.LogWarning("Player not destroyed when connection disconnected.");
			s_ExternalConnections.Remove(conn);
		}

		internal static int AddLocalClient(LocalClient localClient)
		{
			// Like the engine's, the local connection has id 0 and no transport host (hostId -1), so
			// it never shares a hostId with a remote peer.
			s_LocalConnection = new LocalConnectionToClient(localClient);
			s_LocalConnection.connectionId = 0;
			if (!s_Simple.SetConnectionAtIndex(s_LocalConnection))
			{
				Debug.LogError("Local connection already exists");
				return -1;
			}
			s_LocalClientActive = true;
			OnConnected(s_LocalConnection);
			return 0;
		}

		internal static void RemoveLocalClient()
		{
			if (s_LocalConnection == null) return;
			s_Simple.RemoveConnectionAtIndex(0);
			s_LocalConnection = null;
			s_LocalClientActive = false;
		}

		internal static void InvokeBytesFromLocalClient(byte[] bytes, int numBytes, int channelId)
		{
			if (s_LocalConnection != null) s_LocalConnection.TransportRecieve(bytes, numBytes, channelId);
		}

		// A connection brought by its own transport (hole punch, relay): its owner feeds it bytes.
		public static bool AddExternalConnection(NetworkConnection conn)
		{
			if (conn == null) return false;
			if (!s_Simple.SetConnectionAtIndex(conn))
			{
				Debug.LogWarning("AddExternalConnection failed, already connection for id:" + conn.connectionId);
				return false;
			}
			s_ExternalConnections.Add(conn);
			OnConnected(conn);
			return true;
		}

		// --- sending ---------------------------------------------------------------------------------
		public static bool SendToAll(short msgType, MessageBase msg)
		{
			bool result = true;
			foreach (NetworkConnection conn in s_Simple.connections.ToArrayFix())
				if (conn != null) result &= conn.Send(msgType, msg);
			return result;
		}

		/// <summary>
		/// contextObj is ignored in this stub, so every ready connection gets the message. Unity
		/// sends only to the observers of contextObj's NetworkIdentity when contextObj is given,
		/// and to all ready connections only when it is null.
		/// </summary>
		public static bool SendToReady(GameObject contextObj, short msgType, MessageBase msg)
		{
			bool result = true;
			foreach (NetworkConnection conn in s_Simple.connections.ToArrayFix())
				if (conn != null && conn.isReady) result &= conn.Send(msgType, msg);
			return result;
		}

		// State updates skip the host's own client, which shares the server's objects.
		internal static void SendWriterToReady(NetworkIdentity uv, NetworkWriter writer, int channelId, bool includeLocal)
		{
			if (uv != null && uv.serverOnly) return;
			foreach (NetworkConnection conn in s_Simple.connections.ToArrayFix())
			{
				if (conn == null || !conn.isReady) continue;
				if (!includeLocal && conn is LocalConnectionToClient) continue;
				conn.SendWriter(writer, channelId);
			}
		}

		// --- readiness -------------------------------------------------------------------------------
		static void OnClientReadyMessage(NetworkMessage netMsg) { SetClientReady(netMsg.conn); }

		public static void SetClientReady(NetworkConnection conn)
		{
			if (conn.isReady) return;
			conn.isReady = true;
			if (conn is LocalConnectionToClient)
			{
				// The host's client takes the server's objects as they are.
				foreach (NetworkIdentity uv in new List<NetworkIdentity>(s_Objects.Values))
					if (uv != null && uv.gameObject.activeSelf) StartOnLocalClient(uv);
				return;
			}
			// Unlike Unity, this stub sends no ObjectSpawnStarted or ObjectSpawnFinished messages
			// around these spawns and makes no observer check. A remote peer that turns ready
			// therefore gets a spawn for every active object that is not server-only.
			foreach (NetworkIdentity uv in new List<NetworkIdentity>(s_Objects.Values))
				if (uv != null && uv.gameObject.activeSelf && !uv.serverOnly) SendSpawnMessage(uv, conn);
		}

		public static void SetAllClientsNotReady()
		{
			foreach (NetworkConnection conn in s_Simple.connections.ToArrayFix())
				if (conn != null) SetClientNotReady(conn);
		}

		public static void SetClientNotReady(NetworkConnection conn)
		{
			if (!conn.isReady) return;
			conn.isReady = false;
			conn.Send(MsgType.NotReady, new EmptyMessage());
		}

		// --- commands --------------------------------------------------------------------------------
		// [packed hash][netId][args]; only the connection that owns the object may command it.
		static void OnCommandMessage(NetworkMessage netMsg)
		{
			int cmdHash = (int)netMsg.reader.ReadPackedUInt32();
			NetworkInstanceId netId = netMsg.reader.ReadNetworkId();
			NetworkIdentity uv;
			if (!s_Objects.TryGetValue(netId, out uv) || uv == null)
			{
				Debug.LogWarning("Instance not found when handling Command message [netId=" + netId + "]");
				return;
			}
			if (uv.connectionToClient != netMsg.conn && uv.clientAuthorityOwner != netMsg.conn)
			{
				Debug.LogWarning("Command for object without authority [netId=" + netId + "]");
				return;
			}
			uv.HandleCommand(cmdHash, netMsg.reader);
		}

		// --- objects ---------------------------------------------------------------------------------
		internal static NetworkInstanceId NextNetId() { return new NetworkInstanceId(s_NextNetId++); }

		internal static void SetLocalObjectOnServer(NetworkInstanceId netId, GameObject obj)
		{
			s_Objects[netId] = obj.GetComponent<NetworkIdentity>();
		}

		public static GameObject FindLocalObject(NetworkInstanceId netId)
		{
			NetworkIdentity uv;
			if (s_Objects.TryGetValue(netId, out uv) && uv != null) return uv.gameObject;
			return null;
		}

		public static void Spawn(GameObject obj)
		{
			if (!VerifyCanSpawn(obj)) return;
			SpawnObject(obj);
		}

		public static bool SpawnWithClientAuthority(GameObject obj, NetworkConnection conn)
		{
			if (conn == null || !conn.isReady)
			{
				Debug.LogError("SpawnWithClientAuthority NetworkConnection is not ready!");
				return false;
			}
			Spawn(obj);
			NetworkIdentity uv = obj.GetComponent<NetworkIdentity>();
			if (uv == null || !uv.isServer) return false;
			return uv.AssignClientAuthority(conn);
		}

		static bool VerifyCanSpawn(GameObject obj)
		{
			if (obj == null) { Debug.LogError("SpawnObject object is null"); return false; }
			if (!s_Active) { Debug.LogError("SpawnObject for " + obj + ", NetworkServer is not active. Cannot spawn objects without an active server."); return false; }
			return true;
		}

		internal static void SpawnObject(GameObject obj)
		{
			NetworkIdentity uv = obj.GetComponent<NetworkIdentity>();
			if (uv == null)
			{
				Debug.LogError("SpawnObject " + obj + " has no NetworkIdentity. Please add a NetworkIdentity to " + obj);
				return;
			}
			uv.ClaimState();
			uv.OnStartServer(false);
			if (uv.serverOnly) return;
			// Unity rebuilds the object's observers and sends the spawn only to them. This stub
			// keeps no observers, so every ready connection is reached.
			foreach (NetworkConnection conn in s_Simple.connections.ToArrayFix())
			{
				if (conn == null || !conn.isReady) continue;
				if (conn is LocalConnectionToClient) StartOnLocalClient(uv);
				else SendSpawnMessage(uv, conn);
			}
		}

		static void StartOnLocalClient(NetworkIdentity uv)
		{
			ClientScene.SetLocalObject(uv.netId, uv.gameObject);
			uv.SetConnectionToServer(ClientScene.localClientConnection);
			uv.OnStartClient();
		}

		// [netId][prefab key | scene id][position][rotation][initial state of every behaviour]
		internal static void SendSpawnMessage(NetworkIdentity uv, NetworkConnection conn)
		{
			NetworkWriter writer = new NetworkWriter();
			writer.StartMessage(uv.m_SceneId != 0 ? MsgType.ObjectSpawnScene : MsgType.ObjectSpawn);
			writer.Write(uv.netId);
			if (uv.m_SceneId != 0) writer.WritePackedUInt32(uv.m_SceneId);
			else writer.Write(uv.assetKey);
			writer.Write(uv.transform.position);
			writer.Write(uv.transform.rotation);
			uv.OnSerializeAll(writer, true);
			writer.FinishMessage();
			conn.SendWriter(writer, Channels.DefaultReliable);
		}

		internal static void SendAuthority(NetworkConnection conn, NetworkIdentity uv, bool authority)
		{
			if (conn is LocalConnectionToClient)
			{
				if (authority) uv.ForceAuthority(true);
				return;
			}
			NetworkWriter writer = new NetworkWriter();
			writer.StartMessage(MsgType.LocalClientAuthority);
			writer.Write(uv.netId);
			writer.Write(authority);
			writer.FinishMessage();
			conn.SendWriter(writer, Channels.DefaultReliable);
		}

		public static void Destroy(GameObject obj)
		{
			if (obj == null) return;
			NetworkIdentity uv = obj.GetComponent<NetworkIdentity>();
			if (uv == null) { Debug.LogError("NetworkServer.Destroy " + obj + " has no NetworkIdentity"); return; }
			DestroyObject(uv, true);
		}

		internal static void DestroyObject(NetworkIdentity uv, bool destroyServerObject)
		{
			if (uv.netId.IsEmpty() || !s_Objects.ContainsKey(uv.netId)) return;
			s_Objects.Remove(uv.netId);
			uv.ClearClientOwner();
			NetworkWriter writer = new NetworkWriter();
			writer.StartMessage(MsgType.ObjectDestroy);
			writer.Write(uv.netId);
			writer.FinishMessage();
			SendWriterToReady(uv, writer, Channels.DefaultReliable, false);
			uv.OnNetworkDestroy();
			if (s_LocalClientActive) ClientScene.ForgetObject(uv);
			if (destroyServerObject) Object.Destroy(uv.gameObject);
		}

		// Objects that belong to the loaded scene become spawned, with the ids both sides agree on.
		public static bool SpawnObjects()
		{
			if (!s_Active) return true;
			foreach (NetworkIdentity uv in SceneObjects.Collect())
				Spawn(uv.gameObject);
			return true;
		}

		// --- players ---------------------------------------------------------------------------------
		static void OnRemovePlayerMessage(NetworkMessage netMsg)
		{
			RemovePlayerMessage msg = netMsg.ReadMessage<RemovePlayerMessage>();
			PlayerController player;
			netMsg.conn.GetPlayerController(msg.playerControllerId, out player);
			if (player != null)
			{
				netMsg.conn.RemovePlayerController(msg.playerControllerId);
				Destroy(player.gameObject);
			}
			else Debug.LogError("Received remove player message but could not find the player ID: " + msg.playerControllerId);
		}

		public static bool AddPlayerForConnection(NetworkConnection conn, GameObject player, short playerControllerId)
		{
			NetworkIdentity uv = player == null ? null : player.GetComponent<NetworkIdentity>();
			if (uv == null)
			{
				Debug.Log("AddPlayer: playerGameObject has no NetworkIdentity. Please add a NetworkIdentity to " + player);
				return false;
			}
			PlayerController existing;
			if (conn.GetPlayerController(playerControllerId, out existing))
			{
				Debug.Log("AddPlayer: player object already exists for playerControllerId of " + playerControllerId);
				return false;
			}
			return SetPlayerForConnection(conn, player, uv, playerControllerId);
		}

		public static bool ReplacePlayerForConnection(NetworkConnection conn, GameObject player, short playerControllerId)
		{
			NetworkIdentity uv = player == null ? null : player.GetComponent<NetworkIdentity>();
			if (uv == null)
			{
				Debug.LogError("ReplacePlayer: playerGameObject has no NetworkIdentity. Please add a NetworkIdentity to " + player);
				return false;
			}
			PlayerController previous;
			if (conn.GetPlayerController(playerControllerId, out previous) && previous.unetView != null)
				previous.unetView.SetNotLocalPlayer();
			return SetPlayerForConnection(conn, player, uv, playerControllerId);
		}

		static bool SetPlayerForConnection(NetworkConnection conn, GameObject player, NetworkIdentity uv, short playerControllerId)
		{
			uv.ClaimState();
			conn.AddPlayerController(new PlayerController(player, playerControllerId));
			uv.SetConnectionToClient(conn, playerControllerId);
			if (!s_Objects.ContainsKey(uv.netId) || uv.netId.IsEmpty())
				SpawnObject(player);
			if (conn is LocalConnectionToClient)
			{
				ClientScene.InternalAddPlayer(uv, playerControllerId);
				uv.SetLocalPlayer(playerControllerId);
				return true;
			}
			NetworkWriter writer = new NetworkWriter();
			writer.StartMessage(MsgType.Owner);
			writer.Write(uv.netId);
			writer.WritePackedUInt32((uint)playerControllerId);
			writer.FinishMessage();
			conn.SendWriter(writer, Channels.DefaultReliable);
			return true;
		}

		public static void DestroyPlayersForConnection(NetworkConnection conn)
		{
			foreach (PlayerController player in conn.playerControllers.ToArray())
				if (player.gameObject != null && player.IsValid) Destroy(player.gameObject);
			conn.playerControllers.Clear();
			foreach (NetworkInstanceId netId in new List<NetworkInstanceId>(conn.clientOwnedObjects))
			{
				GameObject obj = FindLocalObject(netId);
				if (obj != null) Destroy(obj);
			}
			conn.clientOwnedObjects.Clear();
		}
	}

	internal static class CollectionExtensions
	{
		internal static NetworkConnection[] ToArrayFix(this ReadOnlyCollection<NetworkConnection> list)
		{
			NetworkConnection[] copy = new NetworkConnection[list.Count];
			list.CopyTo(copy, 0);
			return copy;
		}
	}
}
