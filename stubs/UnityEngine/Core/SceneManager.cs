// Stand-in for the Unity engine (UnityEngine.SceneManagement): scenes are builders registered by the start (FrameLoop.AddScene); loading replaces the roots not kept by DontDestroyOnLoad.
using System;
using System.Collections.Generic;
using UnityEngine.StandIn;

namespace UnityEngine.SceneManagement
{
	/// <summary>
	/// Scenes are builder actions registered in order, and that order gives their build index.
	/// Loads are queued and run when ProcessPendingLoads drains the queue, with new objects placed
	/// in the scene being built. A Single load destroys the roots of every scene except the
	/// DontDestroyOnLoad one. Unlike Unity, this stub raises no sceneLoaded event and instead
	/// broadcasts OnLevelWasLoaded with the build index.
	/// </summary>
	public enum LoadSceneMode
	{
		Single = 0,
		Additive = 1
	}

	public struct Scene
	{
		internal int m_Handle;

		internal Scene(int handle) { m_Handle = handle; }

		internal SceneManager.SceneData Data { get { return SceneManager.Get(m_Handle); } }

		public string name { get { SceneManager.SceneData d = Data; return d != null ? d.name : null; } }

		/// <summary>
		/// Unlike Unity's Scene, this struct defines no == or != operators, so compare scenes with
		/// Equals.
		/// </summary>
		public override int GetHashCode() { return m_Handle; }
		public override bool Equals(object other) { return other is Scene && ((Scene)other).m_Handle == m_Handle; }
	}

	public class SceneManager
	{
		internal sealed class SceneData
		{
			public int handle;
			public string name;
			public readonly List<GameObject> roots = new List<GameObject>();
		}

		sealed class PendingLoad
		{
			public int index;
			public LoadSceneMode mode;
			public AsyncOperation op;
		}

		static readonly List<KeyValuePair<string, Action>> s_builders = new List<KeyValuePair<string, Action>>();
		static readonly Dictionary<int, SceneData> s_scenes = new Dictionary<int, SceneData>();
		static readonly List<PendingLoad> s_pending = new List<PendingLoad>();
		static int s_nextHandle = 1;
		static SceneData s_active, s_building, s_dontDestroy;


		internal static SceneData Get(int handle)
		{
			SceneData d;
			return s_scenes.TryGetValue(handle, out d) ? d : null;
		}

		static SceneData NewScene(string name)
		{
			SceneData d = new SceneData { handle = s_nextHandle++, name = name };
			s_scenes[d.handle] = d;
			return d;
		}

		// objects made outside any load go to the active scene (an untitled one before the first load)
		internal static Scene SceneForNewObjects()
		{
			if (s_building != null) return new Scene(s_building.handle);
			if (s_active == null) s_active = NewScene("");
			return new Scene(s_active.handle);
		}

		static SceneData DontDestroyScene
		{
			get
			{
				if (s_dontDestroy == null) s_dontDestroy = NewScene("DontDestroyOnLoad");
				return s_dontDestroy;
			}
		}

		internal static void RootAdded(GameObject go)
		{
			SceneData d = go.m_scene.Data;
			if (d == null) { go.m_scene = SceneForNewObjects(); d = go.m_scene.Data; }
			if (!d.roots.Contains(go)) d.roots.Add(go);
		}

		internal static void RootRemoved(GameObject go)
		{
			SceneData d = go.m_scene.Data;
			if (d != null) d.roots.Remove(go);
		}

		internal static void Reparented(GameObject go, GameObject parent)
		{
			SetScene(go.transform, parent.m_scene);
		}

		static void SetScene(Transform t, Scene s)
		{
			t.gameObject.m_scene = s;
			foreach (Transform c in t.m_children) SetScene(c, s);
		}

		internal static void MoveToDontDestroy(GameObject root)
		{
			if (root.m_scene.Data == DontDestroyScene) return;
			RootRemoved(root);
			SetScene(root.transform, new Scene(DontDestroyScene.handle));
			DontDestroyScene.roots.Add(root);
		}

		// --- queries -----------------------------------------------------------------------------
		public static Scene GetActiveScene()
		{
			if (s_active == null) return SceneForNewObjects();
			return new Scene(s_active.handle);
		}

		// --- loading -----------------------------------------------------------------------------
		internal static void Register(string name, Action build)
		{
			s_builders.Add(new KeyValuePair<string, Action>(name, build));
		}

		static int IndexOf(string sceneName)
		{
			for (int i = 0; i < s_builders.Count; i++)
				if (s_builders[i].Key == sceneName || s_builders[i].Key.EndsWith("/" + sceneName)) return i;
			return -1;
		}

		public static void LoadScene(string sceneName) { LoadScene(sceneName, LoadSceneMode.Single); }

		public static void LoadScene(string sceneName, LoadSceneMode mode)
		{
			int i = IndexOf(sceneName);
			if (i < 0) { Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded."); return; }
			Queue(i, mode, null);
		}

		public static void LoadScene(int sceneBuildIndex) { LoadScene(sceneBuildIndex, LoadSceneMode.Single); }

		public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode)
		{
			if (sceneBuildIndex < 0 || sceneBuildIndex >= s_builders.Count) { Debug.LogError("Cannot load scene: Invalid scene name (empty string) and invalid build index " + sceneBuildIndex); return; }
			Queue(sceneBuildIndex, mode, null);
		}

		public static AsyncOperation LoadSceneAsync(string sceneName) { return LoadSceneAsync(sceneName, LoadSceneMode.Single); }

		public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
		{
			int i = IndexOf(sceneName);
			if (i < 0) { Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded."); return null; }
			AsyncOperation op = new AsyncOperation();
			Queue(i, mode, op);
			return op;
		}

		static void Queue(int index, LoadSceneMode mode, AsyncOperation op)
		{
			s_pending.Add(new PendingLoad { index = index, mode = mode, op = op });
		}

		static void UnloadData(SceneData d)
		{
			foreach (GameObject go in d.roots.ToArray()) Engine.DestroyNow(go);
			s_scenes.Remove(d.handle);
		}

		// called by the frame loop at the start of a frame
		internal static void ProcessPendingLoads()
		{
			while (s_pending.Count > 0)
			{
				PendingLoad p = s_pending[0];
				s_pending.RemoveAt(0);
				Load(p);
			}
		}

		static void Load(PendingLoad p)
		{
			KeyValuePair<string, Action> b = s_builders[p.index];
			if (p.mode == LoadSceneMode.Single)
				foreach (SceneData d in new List<SceneData>(s_scenes.Values))
					if (d != s_dontDestroy) UnloadData(d);
			SceneData scene = NewScene(b.Key);
			if (p.mode == LoadSceneMode.Single) s_active = scene;
			SceneData prevBuilding = s_building;
			s_building = scene;
			try { if (b.Value != null) b.Value(); }
			catch (Exception e) { Debug.LogException(e); }
			finally { s_building = prevBuilding; }
			if (p.op != null) p.op.m_isDone = true;
			Engine.BroadcastAll("OnLevelWasLoaded", p.index);
		}

		internal static void ResetAll()
		{
			s_builders.Clear();
			s_scenes.Clear();
			s_pending.Clear();
			s_active = s_building = s_dontDestroy = null;
		}
	}
}
