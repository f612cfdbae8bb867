/*
 * Mirrors each lobby player's state to every peer over UNET. A public method such as
 * LobbyPingMissionPanel calls its CallCmd wrapper. On the host that wrapper runs the command at
 * once; on a client it packs the arguments and sends them to the server, whose Invoke handler
 * unpacks them in the same order and runs the Cmd method. A Cmd method either writes synced fields
 * through the Network properties, whose dirty bits OnSerialize sends, or calls a CallRpc wrapper.
 * That wrapper reaches every client, where the Rpc method raises a GUIEvents or GameEvents event.
 * The hashes set in the static constructor link each sending wrapper to its receiving handler.
 */
namespace dradelin.Game.GUI
{
	using System.Runtime.InteropServices;
	using UnityEngine;
	using UnityEngine.Networking;
	using dradelin.Core;
	using dradelin.Game.Networking;
	using dradelin.Game.Objects;

	/// <summary>
	/// The lobby side of a networked player, on the same object as its NetPlayer. It carries what
	/// the other machine must know about this player (host flag, seeds, story data, names, the
	/// selected panel) as synced values, and echoes the lobby actions (mission selection, pings,
	/// chat answers, character skin) to every client through GUIEvents.
	/// </summary>
	[RequireComponent(typeof(NetworkIdentity))]
	[AddComponentMenu ("xlDev/Networking/GUIPlayer")]
	public class GUIPlayer : NetworkBehaviour
	{
		/// <summary>Stealth PC prefab for each character key (the key is the gender: 0 male, 1 female).</summary>
		public GameObject[] stealthPcPrefabs;
		/// <summary>HUD medal of the hacker for each character key.</summary>
		public Sprite[] hackerMedals;

		#region RemoteSyncedVars

		/// <summary>
		/// Written on the server by CmdUpdatePlayerInfos or CmdUpdateSecondLocalPlayerInfos. Each
		/// client reads its own synced copy to tag skins, pings and chat answers as the host's or
		/// the guest's.
		/// </summary>
		[SyncVar]
		public bool isLobbyHost;
		/// <summary>
		/// Stays at -1 until CmdUpdatePlayerInfos writes it; CmdUpdateSecondLocalPlayerInfos never
		/// touches it.
		/// </summary>
		[SyncVar]
		public int lobbySeed = -1;
		[SyncVar]
		public string storyPlot;
		/// <summary>
		/// Receives the storyMissionsWon argument of both update commands.
		/// </summary>
		[SyncVar]
		public int storyMissionID;
		[SyncVar]
		public int storySeed;
		/// <summary>
		/// Only written when the lobby host selects a panel for itself; guest selections are
		/// broadcast but never stored here.
		/// </summary>
		[SyncVar]
		public int lobbyPanelSelected;
		[SyncVar]
		public string playerName;
		/// <summary>
		/// Index into stealthPcPrefabs and hackerMedals, so it must stay within both arrays for
		/// either lookup to return something. It is set by CmdSendCharacterInfo, or by
		/// CmdUpdateSecondLocalPlayerInfos for the second local player.
		/// </summary>
		[SyncVar]
		public int characterKey;
		/// <summary>
		/// Stays at -1 until CmdSendCharacterInfo writes the slot of the chosen character.
		/// </summary>
		[SyncVar]
		public int slotId = -1;

		#endregion

		/// <summary>The character of this player, as shared by ShareCharacterData.</summary>
		public PlayerAccount.Character playerCharData { get; set; }

		#region Public

		/// <summary>
		/// Story and seed data of this player. The host's lobbySeed is the seed of the lobby.
		/// </summary>
		public void UpdatePlayerInfos (bool isHost, int lobbySeed, string storyPlot, int storyMissionsWon, int storySeed)
		{
			// Goes through the CallCmd wrapper so the values are written on the server, the only
			// side whose synced changes OnSerialize sends out to clients.
			CallCmdUpdatePlayerInfos (isHost, lobbySeed, storyPlot, storyMissionsWon, storySeed);
		}

		[Command]
		public void CmdUpdatePlayerInfos (bool isHost, int lobbySeed, string storyPlot, int storyMissionsWon, int storySeed)
		{
			// Each field is set through its Network property rather than directly, so its dirty
			// bit is raised and the change goes out in the next delta.
			NetworkisLobbyHost = isHost;
			NetworklobbySeed = lobbySeed;
			NetworkstoryPlot = storyPlot;
			NetworkstoryMissionID = storyMissionsWon;
			NetworkstorySeed = storySeed;
		}

		/// <summary>
		/// Same as UpdatePlayerInfos for the second player of a local lobby, whose character key
		/// is not the one of PlayerData.
		/// </summary>
		public void UpdateSecondLocalPlayerInfos (bool isHost, int characterKey, string storyPlot, int storyMissionsWon, int storySeed)
		{
			CallCmdUpdateSecondLocalPlayerInfos (isHost, characterKey, storyPlot, storyMissionsWon, storySeed);
		}

