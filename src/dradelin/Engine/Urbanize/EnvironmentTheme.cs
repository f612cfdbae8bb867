using UnityEngine;

namespace dradelin.Engine.Urbanize
{
	/// <summary>
	/// Represents a theme of LED lights and lamps.
	/// </summary>
	[AddComponentMenu("evlaVex/Urbanize/EnvironmentTheme"), CreateAssetMenu(fileName = "EnvironmentTheme", menuName = "evlaVex/Urbanize/EnvironmentTheme", order = 10)]
	public class EnvironmentTheme : ScriptableObject
	{
		/// <summary>
		/// Represents a database of assets based on configuration.
		/// </summary>
		public ModuleAssetDb assetsDatabase;
		/// <summary>
		/// Represents a configuration of lights for hallway cells.
		/// </summary>
		public LightAssetConfig hallLightConfig;

		/// <summary>
		/// Represents a configuration of lights for block cells.
		/// </summary>
		public LightAssetConfig roomLightConfig;
	}
}
