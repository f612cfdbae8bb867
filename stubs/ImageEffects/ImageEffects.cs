// Stand-in for Unity Standard Assets image effects (UnityStandardAssets.ImageEffects): plain camera components, nothing is rendered.
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
	public class NoiseAndGrain : MonoBehaviour
	{
	}

	public class EdgeDetection : MonoBehaviour
	{
		public float lumThreshold = 0.2f;
		public float edgeExp = 1.0f;
	}
}