		[Command]
		public void CmdUpdateSecondLocalPlayerInfos (bool isHost, int characterKey, string storyPlot, int storyMissionsWon, int storySeed)
		{
			NetworkisLobbyHost = isHost;
			NetworkcharacterKey = characterKey;
			NetworkstoryPlot = storyPlot;
			NetworkstoryMissionID = storyMissionsWon;
			NetworkstorySeed = storySeed;
		}

		/// <summary>
		/// User name, character key and character slot of the local player.
		/// </summary>
		public void SendCharacterInfo (PlayerAccount.Character character)
		{
			// Only the slot comes from the given character; the name and key are read from the
			// PlayerData singleton, so that singleton must already hold this player's choice.
			CallCmdSendCharacterInfo (Singleton<PlayerData>.instance.playerName, Singleton<PlayerData>.instance.characterKey, character.slotId);
		}

		[Command]
		public void CmdSendCharacterInfo (string playerName, int characterKey, int slotId)
		{
			NetworkplayerName = playerName;
			NetworkcharacterKey = characterKey;
			NetworkslotId = slotId;
		}

		/// <summary>
		/// Sends the character (Character.ToArray) to every client, which then raise
		/// OnCharacterSkinReady.
		/// </summary>
		public void ShareCharacterData (int[] data, string name)
		{
			CallCmdShareCharacterData (data, name);
		}

		[Command]
		public void CmdShareCharacterData (int[] data, string name)
		{
			// The server only relays here. The array goes straight out to every client, the host's
			// own client included, and each one rebuilds the character there.
			CallRpcShareCharacterData (data, name);
		}

		[ClientRpc]
		public void RpcShareCharacterData (int[] data, string name)
		{
			// A fresh Character is built on every call and replaces any earlier playerCharData, so
			// the last share received wins.
			PlayerAccount.Character character = new PlayerAccount.Character ();
			character.CreateFromArray (data, name);
			playerCharData = character;

			// isLobbyHost is this client's synced copy for the sending player's object, which
			// tells listeners whose skin is now ready.
			GUIEvents.TriggerOnCharacterSkinReady (isLobbyHost);
		}

		/// <summary>
		/// A selection counts as the host's when it comes from the lobby host for itself; the
		/// second player's selection (secondPlayer) and the guest's show as the guest's.
		/// </summary>
		public void LobbySelectMissionPanel (int id, bool secondPlayer)
		{
			CallCmdLobbySelectMissionPanel (id, secondPlayer);
		}

		[Command]
		public void CmdLobbySelectMissionPanel (int id, bool secondPlayer)
		{
			// Example: the host's own GUIPlayer (isLobbyHost true) with secondPlayer false stores
			// id in lobbyPanelSelected and broadcasts fromHost true. The guest, or the host
			// sending for its second local player, stores nothing and broadcasts fromHost false.
			bool fromHost = isLobbyHost && !secondPlayer;

			if (fromHost)
				NetworklobbyPanelSelected = id;

			// The RPC goes out whether or not the id was stored, so every client sees guest
			// selections too.
			CallRpcLobbySelectMissionPanel (id, fromHost);
		}

		[ClientRpc]
		public void RpcLobbySelectMissionPanel (int id, bool fromHost)
		{
			GUIEvents.TriggerLobbySelectMission (id, fromHost);
		}

		public void LobbyPingMissionPanel (int id)
		{
			CallCmdLobbyPingMissionPanel (id);
		}

		[Command]
		public void CmdLobbyPingMissionPanel (int id)
		{
			// A ping stores nothing; it is only relayed, and each receiving client decides whose
			// it was from its copy of isLobbyHost.
			CallRpcLobbyPingMissionPanel (id);
		}

		[ClientRpc]
		public void RpcLobbyPingMissionPanel (int id)
		{
			// Example: a ping from the guest's object arrives with isLobbyHost false on every
			// client, so listeners treat it as the guest's.
			GUIEvents.TriggerLobbyPingMission (id, isLobbyHost);
		}

		public void LobbySelectChatAnswer (int id)
		{
			CallCmdLobbySelectChatAnswer (id);
		}

		[Command]
		public void CmdLobbySelectChatAnswer (int id)
		{
			// Same relay as pings: nothing is stored on the server, and each client tags the
			// answer with its copy of isLobbyHost.
			CallRpcLobbySelectChatAnswer (id);
		}

		[ClientRpc]
		public void RpcLobbySelectChatAnswer (int id)
		{
			GUIEvents.TriggerLobbyChatAnswer (id, isLobbyHost);
		}

		/// <summary>
		/// Sends an interaction message of the lobby to both players; isServ names the sending side.
		/// </summary>
		public void InteractionMessage (int id, bool isServ)
		{
			CallCmdInteractionMessage (id, isServ);
		}

		[Command]
		public void CmdInteractionMessage (int id, bool isServ)
		{
			CallRpcInteractionMessage (id, isServ);
		}

