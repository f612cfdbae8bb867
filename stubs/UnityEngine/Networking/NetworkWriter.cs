// Stand-in for the Unity engine (UnityEngine.Networking, UNet HLAPI): NetworkWriter — little-endian binary writer with UNet-style packed uints and message framing ([ushort size][short type][body]).
using System;
using System.Text;

namespace UnityEngine.Networking
{
	public class NetworkWriter
	{
		byte[] m_Buffer;
		int m_Pos;

		public NetworkWriter() { m_Buffer = new byte[64]; }

		internal int Length { get { return m_Pos; } }

		public byte[] ToArray()
		{
			byte[] copy = new byte[m_Pos];
			Array.Copy(m_Buffer, copy, m_Pos);
			return copy;
		}

		public byte[] AsArray() { return m_Buffer; }

		public void SeekZero() { m_Pos = 0; }

		void Grow(int count)
		{
			if (m_Pos + count <= m_Buffer.Length) return;
			int size = Math.Max(m_Buffer.Length * 2, m_Pos + count);
			Array.Resize(ref m_Buffer, size);
		}

		void Put(byte b) { Grow(1); m_Buffer[m_Pos++] = b; }

		// Values up to 240 take one byte; larger ones take 2 to 5 bytes, the first byte telling
		// which form follows (241-248: two bytes, 249: three, 250: four, 251: five).
		public void WritePackedUInt32(uint value)
		{
			if (value <= 240)
				Put((byte)value);
			else if (value <= 2287)
			{
				Put((byte)((value - 240) / 256 + 241));
				Put((byte)((value - 240) % 256));
			}
			else if (value <= 67823)
			{
				Put(249);
				Put((byte)((value - 2288) / 256));
				Put((byte)((value - 2288) % 256));
			}
			else if (value <= 16777215)
			{
				Put(250);
				Put((byte)value); Put((byte)(value >> 8)); Put((byte)(value >> 16));
			}
			else
			{
				Put(251);
				Put((byte)value); Put((byte)(value >> 8)); Put((byte)(value >> 16)); Put((byte)(value >> 24));
			}
		}

		public void Write(NetworkInstanceId value) { WritePackedUInt32(value.Value); }

		public void Write(byte value) { Put(value); }
		public void Write(bool value) { Put((byte)(value ? 1 : 0)); }

		public void Write(short value) { Put((byte)value); Put((byte)(value >> 8)); }
		public void Write(ushort value) { Put((byte)value); Put((byte)(value >> 8)); }

		public void Write(int value) { Write((uint)value); }
		public void Write(uint value)
		{
			Put((byte)value); Put((byte)(value >> 8)); Put((byte)(value >> 16)); Put((byte)(value >> 24));
		}

		public void Write(float value) { Write(BitConverter.SingleToUInt32Bits(value)); }

		// A null string goes out as the empty string: a ushort byte count, then UTF-8 bytes.
		public void Write(string value)
		{
			if (value == null) { Write((ushort)0); return; }
			byte[] bytes = Encoding.UTF8.GetBytes(value);
			if (bytes.Length >= 32768)
				throw new IndexOutOfRangeException("Serialize(string) too long: " + value.Length);
			Write((ushort)bytes.Length);
			Write(bytes, 0, bytes.Length);
		}

		public void Write(byte[] buffer, int offset, int count)
		{
			Grow(count);
			Array.Copy(buffer, offset, m_Buffer, m_Pos, count);
			m_Pos += count;
		}

		public void WriteBytesAndSize(byte[] buffer, int count)
		{
			if (buffer == null || count == 0) { Write((ushort)0); return; }
			Write((ushort)count);
			Write(buffer, 0, count);
		}

		public void Write(Vector3 value) { Write(value.x); Write(value.y); Write(value.z); }
		public void Write(Quaternion value) { Write(value.x); Write(value.y); Write(value.z); Write(value.w); }

		// Objects travel as the netId of their NetworkIdentity; null or an unspawned object as 0.
		public void Write(NetworkIdentity value)
		{
			if (value == null) { WritePackedUInt32(0); return; }
			Write(value.netId);
		}

		public void Write(GameObject value)
		{
			if (value == null) { WritePackedUInt32(0); return; }
			NetworkIdentity id = value.GetComponent<NetworkIdentity>();
			if (id == null)
			{
				Debug.LogWarning("NetworkWriter " + value + " has no NetworkIdentity");
				WritePackedUInt32(0);
				return;
			}
			Write(id.netId);
		}

		// StartMessage leaves room for the size, FinishMessage fills it in: size counts the body
		// after the 4-byte header.
		public void StartMessage(short msgType)
		{
			SeekZero();
			Write((ushort)0);
			Write(msgType);
		}

		public void FinishMessage()
		{
			ushort size = (ushort)(m_Pos - 4);
			m_Buffer[0] = (byte)size;
			m_Buffer[1] = (byte)(size >> 8);
		}
	}
}
