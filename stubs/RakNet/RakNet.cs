// Stand-in for RakNet (C# binding, namespace RakNet): the peer starts, but the NAT facilitator and relay servers are not rebuilt,
// so every outgoing connection ends as unreachable (ID_CONNECTION_ATTEMPT_FAILED) and nothing is ever connected.
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace RakNet
{
	public enum StartupResult
	{
		RAKNET_STARTED,
		RAKNET_ALREADY_STARTED
	}

	public enum ConnectionAttemptResult
	{
		CONNECTION_ATTEMPT_STARTED = 0,
		INVALID_PARAMETER = 1,
		CONNECTION_ATTEMPT_ALREADY_IN_PROGRESS = 4
	}

	public enum ConnectionState
	{
		IS_CONNECTING = 1,
		IS_CONNECTED = 2,
		IS_NOT_CONNECTED = 6
	}

	public enum PacketPriority
	{
		IMMEDIATE_PRIORITY = 0,
		HIGH_PRIORITY = 1,
		LOW_PRIORITY = 3
	}

	public enum PacketReliability
	{
		UNRELIABLE = 0,
		RELIABLE = 2,
		RELIABLE_ORDERED = 3,
		RELIABLE_SEQUENCED = 4
	}

	// First byte of a packet. The connection ids follow RakNet's numbering; the NAT ids are this stand-in's own.
	// All lie below ID_USER_PACKET_ENUM, where the game's own ids start.
	public enum DefaultMessageIDTypes
	{
		ID_CONNECTION_REQUEST_ACCEPTED = 16,
		ID_CONNECTION_ATTEMPT_FAILED = 17,
		ID_NEW_INCOMING_CONNECTION = 19,
		ID_DISCONNECTION_NOTIFICATION = 21,
		ID_CONNECTION_LOST = 22,
		ID_NAT_TARGET_NOT_CONNECTED = 62,
		ID_NAT_PUNCHTHROUGH_FAILED = 66,
		ID_NAT_PUNCHTHROUGH_SUCCEEDED = 67,
		ID_USER_PACKET_ENUM = 134
	}

	public class SocketDescriptor
	{
		// The default descriptor: any free port on any address. No socket is opened, since no traffic can reach the stand-in.
	}

	public class SystemAddress
	{
		readonly string host;
		readonly ushort port;

		// The unassigned address.
		public SystemAddress() { }

		public SystemAddress(string host, ushort port)
		{
			this.host = host;
			this.port = port;
		}

		public ushort GetPort()
		{
			return port;
		}

		public string ToString(bool writePort)
		{
			if (host == null)
				return "UNASSIGNED_SYSTEM_ADDRESS";
			return writePort ? host + "|" + port : host;
		}

		public override string ToString()
		{
			return ToString(true);
		}

		internal bool SameAs(SystemAddress other)
		{
			return other != null && host != null && string.Equals(host, other.host, StringComparison.OrdinalIgnoreCase) && port == other.port;
		}
	}

	public class RakNetGUID
	{
		public ulong g;

		public RakNetGUID() { }

		public RakNetGUID(ulong g)
		{
			this.g = g;
		}

		public override string ToString()
		{
			return g.ToString();
		}
	}

	public class AddressOrGUID
	{
		public SystemAddress systemAddress;

		public AddressOrGUID(SystemAddress input)
		{
			systemAddress = input;
		}

		public static implicit operator AddressOrGUID(SystemAddress systemAddress)
		{
			return new AddressOrGUID(systemAddress);
		}
	}

	public class Packet
	{
		public SystemAddress systemAddress;
		public RakNetGUID guid;
		public uint length;
		public byte[] data;
	}

	public class BitStream
	{
		readonly List<byte> bytes = new List<byte>();

		public void Write(byte inByteArray)
		{
			bytes.Add(inByteArray);
		}

		public void Write(byte[] inputByteArray, uint numberOfBytes)
		{
			for (uint i = 0; i < numberOfBytes; i++)
				bytes.Add(inputByteArray[i]);
		}
	}

	public class PluginInterface2 : IDisposable
	{
		internal RakPeerInterface peer;

		public virtual void Dispose()
		{
			if (peer != null)
				peer.DetachPlugin(this);
		}
	}

	public class NatPunchthroughClient : PluginInterface2
	{
		// RakNet refuses a punch unless the facilitator is connected, and no connection is ever made here.
		public bool OpenNAT(RakNetGUID destination, SystemAddress facilitator)
		{
			return false;
		}
	}

	public class RakPeerInterface
	{
		// RakNet's defaults: 6 connection attempts, 1 s apart, before ID_CONNECTION_ATTEMPT_FAILED.
		const int connectionAttemptCount = 6;
		const int timeBetweenConnectionAttemptsMS = 1000;

		class Attempt
		{
			public SystemAddress address;
			public long failAtMS;
		}

		static readonly Random guidSource = new Random();

		readonly RakNetGUID myGuid;
		readonly List<Attempt> attempts = new List<Attempt>();
		readonly Queue<Packet> incoming = new Queue<Packet>();
		readonly List<PluginInterface2> plugins = new List<PluginInterface2>();
		readonly Stopwatch clock = Stopwatch.StartNew();
		bool started;

		RakPeerInterface()
		{
			byte[] b = new byte[8];
			lock (guidSource) guidSource.NextBytes(b);
			myGuid = new RakNetGUID(BitConverter.ToUInt64(b, 0));
		}

		public static RakPeerInterface GetInstance()
		{
			return new RakPeerInterface();
		}

		public StartupResult Startup(uint maxConnections, SocketDescriptor socketDescriptors, uint socketDescriptorCount)
		{
			if (started)
				return StartupResult.RAKNET_ALREADY_STARTED;
			started = true;
			return StartupResult.RAKNET_STARTED;
		}

		// nobody can reach the stand-in, so no incoming connection ever counts against it
		public void SetMaximumIncomingConnections(ushort numberAllowed)
		{
		}

		public RakNetGUID GetMyGUID()
		{
			return myGuid;
		}

		// The attempt starts; no server answers, so it ends as ID_CONNECTION_ATTEMPT_FAILED.
		public ConnectionAttemptResult Connect(string host, ushort remotePort, string passwordData, int passwordDataLength)
		{
			if (!started || string.IsNullOrEmpty(host))
				return ConnectionAttemptResult.INVALID_PARAMETER;
			SystemAddress address = new SystemAddress(host, remotePort);
			Poll();
			if (FindAttempt(address) != null)
				return ConnectionAttemptResult.CONNECTION_ATTEMPT_ALREADY_IN_PROGRESS;
			attempts.Add(new Attempt { address = address, failAtMS = clock.ElapsedMilliseconds + connectionAttemptCount * timeBetweenConnectionAttemptsMS });
			return ConnectionAttemptResult.CONNECTION_ATTEMPT_STARTED;
		}

		public ConnectionState GetConnectionState(AddressOrGUID systemIdentifier)
		{
			Poll();
			if (systemIdentifier.systemAddress != null && FindAttempt(systemIdentifier.systemAddress) != null)
				return ConnectionState.IS_CONNECTING;
			return ConnectionState.IS_NOT_CONNECTED;
		}

		public Packet Receive()
		{
			Poll();
			return incoming.Count > 0 ? incoming.Dequeue() : null;
		}

		public void DeallocatePacket(Packet packet)
		{
		}

		public void AttachPlugin(PluginInterface2 plugin)
		{
			if (plugins.Contains(plugin))
				return;
			plugins.Add(plugin);
			plugin.peer = this;
		}

		public void DetachPlugin(PluginInterface2 plugin)
		{
			if (plugins.Remove(plugin))
				plugin.peer = null;
		}

		// Nothing is ever connected, so only a pending attempt to that address can be dropped.
		public void CloseConnection(AddressOrGUID target, bool sendDisconnectionNotification)
		{
			if (target.systemAddress != null)
			{
				Attempt a = FindAttempt(target.systemAddress);
				if (a != null)
					attempts.Remove(a);
			}
		}

		// No system is connected, so RakNet has nowhere to send and answers 0.
		public uint Send(BitStream bitStream, PacketPriority priority, PacketReliability reliability, char orderingChannel, AddressOrGUID systemIdentifier, bool broadcast)
		{
			return 0;
		}

		// Our address as seen by a connected system; with none connected it is unknown.
		public SystemAddress GetExternalID(SystemAddress target)
		{
			return new SystemAddress();
		}

		Attempt FindAttempt(SystemAddress address)
		{
			foreach (Attempt a in attempts)
				if (a.address.SameAs(address))
					return a;
			return null;
		}

		void Poll()
		{
			long now = clock.ElapsedMilliseconds;
			for (int i = 0; i < attempts.Count; )
			{
				Attempt a = attempts[i];
				if (now < a.failAtMS)
				{
					++i;
					continue;
				}
				attempts.RemoveAt(i);
				incoming.Enqueue(new Packet
				{
					systemAddress = a.address,
					guid = new RakNetGUID(ulong.MaxValue),
					length = 1,
					data = new byte[] { (byte)DefaultMessageIDTypes.ID_CONNECTION_ATTEMPT_FAILED }
				});
			}
		}
	}
}