		[ClientRpc]
		public void RpcInteractionMessage (int id, bool isServ)
		{
			// Unlike the other RPCs this one raises a GameEvents event, and isServ is passed
			// through exactly as the sender gave it.
			GameEvents.TriggerInteractionMessage (id, isServ);
		}

		/// <summary>
		/// The stealth PC prefab of this player's character, or null when none is set for its key.
		/// </summary>
		public GameObject GetPlayerPrefab ()
		{
			// Example: with two prefabs, key 1 returns the second one; key -1 or 2 returns null
			// instead of throwing.
			if (stealthPcPrefabs == null || characterKey < 0 || characterKey >= stealthPcPrefabs.Length)
				return null;

			return stealthPcPrefabs [characterKey];
		}

		/// <summary>
		/// Puts this player's medal on the HUD icons of the hacker PC prefab.
		/// </summary>
		public void SetHackerMedal ()
		{
			if (hackerMedals == null || characterKey < 0 || characterKey >= hackerMedals.Length)
				return;

			NetCharacter nc = null;
			// The hacker PC prefab is reached through the NetManager's game player prefab; if
			// either is missing, the method changes nothing.
			if (NetManager.instance && NetManager.instance.gamePlayerPrefab)
				nc = NetManager.instance.gamePlayerPrefab.GetComponent<NetCharacter> ();

			if (!nc || !nc.hackerPcPrefab)
				return;

			// Inactive children are included. The change is made on the prefab's components, so it
			// shows on hacker PCs created from it afterwards.
			foreach (PlayerHudIcon icon in nc.hackerPcPrefab.GetComponentsInChildren<PlayerHudIcon> (true))
				icon.playerIcon = hackerMedals [characterKey];
		}

		#endregion

		#region Networking

		/// <summary>
		/// Message hashes, assigned once in the static constructor and shared by the sending
		/// wrappers and the registered handlers.
		/// </summary>
		private static int kCmdCmdUpdatePlayerInfos;
		private static int kCmdCmdUpdateSecondLocalPlayerInfos;
		private static int kCmdCmdSendCharacterInfo;
		private static int kCmdCmdShareCharacterData;
		private static int kRpcRpcShareCharacterData;
		private static int kCmdCmdLobbySelectMissionPanel;
		private static int kRpcRpcLobbySelectMissionPanel;
		private static int kCmdCmdLobbyPingMissionPanel;
		private static int kRpcRpcLobbyPingMissionPanel;
		private static int kCmdCmdLobbySelectChatAnswer;
		private static int kRpcRpcLobbySelectChatAnswer;
		private static int kCmdCmdInteractionMessage;
		private static int kRpcRpcInteractionMessage;

		/// <summary>
		/// The mask given to SetSyncVar is this field's dirty bit: 1u for field 0, doubling down to
		/// 256u for field 8. It must match the field's index in WriteSyncVar and ReadSyncVar.
		/// </summary>
		public bool NetworkisLobbyHost
		{
			get { return isLobbyHost; }
			[param: In]
			set { base.SetSyncVar<bool>(value, ref this.isLobbyHost, 1u); }
		}

		public int NetworklobbySeed
		{
			get { return lobbySeed; }
			[param: In]
			set { base.SetSyncVar<int>(value, ref this.lobbySeed, 2u); }
		}

		public string NetworkstoryPlot
		{
			get { return storyPlot; }
			[param: In]
			set { base.SetSyncVar<string>(value, ref this.storyPlot, 4u); }
		}

		public int NetworkstoryMissionID
		{
			get { return storyMissionID; }
			[param: In]
			set { base.SetSyncVar<int>(value, ref this.storyMissionID, 8u); }
		}

		public int NetworkstorySeed
		{
			get { return storySeed; }
			[param: In]
			set { base.SetSyncVar<int>(value, ref this.storySeed, 16u); }
		}

		public int NetworklobbyPanelSelected
		{
			get { return lobbyPanelSelected; }
			[param: In]
			set { base.SetSyncVar<int>(value, ref this.lobbyPanelSelected, 32u); }
		}

		public string NetworkplayerName
		{
			get { return playerName; }
			[param: In]
			set { base.SetSyncVar<string>(value, ref this.playerName, 64u); }
		}

		public int NetworkcharacterKey
		{
			get { return characterKey; }
			[param: In]
			set { base.SetSyncVar<int>(value, ref this.characterKey, 128u); }
		}

		public int NetworkslotId
		{
			get { return slotId; }
			[param: In]
			set { base.SetSyncVar<int>(value, ref this.slotId, 256u); }
		}

		// An int array goes out as its length, then each value packed.
		private static void WriteIntArray (NetworkWriter writer, int[] value)
		{
			// A null array is written with length 0, so the receiver gets an empty array, never
			// null.
			if (value == null)
			{
				writer.Write((ushort)0);
				return;
			}
			// The length is sent as a ushort, and ReadIntArray reads exactly that many values
			// back.
			writer.Write((ushort)value.Length);
			// Values are cast to uint for packing. A negative value such as -1 goes out as
			// 4294967295 and casts back to -1 on reading.
			for (int i = 0; i < value.Length; i++)
				writer.WritePackedUInt32((uint)value[i]);
		}

