// Stand-in for the Unity engine (UnityEngine.Networking, UNet HLAPI): SyncList<T> / SyncListStruct<T> — a list whose changes on the server go to the clients as operations; item (de)serialization is public here because the game overrides it publicly and calls it from outside.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine.Networking
{
	public abstract class SyncList<T> : IList<T>, ICollection<T>, IEnumerable<T>, IEnumerable
	{
		public delegate void SyncListChanged(Operation op, int itemIndex);

		public enum Operation
		{
			OP_ADD,
			OP_CLEAR,
			OP_INSERT,
			OP_REMOVE,
			OP_REMOVEAT,
			OP_SET,
			OP_DIRTY
		}

		readonly List<T> m_Objects = new List<T>();
		NetworkBehaviour m_Behaviour;
		int m_CmdHash;
		/// <summary>
		/// Nothing in this stub assigns m_Callback, so the change callbacks in SendMsg and
		/// HandleMsg never run; Unity's SyncList sets it through its public Callback property.
		/// </summary>
		SyncListChanged m_Callback;

		public int Count { get { return m_Objects.Count; } }
		public bool IsReadOnly { get { return false; } }

		public abstract void SerializeItem(NetworkWriter writer, T item);
		public abstract T DeserializeItem(NetworkReader reader);

		public void InitializeBehaviour(NetworkBehaviour beh, int cmdHash)
		{
			m_Behaviour = beh;
			m_CmdHash = cmdHash;
		}

		// On the server each change goes to the ready remote clients as
		// [netId][packed hash][op][packed index][item?]; the host's client shares the list.
		void SendMsg(Operation op, int itemIndex, T item)
		{
			if (m_Behaviour == null || !m_Behaviour.isServer) return;
			NetworkIdentity uv = m_Behaviour.GetComponent<NetworkIdentity>();
			if (uv == null || uv.netId.IsEmpty()) return;
			NetworkWriter writer = new NetworkWriter();
			writer.StartMessage(MsgType.SyncList);
			writer.Write(uv.netId);
			writer.WritePackedUInt32((uint)m_CmdHash);
			writer.Write((byte)op);
			writer.WritePackedUInt32((uint)itemIndex);
			if (op == Operation.OP_ADD || op == Operation.OP_INSERT || op == Operation.OP_REMOVE || op == Operation.OP_SET)
				SerializeItem(writer, item);
			writer.FinishMessage();
			NetworkServer.SendWriterToReady(uv, writer, m_Behaviour.GetNetworkChannel(), false);
			if (m_Behaviour.isServer && m_Behaviour.isClient && m_Callback != null) m_Callback(op, itemIndex);
		}

		void SendMsg(Operation op, int itemIndex) { SendMsg(op, itemIndex, default(T)); }

		public void HandleMsg(NetworkReader reader)
		{
			Operation op = (Operation)reader.ReadByte();
			int itemIndex = (int)reader.ReadPackedUInt32();
			T item = default(T);
			switch (op)
			{
				case Operation.OP_ADD:
					item = DeserializeItem(reader);
					m_Objects.Add(item);
					break;
				case Operation.OP_CLEAR:
					m_Objects.Clear();
					break;
				case Operation.OP_INSERT:
					item = DeserializeItem(reader);
					m_Objects.Insert(itemIndex, item);
					break;
				case Operation.OP_REMOVE:
					item = DeserializeItem(reader);
					m_Objects.Remove(item);
					break;
				case Operation.OP_REMOVEAT:
					m_Objects.RemoveAt(itemIndex);
					break;
				case Operation.OP_SET:
				// No method here sends OP_DIRTY, unlike Unity's Dirty(index), so a received one
				// only reaches the callback.
				case Operation.OP_DIRTY:
					if (op == Operation.OP_SET) m_Objects[itemIndex] = DeserializeItem(reader);
					break;
			}
			if (m_Callback != null) m_Callback(op, itemIndex);
		}

		// Adds without telling anyone (used when a whole list arrives in a state update).
		public void AddInternal(T item) { m_Objects.Add(item); }

		public void Add(T item)
		{
			m_Objects.Add(item);
			SendMsg(Operation.OP_ADD, m_Objects.Count - 1, item);
		}

		public void Clear()
		{
			m_Objects.Clear();
			SendMsg(Operation.OP_CLEAR, 0);
		}

		public bool Contains(T item) { return m_Objects.Contains(item); }

		public void CopyTo(T[] array, int index) { m_Objects.CopyTo(array, index); }

		public int IndexOf(T item) { return m_Objects.IndexOf(item); }

		public void Insert(int index, T item)
		{
			m_Objects.Insert(index, item);
			SendMsg(Operation.OP_INSERT, index, item);
		}

		public bool Remove(T item)
		{
			bool result = m_Objects.Remove(item);
			if (result) SendMsg(Operation.OP_REMOVE, 0, item);
			return result;
		}

		public void RemoveAt(int index)
		{
			m_Objects.RemoveAt(index);
			SendMsg(Operation.OP_REMOVEAT, index);
		}

		public T this[int i]
		{
			get { return m_Objects[i]; }
			set
			{
				bool changed = value == null ? m_Objects[i] != null : !value.Equals(m_Objects[i]);
				m_Objects[i] = value;
				if (changed) SendMsg(Operation.OP_SET, i, value);
			}
		}

		public IEnumerator<T> GetEnumerator() { return m_Objects.GetEnumerator(); }

		IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
	}

	public abstract class SyncListStruct<T> : SyncList<T> where T : struct
	{
		public new void AddInternal(T item) { base.AddInternal(item); }

		public T GetItem(int i) { return base[i]; }

		public new ushort Count { get { return (ushort)base.Count; } }
	}
}
