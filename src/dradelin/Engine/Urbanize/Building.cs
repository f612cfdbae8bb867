using UnityEngine;
using dradelin.Engine.Utility;

namespace dradelin.Engine.Urbanize
{
	/// <summary>
	/// Represents a base class for buildings.
	/// </summary>
	[AddComponentMenu("evlaVex/Urbanize/Building")]
	public class Building : MonoBehaviour
	{
		/// <summary>
		/// Represents a generic object asset database.
		/// </summary>
		public ModuleAssetDb genericTheme;

		/// <summary>
		/// Represents a specific style asset database.
		/// </summary>
		public ModuleAssetDb specificTheme;

		/// <summary>
		/// Represents a theme for environment entities (for example - lamps, lights and fans).
		/// </summary>
		public EnvironmentTheme environmentTheme;

		/// <summary>
		/// Represents a prefab for the agent player spawn.
		/// </summary>
		public GameObject prefabSpawnAgent;

		/// <summary>
		/// Represents a prefab for the hacker player spawn.
		/// </summary>
		public GameObject prefabSpawnHacker;

		/// <summary>
		/// Shared by all Building instances and created on first use.
		/// </summary>
		private static System.Random ms_rng = null;

		public GameObject GetPrefabObjectFromTheme(params Label[] labels)
		{
			return GetPrefabObjectFromTheme(false, labels);
		}

		public GameObject GetPrefabObjectFromTheme(bool exclusive, params Label[] labels)
		{
			Transform prefab = null;
			GetPrefabFromTheme(ref prefab, exclusive, labels);
			return prefab ? prefab.gameObject : null;
		}

		public Transform GetPrefabFromTheme(params Label[] labels)
		{
			return GetPrefabFromTheme(false, labels);
		}

		public Transform GetPrefabFromTheme(bool exclusive, params Label[] labels)
		{
			Transform prefab = null;
			GetPrefabFromTheme(ref prefab, exclusive, labels);
			return prefab;
		}

		public void GetPrefabFromTheme(ref Transform prefab, params Label[] labels)
		{
			GetPrefabFromTheme(ref prefab, false, labels);
		}

		/// <summary>
		/// The prefab keeps its incoming value when neither theme yields a module.
		/// </summary>
		public void GetPrefabFromTheme(ref Transform prefab, bool exclusive, params Label[] labels)
		{
			ModuleAsset[] modules = null;
			ModuleAssetDb specific = specificTheme;
			if (specific != null)
			{
				modules = specific.GetAssets(exclusive, labels);
			}
			// get from generic styles if there are null modules retrieved
			if (specific == null || modules == null || modules.Length == 0)
			{
				specific = genericTheme;
				// trim from generic theme
				if (specific != null)
				{
					modules = specific.GetAssets(exclusive, labels);
				}
			}
			// exit if no style is available
			if (modules == null || modules.Length == 0)
				return;
			// randomize module's instance
			prefab = modules[GetNextRandom() % modules.Length].transform;
		}

		public static int GetNextRandom()
		{
			if (ms_rng == null)
				ms_rng = new System.Random(Time.frameCount);
			return ms_rng.Next();
		}
	}
}