		private static int[] ReadIntArray (NetworkReader reader)
		{
			// The array size comes entirely from the 16-bit length written by WriteIntArray, so
			// reads stay in step with that writer.
			int length = reader.ReadUInt16();
			int[] array = new int[length];
			for (int i = 0; i < length; i++)
				array[i] = (int)reader.ReadPackedUInt32();
			return array;
		}

		/// <summary>
		/// Each command handler refuses to run unless the server is active. Its reads must follow
		/// the exact order and types in which the matching CallCmd wrapper wrote the arguments.
		/// </summary>
		protected static void InvokeCmdCmdUpdatePlayerInfos(NetworkBehaviour obj, NetworkReader reader)
		{
			if (!NetworkServer.active)
			{
				Debug.LogError("Command CmdUpdatePlayerInfos called on client.");
				return;
			}
			((GUIPlayer)obj).CmdUpdatePlayerInfos(reader.ReadBoolean(), (int)reader.ReadPackedUInt32(), reader.ReadString(), (int)reader.ReadPackedUInt32(), (int)reader.ReadPackedUInt32());
		}

		protected static void InvokeCmdCmdUpdateSecondLocalPlayerInfos(NetworkBehaviour obj, NetworkReader reader)
		{
			if (!NetworkServer.active)
			{
				Debug.LogError("Command CmdUpdateSecondLocalPlayerInfos called on client.");
				return;
			}
			((GUIPlayer)obj).CmdUpdateSecondLocalPlayerInfos(reader.ReadBoolean(), (int)reader.ReadPackedUInt32(), reader.ReadString(), (int)reader.ReadPackedUInt32(), (int)reader.ReadPackedUInt32());
		}

		protected static void InvokeCmdCmdSendCharacterInfo(NetworkBehaviour obj, NetworkReader reader)
		{
			if (!NetworkServer.active)
			{
				Debug.LogError("Command CmdSendCharacterInfo called on client.");
				return;
			}
			((GUIPlayer)obj).CmdSendCharacterInfo(reader.ReadString(), (int)reader.ReadPackedUInt32(), (int)reader.ReadPackedUInt32());
		}

		/// <summary>
		/// Reads the array first and the name second, mirroring CallCmdShareCharacterData and
		/// CallRpcShareCharacterData.
		/// </summary>
		protected static void InvokeCmdCmdShareCharacterData(NetworkBehaviour obj, NetworkReader reader)
		{
			if (!NetworkServer.active)
			{
				Debug.LogError("Command CmdShareCharacterData called on client.");
				return;
			}
			((GUIPlayer)obj).CmdShareCharacterData(ReadIntArray(reader), reader.ReadString());
		}

		protected static void InvokeCmdCmdLobbySelectMissionPanel(NetworkBehaviour obj, NetworkReader reader)
		{
			if (!NetworkServer.active)
			{
				Debug.LogError("Command CmdLobbySelectMissionPanel called on client.");
				return;
			}
			((GUIPlayer)obj).CmdLobbySelectMissionPanel((int)reader.ReadPackedUInt32(), reader.ReadBoolean());
		}

		protected static void InvokeCmdCmdLobbyPingMissionPanel(NetworkBehaviour obj, NetworkReader reader)
		{
			if (!NetworkServer.active)
			{
				Debug.LogError("Command CmdLobbyPingMissionPanel called on client.");
				return;
			}
			((GUIPlayer)obj).CmdLobbyPingMissionPanel((int)reader.ReadPackedUInt32());
		}

		protected static void InvokeCmdCmdLobbySelectChatAnswer(NetworkBehaviour obj, NetworkReader reader)
		{
			if (!NetworkServer.active)
			{
				Debug.LogError("Command CmdLobbySelectChatAnswer called on client.");
				return;
			}
			((GUIPlayer)obj).CmdLobbySelectChatAnswer((int)reader.ReadPackedUInt32());
		}

		protected static void InvokeCmdCmdInteractionMessage(NetworkBehaviour obj, NetworkReader reader)
		{
			if (!NetworkServer.active)
			{
				Debug.LogError("Command CmdInteractionMessage called on client.");
				return;
			}
			((GUIPlayer)obj).CmdInteractionMessage((int)reader.ReadPackedUInt32(), reader.ReadBoolean());
		}

		/// <summary>
		/// RPC handlers run only on an active client, the reverse of the command handlers' server
		/// check.
		/// </summary>
		protected static void InvokeRpcRpcInteractionMessage(NetworkBehaviour obj, NetworkReader reader)
		{
			if (!NetworkClient.active)
			{
				Debug.LogError("RPC RpcInteractionMessage called on server.");
				return;
			}
			((GUIPlayer)obj).RpcInteractionMessage((int)reader.ReadPackedUInt32(), reader.ReadBoolean());
		}

