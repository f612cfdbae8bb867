// Stand-in for DOTween (DG.Tweening): tweens move their transform over their duration, advanced each frame by a hidden
// MonoBehaviour, with DOTween's default ease (OutQuad) for moves and rotations.
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
	public interface IDOTweenInit
	{
	}

	public abstract class Tween
	{
		internal Transform target;
		internal float duration;
		internal float elapsed;
		internal bool started;

		// Captures the start value on the tween's first update, as DOTween does.
		internal abstract void Startup();
		internal abstract void Apply(float position);

		// Returns false once the tween is finished or its target is gone.
		internal bool Advance(float deltaTime)
		{
			if (target == null)
				return false;
			if (!started)
			{
				Startup();
				started = true;
			}
			elapsed += deltaTime;
			Apply(duration > 0f ? Mathf.Clamp01(elapsed / duration) : 1f);
			return elapsed < duration;
		}

		internal static float OutQuad(float t)
		{
			return -t * (t - 2f);
		}
	}

	public abstract class Tweener : Tween
	{
	}

	sealed class MoveTweener : Tweener
	{
		Vector3 from, to;
		bool snapping;

		internal MoveTweener(Vector3 to, bool snapping)
		{
			this.to = to;
			this.snapping = snapping;
		}

		internal override void Startup()
		{
			from = target.position;
		}

		internal override void Apply(float position)
		{
			Vector3 p = Vector3.Lerp(from, to, OutQuad(position));
			target.position = snapping ? new Vector3(Mathf.Round(p.x), Mathf.Round(p.y), Mathf.Round(p.z)) : p;
		}
	}

	sealed class LocalRotateTweener : Tweener
	{
		Quaternion from, to;

		internal LocalRotateTweener(Vector3 toEuler)
		{
			to = Quaternion.Euler(toEuler);
		}

		internal override void Startup()
		{
			from = target.localRotation;
		}

		internal override void Apply(float position)
		{
			target.localRotation = Quaternion.Slerp(from, to, OutQuad(position));
		}
	}

	// Shakes around the start local position through vibrato points per second, each one away from the last,
	// turned at random by up to randomness (of 180), and ends back at the start.
	sealed class ShakePositionTweener : Tweener
	{
		readonly float strength, randomness;
		readonly int vibrato;
		readonly bool snapping, fadeOut;
		Vector3 origin;
		Vector3[] offsets;

		internal ShakePositionTweener(float strength, int vibrato, float randomness, bool snapping, bool fadeOut)
		{
			this.strength = strength;
			this.vibrato = vibrato;
			this.randomness = randomness;
			this.snapping = snapping;
			this.fadeOut = fadeOut;
		}

		internal override void Startup()
		{
			origin = target.localPosition;
			int count = Mathf.Max(2, (int)(vibrato * duration));
			offsets = new Vector3[count + 1];
			Vector3 dir = RandomDirection();
			for (int i = 0; i < count - 1; i++)
			{
				float s = fadeOut ? strength * (1f - (float)i / count) : strength;
				offsets[i + 1] = dir * s;
				Vector3 turned = -dir + RandomDirection() * Mathf.Clamp01(randomness / 180f);
				dir = turned == Vector3.zero ? -dir : turned.normalized;
			}
			// offsets[0] and offsets[count] are zero: from the start position and back to it.
		}

		static Vector3 RandomDirection()
		{
			Vector3 v = new Vector3(Random.Range(-1f, 1f), Random.Range(-1f, 1f), Random.Range(-1f, 1f));
			return v == Vector3.zero ? Vector3.up : v.normalized;
		}

		internal override void Apply(float position)
		{
			float f = position * (offsets.Length - 1);
			int i = Mathf.Min((int)f, offsets.Length - 2);
			Vector3 p = origin + Vector3.Lerp(offsets[i], offsets[i + 1], f - i);
			target.localPosition = snapping ? new Vector3(Mathf.Round(p.x), Mathf.Round(p.y), Mathf.Round(p.z)) : p;
		}
	}

	public class DOTween
	{
		static DOTweenComponent instance;

		public static IDOTweenInit Init(bool? recycleAllByDefault = null, bool? useSafeMode = null)
		{
			if (instance == null)
			{
				GameObject go = new GameObject("[DOTween]");
				Object.DontDestroyOnLoad(go);
				instance = go.AddComponent<DOTweenComponent>();
			}
			return instance;
		}

		internal static T Play<T>(T tween, Transform target, float duration) where T : Tween
		{
			Init();
			tween.target = target;
			tween.duration = duration;
			instance.tweens.Add(tween);
			return tween;
		}
	}

	// The hidden object that advances every running tween once per frame.
	sealed class DOTweenComponent : MonoBehaviour, IDOTweenInit
	{
		internal readonly List<Tween> tweens = new List<Tween>();

		void Update()
		{
			float dt = Time.deltaTime;
			foreach (Tween t in tweens.ToArray())
				if (!t.Advance(dt))
					tweens.Remove(t);
		}
	}

	public static class ShortcutExtensions
	{
		public static Tweener DOMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
		{
			return DOTween.Play(new MoveTweener(endValue, snapping), target, duration);
		}

		public static Tweener DOLocalRotate(this Transform target, Vector3 endValue, float duration)
		{
			return DOTween.Play(new LocalRotateTweener(endValue), target, duration);
		}

		public static Tweener DOShakePosition(this Transform target, float duration, float strength = 1f, int vibrato = 10, float randomness = 90f, bool snapping = false, bool fadeOut = true)
		{
			return DOTween.Play(new ShakePositionTweener(strength, vibrato, randomness, snapping, fadeOut), target, duration);
		}
	}
}
