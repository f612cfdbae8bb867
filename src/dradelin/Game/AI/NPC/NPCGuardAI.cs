using UnityEngine;
using UnityEngine.Networking;
using Pathfinding;
using dradelin.Engine.Actors.NPC;
using dradelin.Game.Actors.NPC.GuardGoap;

namespace dradelin.Game.AI.NPC
{
	/// <summary>
	/// The guard's AI. Its paths are searched on the server: the peer steering the guard
	/// (NetActorPath) sends the request through CallCmdSearchPath. It brings the guard's GOAP actions,
	/// which NPCGuardAgent gathers from the guard when no brainActions object is set.
	/// </summary>
	[AddComponentMenu("xlDev/Actors/NPC/NPC Guard AI")]
	[RequireComponent(typeof(CatchIntruderAction))]
	[RequireComponent(typeof(PatrolAction), typeof(CheckAction), typeof(SeekAction))]
	public class NPCGuardAI : NPCAI
	{
		/// <summary>
		/// Starts the path search on the server's Seeker; the path comes back through the Seeker's
		/// callback to the guard's path component.
		/// </summary>
		[Command]
		public void CmdSearchPath(Vector3 start, Vector3 target, int graphTag)
		{
			Seeker seeker = GetComponent<Seeker>();
			if (seeker == null)
			{
				return;
			}
			seeker.StartPath(start, target, null, graphTag);
		}

		//***********************************************************UNETWORK**********************************************************
		static protected void InvokeCmdCmdSearchPath(NetworkBehaviour obj, NetworkReader reader)
		{
			if (!NetworkServer.active)
			{
				Debug.LogError("Command CmdSearchPath called on client.");
				return;
			}
			((NPCGuardAI)obj).CmdSearchPath(reader.ReadVector3(), reader.ReadVector3(), (int)reader.ReadPackedUInt32());
		}

		public void CallCmdSearchPath(Vector3 start, Vector3 target, int graphTag)
		{
			if (!NetworkClient.active)
			{
				Debug.LogError("Command function CmdSearchPath called on server.");
				return;
			}

			if (isServer)
			{
				CmdSearchPath(start, target, graphTag);
				return;
			}

			NetworkWriter networkWriter = new NetworkWriter();
			networkWriter.Write((short)0);
			networkWriter.Write((short)MsgType.Command);
			networkWriter.WritePackedUInt32((uint)kCmdCmdSearchPath);
			networkWriter.Write(GetComponent<NetworkIdentity>().netId);

			networkWriter.Write(start);
			networkWriter.Write(target);
			networkWriter.WritePackedUInt32((uint)graphTag);

			SendCommandInternal(networkWriter, 0, "CmdSearchPath");
		}

		static int kCmdCmdSearchPath;
		static NPCGuardAI()
		{
			kCmdCmdSearchPath = 1213862651;
			NetworkBehaviour.RegisterCommandDelegate(typeof(NPCGuardAI), kCmdCmdSearchPath, InvokeCmdCmdSearchPath);
			NetworkCRC.RegisterBehaviour("NPCGuardAI", 0);
		}
	}
}
