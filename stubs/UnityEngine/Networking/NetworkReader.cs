// Stand-in for the Unity engine (UnityEngine.Networking, UNet HLAPI): NetworkReader — reads what NetworkWriter wrote, in the same byte layout.
using System;
using System.Text;

namespace UnityEngine.Networking
{
	public class NetworkReader
	{
		byte[] m_Buffer;
		int m_Pos;
		int m_Length;

		public NetworkReader() { m_Buffer = new byte[0]; }

		public NetworkReader(byte[] buffer)
		{
			m_Buffer = buffer;
			m_Length = buffer.Length;
		}

		internal NetworkReader(byte[] buffer, int offset, int length)
		{
			m_Buffer = buffer;
			m_Pos = offset;
			m_Length = offset + length;
		}

		byte Get()
		{
			if (m_Pos >= m_Length)
				throw new IndexOutOfRangeException("NetworkReader:ReadByte out of range:" + ToString());
			return m_Buffer[m_Pos++];
		}

		public uint ReadPackedUInt32()
		{
			byte a0 = Get();
			if (a0 < 241) return a0;
			byte a1 = Get();
			if (a0 <= 248) return (uint)(240 + 256 * (a0 - 241) + a1);
			byte a2 = Get();
			if (a0 == 249) return (uint)(2288 + 256 * a1 + a2);
			byte a3 = Get();
			if (a0 == 250) return (uint)(a1 | (a2 << 8) | (a3 << 16));
			byte a4 = Get();
			if (a0 == 251) return (uint)(a1 | (a2 << 8) | (a3 << 16) | (a4 << 24));
			throw new IndexOutOfRangeException("ReadPackedUInt32() failure: " + a0);
		}

		public NetworkInstanceId ReadNetworkId() { return new NetworkInstanceId(ReadPackedUInt32()); }

		public byte ReadByte() { return Get(); }
		public bool ReadBoolean() { return Get() == 1; }

		public ushort ReadUInt16() { int lo = Get(); int hi = Get(); return (ushort)(lo | (hi << 8)); }

		public int ReadInt32() { return (int)ReadUInt32(); }
		public uint ReadUInt32()
		{
			uint b0 = Get(), b1 = Get(), b2 = Get(), b3 = Get();
			return b0 | (b1 << 8) | (b2 << 16) | (b3 << 24);
		}

		public float ReadSingle() { return BitConverter.UInt32BitsToSingle(ReadUInt32()); }

		public string ReadString()
		{
			ushort count = ReadUInt16();
			if (count == 0) return "";
			if (m_Pos + count > m_Length)
				throw new IndexOutOfRangeException("ReadString out of range: " + count);
			string s = Encoding.UTF8.GetString(m_Buffer, m_Pos, count);
			m_Pos += count;
			return s;
		}

		public byte[] ReadBytes(int count)
		{
			if (count < 0 || m_Pos + count > m_Length)
				throw new IndexOutOfRangeException("NetworkReader:ReadBytes " + count);
			byte[] value = new byte[count];
			Array.Copy(m_Buffer, m_Pos, value, 0, count);
			m_Pos += count;
			return value;
		}

		public byte[] ReadBytesAndSize()
		{
			ushort count = ReadUInt16();
			if (count == 0) return null;
			return ReadBytes(count);
		}

		public Vector3 ReadVector3() { return new Vector3(ReadSingle(), ReadSingle(), ReadSingle()); }
		public Quaternion ReadQuaternion() { return new Quaternion(ReadSingle(), ReadSingle(), ReadSingle(), ReadSingle()); }

		// Ids resolve against the server's objects on a server, against the client's otherwise.
		public GameObject ReadGameObject()
		{
			NetworkInstanceId netId = ReadNetworkId();
			if (netId.IsEmpty()) return null;
			return NetworkServer.active ? NetworkServer.FindLocalObject(netId) : ClientScene.FindLocalObject(netId);
		}

		public NetworkIdentity ReadNetworkIdentity()
		{
			GameObject go = ReadGameObject();
			return go == null ? null : go.GetComponent<NetworkIdentity>();
		}

		public override string ToString()
		{
			return "NetBuf sz:" + m_Length + " pos:" + m_Pos;
		}
	}
}
