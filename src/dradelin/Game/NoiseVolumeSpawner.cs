/*
 * Spawns noise volumes through a static call that takes a free entry from the NoiseVolumePool on
 * this object; it does nothing until Start has fetched the pool, or when no entry is free.
 */
using UnityEngine;
using dradelin.Engine.Actors.Sense;

namespace dradelin.Game
{
	[AddComponentMenu("xlDev/Managers/NoiseVolumeSpawner")]
	public class NoiseVolumeSpawner : dradelin.Core.Singleton<NoiseVolumeSpawner>
	{
		const float defaultSpawnValue = 0.1f; // 10cm up
		NoiseVolumePool noisePool;
		public float defaultDiameter = 10.0f;
		[UnityEngine.Serialization.FormerlySerializedAs("showRunVolume")]
		public bool showRunNoise = true;

		void Start()
		{
			noisePool = GetComponent<NoiseVolumePool>();
		}

		public static void SpawnSoundvolume(Transform tr, float diameter = -1)
		{
			if (!instance || instance.noisePool == null)
				return;

			// -1 selects defaultDiameter; with 10, SpawnNoiseVolume gets 5 for X and Z and 0.1 for
			// Y.
			if (diameter == -1)
				diameter = instance.defaultDiameter;

			var nEntry = instance.noisePool.GetFreeNoiseVolume();
			if (nEntry == null)
				return;
			nEntry.SpawnNoiseVolume(tr, new Vector3(diameter * 0.5f, defaultSpawnValue, diameter * 0.5f));
		}
	}
}