		protected static void InvokeRpcRpcShareCharacterData(NetworkBehaviour obj, NetworkReader reader)
		{
			if (!NetworkClient.active)
			{
				Debug.LogError("RPC RpcShareCharacterData called on server.");
				return;
			}
			((GUIPlayer)obj).RpcShareCharacterData(ReadIntArray(reader), reader.ReadString());
		}

		protected static void InvokeRpcRpcLobbySelectMissionPanel(NetworkBehaviour obj, NetworkReader reader)
		{
			if (!NetworkClient.active)
			{
				Debug.LogError("RPC RpcLobbySelectMissionPanel called on server.");
				return;
			}
			((GUIPlayer)obj).RpcLobbySelectMissionPanel((int)reader.ReadPackedUInt32(), reader.ReadBoolean());
		}

		protected static void InvokeRpcRpcLobbyPingMissionPanel(NetworkBehaviour obj, NetworkReader reader)
		{
			if (!NetworkClient.active)
			{
				Debug.LogError("RPC RpcLobbyPingMissionPanel called on server.");
				return;
			}
			((GUIPlayer)obj).RpcLobbyPingMissionPanel((int)reader.ReadPackedUInt32());
		}

		protected static void InvokeRpcRpcLobbySelectChatAnswer(NetworkBehaviour obj, NetworkReader reader)
		{
			if (!NetworkClient.active)
			{
				Debug.LogError("RPC RpcLobbySelectChatAnswer called on server.");
				return;
			}
			((GUIPlayer)obj).RpcLobbySelectChatAnswer((int)reader.ReadPackedUInt32());
		}

		// A command runs at once on the host; a client writes [size][5][hash][netId][args].
		private NetworkWriter StartCommand(int hash)
		{
			NetworkWriter networkWriter = new NetworkWriter();
			networkWriter.Write((short)0);
			networkWriter.Write((short)5);
			networkWriter.WritePackedUInt32((uint)hash);
			// The netId lets the receiving side find the object whose handler runs; the arguments
			// are appended after it.
			networkWriter.Write(base.GetComponent<NetworkIdentity>().netId);
			return networkWriter;
		}

		// An RPC goes from the server to every client as [size][2][hash][netId][args].
		private NetworkWriter StartRpc(int hash)
		{
			NetworkWriter networkWriter = new NetworkWriter();
			networkWriter.Write((short)0);
			networkWriter.Write((short)2);
			networkWriter.WritePackedUInt32((uint)hash);
			networkWriter.Write(base.GetComponent<NetworkIdentity>().netId);
			return networkWriter;
		}

		public void CallCmdUpdatePlayerInfos(bool isHost, int lobbySeed, string storyPlot, int storyMissionsWon, int storySeed)
		{
			// Every CallCmd wrapper follows this shape. Without an active client it only logs. On
			// the host, which is client and server at once, it calls the Cmd method directly with
			// no message.
			if (!NetworkClient.active)
			{
				Debug.LogError("Command function CmdUpdatePlayerInfos called on server.");
			}
			else if (base.isServer)
			{
				this.CmdUpdatePlayerInfos(isHost, lobbySeed, storyPlot, storyMissionsWon, storySeed);
			}
			else
			{
				// On a remote client the arguments follow the header in the order the matching
				// Invoke handler reads them back.
				NetworkWriter networkWriter = StartCommand(kCmdCmdUpdatePlayerInfos);
				networkWriter.Write(isHost);
				networkWriter.WritePackedUInt32((uint)lobbySeed);
				networkWriter.Write(storyPlot);
				networkWriter.WritePackedUInt32((uint)storyMissionsWon);
				networkWriter.WritePackedUInt32((uint)storySeed);
				base.SendCommandInternal(networkWriter, 0, "CmdUpdatePlayerInfos");
			}
		}

		public void CallCmdUpdateSecondLocalPlayerInfos(bool isHost, int characterKey, string storyPlot, int storyMissionsWon, int storySeed)
		{
			if (!NetworkClient.active)
			{
				Debug.LogError("Command function CmdUpdateSecondLocalPlayerInfos called on server.");
			}
			else if (base.isServer)
			{
				this.CmdUpdateSecondLocalPlayerInfos(isHost, characterKey, storyPlot, storyMissionsWon, storySeed);
			}
			else
			{
				NetworkWriter networkWriter = StartCommand(kCmdCmdUpdateSecondLocalPlayerInfos);
				networkWriter.Write(isHost);
				networkWriter.WritePackedUInt32((uint)characterKey);
				networkWriter.Write(storyPlot);
				networkWriter.WritePackedUInt32((uint)storyMissionsWon);
				networkWriter.WritePackedUInt32((uint)storySeed);
				base.SendCommandInternal(networkWriter, 0, "CmdUpdateSecondLocalPlayerInfos");
			}
		}

