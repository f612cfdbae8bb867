// Stand-in for the Unity engine (UnityEngine core): Application — paths of this project and of the user; Quit ends FrameLoop.Run.
using System;
using System.IO;

namespace UnityEngine
{
	public sealed class Application
	{
		static string s_root;
		internal static bool s_quitRequested;

		// the folder holding Game.csproj, found by walking up from the working directory or the binaries
		internal static string ProjectRoot
		{
			get
			{
				if (s_root == null)
					s_root = FindRoot(Directory.GetCurrentDirectory()) ?? FindRoot(AppContext.BaseDirectory) ?? Directory.GetCurrentDirectory();
				return s_root;
			}
		}

		static string FindRoot(string start)
		{
			for (DirectoryInfo d = new DirectoryInfo(start); d != null; d = d.Parent)
				if (File.Exists(Path.Combine(d.FullName, "Game.csproj"))) return d.FullName;
			return null;
		}

		public static string dataPath { get { return Path.Combine(ProjectRoot, "Assets"); } }
		public static string streamingAssetsPath { get { return Path.Combine(ProjectRoot, "Assets", "StreamingAssets"); } }

		// GAME_PERSISTENT_DATA overrides the folder (tests point it at a temporary folder)
		public static string persistentDataPath
		{
			get
			{
				string dir = Environment.GetEnvironmentVariable("GAME_PERSISTENT_DATA");
				if (string.IsNullOrEmpty(dir))
					dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "game-standin");
				Directory.CreateDirectory(dir);
				return dir;
			}
		}

		public static bool isPlaying { get { return true; } }
		public static bool isEditor { get { return false; } }

		public static void Quit() { s_quitRequested = true; }
	}
}
