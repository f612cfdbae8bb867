using UnityEngine;
using dradelin.Core;
using dradelin.Game.Utility;

namespace dradelin.Game.FX {
	[AddComponentMenu("xlDev/Game/FX/HackerMaterialManager")]
	public class HackerMovementFeedback : MonoBehaviour {

		public MeshRenderer rend;
		Material mat;

		public void SetProgress(float percent) {

			// dont' do anything if we have no renderer or the renderer has no material
			if(!rend)
				return;

			// Retrieve or instantiate (only once) the material
			mat = rend.material;

			// Skips shaders that lack the property; percent is passed as given, with no clamping.
			if(!mat || !mat.HasProperty("_SlideArrow"))
				return;

			// Arrow slider on the shader
			mat.SetFloat("_SlideArrow", percent);
		}
	}
}