		public void CallCmdSendCharacterInfo(string playerName, int characterKey, int slotId)
		{
			if (!NetworkClient.active)
			{
				Debug.LogError("Command function CmdSendCharacterInfo called on server.");
			}
			else if (base.isServer)
			{
				this.CmdSendCharacterInfo(playerName, characterKey, slotId);
			}
			else
			{
				NetworkWriter networkWriter = StartCommand(kCmdCmdSendCharacterInfo);
				networkWriter.Write(playerName);
				networkWriter.WritePackedUInt32((uint)characterKey);
				networkWriter.WritePackedUInt32((uint)slotId);
				base.SendCommandInternal(networkWriter, 0, "CmdSendCharacterInfo");
			}
		}

		/// <summary>
		/// The array is serialized by WriteIntArray, so InvokeCmdCmdShareCharacterData must read it
		/// with ReadIntArray.
		/// </summary>
		public void CallCmdShareCharacterData(int[] data, string name)
		{
			if (!NetworkClient.active)
			{
				Debug.LogError("Command function CmdShareCharacterData called on server.");
			}
			else if (base.isServer)
			{
				this.CmdShareCharacterData(data, name);
			}
			else
			{
				NetworkWriter networkWriter = StartCommand(kCmdCmdShareCharacterData);
				WriteIntArray(networkWriter, data);
				networkWriter.Write(name);
				base.SendCommandInternal(networkWriter, 0, "CmdShareCharacterData");
			}
		}

		public void CallCmdLobbySelectMissionPanel(int id, bool secondPlayer)
		{
			if (!NetworkClient.active)
			{
				Debug.LogError("Command function CmdLobbySelectMissionPanel called on server.");
			}
			else if (base.isServer)
			{
				this.CmdLobbySelectMissionPanel(id, secondPlayer);
			}
			else
			{
				NetworkWriter networkWriter = StartCommand(kCmdCmdLobbySelectMissionPanel);
				networkWriter.WritePackedUInt32((uint)id);
				networkWriter.Write(secondPlayer);
				base.SendCommandInternal(networkWriter, 0, "CmdLobbySelectMissionPanel");
			}
		}

		public void CallCmdLobbyPingMissionPanel(int id)
		{
			if (!NetworkClient.active)
			{
				Debug.LogError("Command function CmdLobbyPingMissionPanel called on server.");
			}
			else if (base.isServer)
			{
				this.CmdLobbyPingMissionPanel(id);
			}
			else
			{
				NetworkWriter networkWriter = StartCommand(kCmdCmdLobbyPingMissionPanel);
				networkWriter.WritePackedUInt32((uint)id);
				base.SendCommandInternal(networkWriter, 0, "CmdLobbyPingMissionPanel");
			}
		}

		public void CallCmdLobbySelectChatAnswer(int id)
		{
			if (!NetworkClient.active)
			{
				Debug.LogError("Command function CmdLobbySelectChatAnswer called on server.");
			}
			else if (base.isServer)
			{
				this.CmdLobbySelectChatAnswer(id);
			}
			else
			{
				NetworkWriter networkWriter = StartCommand(kCmdCmdLobbySelectChatAnswer);
				networkWriter.WritePackedUInt32((uint)id);
				base.SendCommandInternal(networkWriter, 0, "CmdLobbySelectChatAnswer");
			}
		}

		public void CallCmdInteractionMessage(int id, bool isServ)
		{
			if (!NetworkClient.active)
			{
				Debug.LogError("Command function CmdInteractionMessage called on server.");
			}
			else if (base.isServer)
			{
				this.CmdInteractionMessage(id, isServ);
			}
			else
			{
				NetworkWriter networkWriter = StartCommand(kCmdCmdInteractionMessage);
				networkWriter.WritePackedUInt32((uint)id);
				networkWriter.Write(isServ);
				base.SendCommandInternal(networkWriter, 0, "CmdInteractionMessage");
			}
		}

		/// <summary>
		/// Every CallRpc wrapper runs only on an active server, which is the side that runs the Cmd
		/// methods calling it.
		/// </summary>
		public void CallRpcInteractionMessage(int id, bool isServ)
		{
			if (!NetworkServer.active)
			{
				Debug.LogError("RPC Function RpcInteractionMessage called on client.");
				return;
			}
			NetworkWriter networkWriter = StartRpc(kRpcRpcInteractionMessage);
			networkWriter.WritePackedUInt32((uint)id);
			networkWriter.Write(isServ);
			// SendRPCInternal sends the message to the clients observing this object, including
			// the host's own local client.
			base.SendRPCInternal(networkWriter, 0, "RpcInteractionMessage");
		}

		public void CallRpcShareCharacterData(int[] data, string name)
		{
			if (!NetworkServer.active)
			{
				Debug.LogError("RPC Function RpcShareCharacterData called on client.");
				return;
			}
			NetworkWriter networkWriter = StartRpc(kRpcRpcShareCharacterData);
			WriteIntArray(networkWriter, data);
			networkWriter.Write(name);
			base.SendRPCInternal(networkWriter, 0, "RpcShareCharacterData");
		}

