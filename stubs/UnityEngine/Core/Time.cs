// Stand-in for the Unity engine (UnityEngine core): Time, driven by FrameLoop.Step.
using System.Diagnostics;

namespace UnityEngine
{
	public sealed class Time
	{
		static readonly Stopwatch s_clock = Stopwatch.StartNew();
		internal static double s_time, s_fixedTime;	// summed in double so long runs don't drift
		internal static float s_deltaTime;
		internal static int s_frameCount;
		internal static bool s_inFixedStep;
		static float s_timeScale = 1f;
		static float s_fixedDeltaTime = 0.02f;

		public static float time { get { return (float)(s_inFixedStep ? s_fixedTime : s_time); } }
		public static float deltaTime { get { return s_inFixedStep ? s_fixedDeltaTime : s_deltaTime; } }
		public static int frameCount { get { return s_frameCount; } }
		/// <summary>
		/// Counts from when this class's static fields are set up, not from player start as in
		/// Unity, and ResetAll leaves this clock running.
		/// </summary>
		public static float realtimeSinceStartup { get { return (float)s_clock.Elapsed.TotalSeconds; } }
		public static float maximumDeltaTime { get; set; } = 0.3333333f;

		public static float fixedDeltaTime
		{
			get { return s_fixedDeltaTime; }
			set { s_fixedDeltaTime = value > 0.0001f ? value : 0.0001f; }
		}

		public static float timeScale
		{
			get { return s_timeScale; }
			set { s_timeScale = value < 0f ? 0f : value; }
		}

		internal static void ResetAll()
		{
			s_time = s_fixedTime = 0;
			s_deltaTime = 0f;
			s_frameCount = 0;
			s_inFixedStep = false;
			s_timeScale = 1f;
			s_fixedDeltaTime = 0.02f;
			maximumDeltaTime = 0.3333333f;
		}
	}
}
