// Stand-in for the Unity engine (UnityEngine core): the coroutine scheduler of MonoBehaviour.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.StandIn
{
	/// <summary>
	/// Each started routine keeps a stack of nested enumerators, runs its first step at once, and
	/// is then resumed by Resume in the Update or EndOfFrame phase. A null or other plain yield
	/// waits one frame, WaitForSeconds waits until Time.time reaches its end, and AsyncOperation or
	/// any object with a public bool isDone waits until that is done. A yielded Coroutine waits
	/// until it finishes. Routines whose owner is destroyed or inactive are dropped.
	/// </summary>
	internal static class Coroutines
	{
		internal enum Phase { Update, EndOfFrame }

		internal sealed class Routine
		{
			public MonoBehaviour owner;
			public readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
			public IEnumerator root;
			public Coroutine handle;
			public bool done;
			public object wait;
			public float waitUntil;
			public int yieldedFrame;
			public readonly List<Routine> waiters = new List<Routine>();
		}

		static readonly List<Routine> s_all = new List<Routine>();

		internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
		{
			if (owner.m_destroyed || !owner.gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.gameObject.name + "' is inactive!", owner);
				return null;
			}
			Routine r = new Routine { owner = owner, root = routine };
			r.stack.Push(routine);
			r.handle = new Coroutine { m_routine = r };
			s_all.Add(r);
			Advance(r);
			// as the engine does, a routine that ended within its first step gives no handle
			return r.done ? null : r.handle;
		}

		static void Advance(Routine r)
		{
			r.wait = null;
			while (!r.done)
			{
				IEnumerator top = r.stack.Peek();
				bool moved;
				try { moved = top.MoveNext(); }
				catch (Exception e)
				{
					Debug.LogException(e, r.owner);
					Finish(r);
					return;
				}
				if (r.done) return;
				if (!moved)
				{
					r.stack.Pop();
					if (r.stack.Count == 0) { Finish(r); return; }
					continue;
				}
				object y = top.Current;
				IEnumerator nested = y as IEnumerator;
				if (nested != null)
				{
					r.stack.Push(nested);
					continue;
				}
				Coroutine c = y as Coroutine;
				if (c != null)
				{
					if (c.m_routine == null || c.m_routine.done) continue;
					r.wait = c;
					c.m_routine.waiters.Add(r);
					return;
				}
				r.wait = y;
				r.yieldedFrame = Time.frameCount;
				WaitForSeconds w = y as WaitForSeconds;
				if (w != null) r.waitUntil = Time.time + w.m_Seconds;
				return;
			}
		}

		static void Finish(Routine r)
		{
			if (r.done) return;
			r.done = true;
			s_all.Remove(r);
			foreach (Routine w in r.waiters.ToArray())
				if (!w.done && w.wait == r.handle) Advance(w);
			r.waiters.Clear();
		}

		static void Kill(Routine r)
		{
			r.done = true;
			r.stack.Clear();
			r.waiters.Clear();
			s_all.Remove(r);
		}

		internal static void Resume(Phase phase)
		{
			foreach (Routine r in s_all.ToArray())
			{
				if (r.done) continue;
				if (r.owner.m_destroyed || !r.owner.gameObject.activeInHierarchy) { Kill(r); continue; }
				object w = r.wait;
				bool go;
				switch (phase)
				{
					case Phase.EndOfFrame: go = w is WaitForEndOfFrame; break;
					default:
						if (w is WaitForEndOfFrame || w is Coroutine || r.yieldedFrame >= Time.frameCount) go = false;
						else if (w is WaitForSeconds) go = Time.time >= r.waitUntil;
						else if (w is AsyncOperation) go = ((AsyncOperation)w).isDone;
						else go = !IsPending(w);
						break;
				}
				if (go) Advance(r);
			}
		}

		// other waitable objects (a web request, …) expose isDone
		static bool IsPending(object w)
		{
			if (w == null) return false;
			PropertyInfo p = w.GetType().GetProperty("isDone", BindingFlags.Instance | BindingFlags.Public);
			if (p == null || p.PropertyType != typeof(bool)) return false;
			try { return !(bool)p.GetValue(w, null); }
			catch (Exception) { return false; }
		}

		internal static void Stop(MonoBehaviour owner, IEnumerator routine)
		{
			foreach (Routine r in s_all.ToArray())
				if (r.owner == owner && ReferenceEquals(r.root, routine)) Kill(r);
		}

		internal static void Stop(MonoBehaviour owner, Coroutine routine)
		{
			if (routine != null && routine.m_routine != null && ReferenceEquals(routine.m_routine.owner, owner)) Kill(routine.m_routine);
		}

		internal static void StopAll(MonoBehaviour owner)
		{
			foreach (Routine r in s_all.ToArray())
				if (ReferenceEquals(r.owner, owner)) Kill(r);
		}

		internal static void Clear() { s_all.Clear(); }
	}
}