		public void CallRpcLobbySelectMissionPanel(int id, bool fromHost)
		{
			if (!NetworkServer.active)
			{
				Debug.LogError("RPC Function RpcLobbySelectMissionPanel called on client.");
				return;
			}
			NetworkWriter networkWriter = StartRpc(kRpcRpcLobbySelectMissionPanel);
			networkWriter.WritePackedUInt32((uint)id);
			networkWriter.Write(fromHost);
			base.SendRPCInternal(networkWriter, 0, "RpcLobbySelectMissionPanel");
		}

		public void CallRpcLobbyPingMissionPanel(int id)
		{
			if (!NetworkServer.active)
			{
				Debug.LogError("RPC Function RpcLobbyPingMissionPanel called on client.");
				return;
			}
			NetworkWriter networkWriter = StartRpc(kRpcRpcLobbyPingMissionPanel);
			networkWriter.WritePackedUInt32((uint)id);
			base.SendRPCInternal(networkWriter, 0, "RpcLobbyPingMissionPanel");
		}

		public void CallRpcLobbySelectChatAnswer(int id)
		{
			if (!NetworkServer.active)
			{
				Debug.LogError("RPC Function RpcLobbySelectChatAnswer called on client.");
				return;
			}
			NetworkWriter networkWriter = StartRpc(kRpcRpcLobbySelectChatAnswer);
			networkWriter.WritePackedUInt32((uint)id);
			base.SendRPCInternal(networkWriter, 0, "RpcLobbySelectChatAnswer");
		}

		/// <summary>
		/// Registers each command and RPC hash with its invoke handler; the hashes must be the same
		/// on every peer.
		/// </summary>
		static GUIPlayer()
		{
			// Commands register with RegisterCommandDelegate and RPCs with RegisterRpcDelegate. A
			// hash registered under the wrong kind, or changed on one peer only, leaves the
			// message without a handler.
			kCmdCmdUpdatePlayerInfos = 544777046;
			NetworkBehaviour.RegisterCommandDelegate(typeof(GUIPlayer), kCmdCmdUpdatePlayerInfos, new NetworkBehaviour.CmdDelegate(InvokeCmdCmdUpdatePlayerInfos));
			kCmdCmdUpdateSecondLocalPlayerInfos = 867035099;
			NetworkBehaviour.RegisterCommandDelegate(typeof(GUIPlayer), kCmdCmdUpdateSecondLocalPlayerInfos, new NetworkBehaviour.CmdDelegate(InvokeCmdCmdUpdateSecondLocalPlayerInfos));
			kCmdCmdSendCharacterInfo = 454739338;
			NetworkBehaviour.RegisterCommandDelegate(typeof(GUIPlayer), kCmdCmdSendCharacterInfo, new NetworkBehaviour.CmdDelegate(InvokeCmdCmdSendCharacterInfo));
			kCmdCmdShareCharacterData = -1192998023;
			NetworkBehaviour.RegisterCommandDelegate(typeof(GUIPlayer), kCmdCmdShareCharacterData, new NetworkBehaviour.CmdDelegate(InvokeCmdCmdShareCharacterData));
			kCmdCmdLobbySelectMissionPanel = 33523173;
			NetworkBehaviour.RegisterCommandDelegate(typeof(GUIPlayer), kCmdCmdLobbySelectMissionPanel, new NetworkBehaviour.CmdDelegate(InvokeCmdCmdLobbySelectMissionPanel));
			kCmdCmdLobbyPingMissionPanel = 1069996443;
			NetworkBehaviour.RegisterCommandDelegate(typeof(GUIPlayer), kCmdCmdLobbyPingMissionPanel, new NetworkBehaviour.CmdDelegate(InvokeCmdCmdLobbyPingMissionPanel));
			kCmdCmdLobbySelectChatAnswer = 1024053891;
			NetworkBehaviour.RegisterCommandDelegate(typeof(GUIPlayer), kCmdCmdLobbySelectChatAnswer, new NetworkBehaviour.CmdDelegate(InvokeCmdCmdLobbySelectChatAnswer));
			kRpcRpcShareCharacterData = 1595264868;
			NetworkBehaviour.RegisterRpcDelegate(typeof(GUIPlayer), kRpcRpcShareCharacterData, new NetworkBehaviour.CmdDelegate(InvokeRpcRpcShareCharacterData));
			kRpcRpcLobbySelectMissionPanel = -1370833702;
			NetworkBehaviour.RegisterRpcDelegate(typeof(GUIPlayer), kRpcRpcLobbySelectMissionPanel, new NetworkBehaviour.CmdDelegate(InvokeRpcRpcLobbySelectMissionPanel));
			kRpcRpcLobbyPingMissionPanel = 1542277584;
			NetworkBehaviour.RegisterRpcDelegate(typeof(GUIPlayer), kRpcRpcLobbyPingMissionPanel, new NetworkBehaviour.CmdDelegate(InvokeRpcRpcLobbyPingMissionPanel));
			kRpcRpcLobbySelectChatAnswer = 1496335032;
			NetworkBehaviour.RegisterRpcDelegate(typeof(GUIPlayer), kRpcRpcLobbySelectChatAnswer, new NetworkBehaviour.CmdDelegate(InvokeRpcRpcLobbySelectChatAnswer));
			kCmdCmdInteractionMessage = 1541486650;
			NetworkBehaviour.RegisterCommandDelegate(typeof(GUIPlayer), kCmdCmdInteractionMessage, new NetworkBehaviour.CmdDelegate(InvokeCmdCmdInteractionMessage));
			kRpcRpcInteractionMessage = 34782245;
			NetworkBehaviour.RegisterRpcDelegate(typeof(GUIPlayer), kRpcRpcInteractionMessage, new NetworkBehaviour.CmdDelegate(InvokeRpcRpcInteractionMessage));
			NetworkCRC.RegisterBehaviour("GUIPlayer", 0);
		}

