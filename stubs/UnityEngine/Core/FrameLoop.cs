// Stand-in for the Unity engine (UnityEngine core): the frame loop driver (not an engine API) — the start and the tests step the engine with it.
using System;
using System.Diagnostics;
using System.Threading;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;

namespace UnityEngine
{
	public static class FrameLoop
	{
		static bool s_running;

		// one frame: scene loads, Start for new scripts, FixedUpdate steps, Update, coroutines, LateUpdate,
		// trigger checks, end-of-frame coroutines, then the destroys of the frame
		public static void Step(float deltaTime = 1f / 60f)
		{
			SceneManager.ProcessPendingLoads();

			float dt = deltaTime > Time.maximumDeltaTime ? Time.maximumDeltaTime : deltaTime;
			Time.s_frameCount++;
			Time.s_deltaTime = dt * Time.timeScale;
			Time.s_time += Time.s_deltaTime;

			Engine.RunStarts();

			while (Time.s_fixedTime + Time.fixedDeltaTime <= Time.s_time + 1e-6)
			{
				Time.s_fixedTime += Time.fixedDeltaTime;
				Time.s_inFixedStep = true;
				try { Engine.Broadcast("FixedUpdate"); }
				finally { Time.s_inFixedStep = false; }
			}

			Engine.Broadcast("Update");
			Coroutines.Resume(Coroutines.Phase.Update);
			Engine.Broadcast("LateUpdate");
			Physics.UpdateTriggers();
			Coroutines.Resume(Coroutines.Phase.EndOfFrame);
			Engine.ProcessDestroys();
			Input.EndFrame();
		}

		// steps in real time (a frame every deltaTime seconds, as a player runs) until Application.Quit()
		// or maxFrames frames, then sends OnApplicationQuit
		public static void Run(float deltaTime = 1f / 60f, int maxFrames = -1)
		{
			if (s_running) throw new InvalidOperationException("FrameLoop.Run is already running");
			s_running = true;
			Application.s_quitRequested = false;
			Stopwatch clock = Stopwatch.StartNew();
			double due = 0;
			try
			{
				for (int n = 0; (maxFrames < 0 || n < maxFrames) && !Application.s_quitRequested; n++)
				{
					Step(deltaTime);
					due += deltaTime;
					double ahead = due - clock.Elapsed.TotalSeconds;
					if (ahead > 0) Thread.Sleep(TimeSpan.FromSeconds(ahead));
					else if (ahead < -1.0) due = clock.Elapsed.TotalSeconds;	// far behind: don't rush to catch up
				}
				if (Application.s_quitRequested)
				{
					foreach (MonoBehaviour b in Engine.AllBehaviours())
						if (!b.m_destroyed && b.gameObject.activeInHierarchy) Messages.Call(b, "OnApplicationQuit");
					PlayerPrefs.Save();
				}
			}
			finally { s_running = false; }
		}

		// a clean engine: every object destroyed, no scenes, time and input back to zero
		public static void Reset()
		{
			Engine.Clear();
			Coroutines.Clear();
			SceneManager.ResetAll();
			Physics.ResetAll();
			Time.ResetAll();
			Input.ResetAll();
			PlayerPrefs.ResetAll();
			Application.s_quitRequested = false;
		}

		// registers a scene builder: its build index is the order of registration
		public static void AddScene(string name, Action build)
		{
			SceneManager.Register(name, build);
		}
	}
}
