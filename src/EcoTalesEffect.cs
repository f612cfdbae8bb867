/*
 * Runs every rendered camera image through the assigned material's shader as a full-screen pass.
 */
using UnityEngine;
 
/// <summary>
/// Also applies the effect in the editor outside Play mode.
/// </summary>
[ExecuteInEditMode]
public class EcoTalesEffect : MonoBehaviour
{
	public Material ecoTalesEffect;

	void OnRenderImage(RenderTexture sourceImage, RenderTexture destinationImage)
	{
		Graphics.Blit (sourceImage, destinationImage, ecoTalesEffect);
	}
}