		/// <summary>
		/// Index i writes field i in declaration order; ints are packed after a uint cast and the
		/// strings and the bool use plain writes.
		/// </summary>
		private void WriteSyncVar(NetworkWriter writer, int index)
		{
			switch (index)
			{
				case 0: writer.Write(this.isLobbyHost); break;
				case 1: writer.WritePackedUInt32((uint)this.lobbySeed); break;
				case 2: writer.Write(this.storyPlot); break;
				case 3: writer.WritePackedUInt32((uint)this.storyMissionID); break;
				case 4: writer.WritePackedUInt32((uint)this.storySeed); break;
				case 5: writer.WritePackedUInt32((uint)this.lobbyPanelSelected); break;
				case 6: writer.Write(this.playerName); break;
				case 7: writer.WritePackedUInt32((uint)this.characterKey); break;
				case 8: writer.WritePackedUInt32((uint)this.slotId); break;
			}
		}

		/// <summary>
		/// Must mirror WriteSyncVar case by case, or every field read after a mismatch is misread.
		/// </summary>
		private void ReadSyncVar(NetworkReader reader, int index)
		{
			switch (index)
			{
				case 0: this.isLobbyHost = reader.ReadBoolean(); break;
				case 1: this.lobbySeed = (int)reader.ReadPackedUInt32(); break;
				case 2: this.storyPlot = reader.ReadString(); break;
				case 3: this.storyMissionID = (int)reader.ReadPackedUInt32(); break;
				case 4: this.storySeed = (int)reader.ReadPackedUInt32(); break;
				case 5: this.lobbyPanelSelected = (int)reader.ReadPackedUInt32(); break;
				case 6: this.playerName = reader.ReadString(); break;
				case 7: this.characterKey = (int)reader.ReadPackedUInt32(); break;
				case 8: this.slotId = (int)reader.ReadPackedUInt32(); break;
			}
		}

		/// <summary>
		/// Must equal the number of synced fields and of cases in WriteSyncVar and ReadSyncVar; the
		/// serialize loops stop at it.
		/// </summary>
		private const int kSyncVarCount = 9;

		/// <summary>
		/// A full snapshot writes every synced field in declaration order. A delta writes the dirty
		/// mask once, then only the flagged fields (bit i is field i).
		/// </summary>
		public override bool OnSerialize(NetworkWriter writer, bool forceAll)
		{
			// Initial snapshots send every field with no mask, and always report data written.
			if (forceAll)
			{
				for (int i = 0; i < kSyncVarCount; i++)
					WriteSyncVar(writer, i);
				return true;
			}
			// The mask is written even when it is zero; the method then returns false because no
			// field followed.
			writer.WritePackedUInt32(base.syncVarDirtyBits);
			bool flag = false;
			for (int i = 0; i < kSyncVarCount; i++)
			{
				// Example: after lobbyPanelSelected (32u, bit 5) and playerName (64u, bit 6)
				// change, the mask is 96 and fields 5 then 6 are written.
				if ((base.syncVarDirtyBits & (1u << i)) != 0u)
				{
					WriteSyncVar(writer, i);
					flag = true;
				}
			}
			return flag;
		}

		public override void OnDeserialize(NetworkReader reader, bool initialState)
		{
			// The initial state carries no mask, so all nine fields are read back in order,
			// matching the forceAll branch.
			if (initialState)
			{
				for (int i = 0; i < kSyncVarCount; i++)
					ReadSyncVar(reader, i);
				return;
			}
			// The delta mask comes first and selects which fields follow, in increasing bit order,
			// as OnSerialize wrote them.
			int num = (int)reader.ReadPackedUInt32();
			for (int i = 0; i < kSyncVarCount; i++)
			{
				if ((num & (1 << i)) != 0)
					ReadSyncVar(reader, i);
			}
		}

		#endregion Networking
	}
}
