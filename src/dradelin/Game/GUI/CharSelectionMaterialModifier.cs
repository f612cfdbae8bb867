/*
 * Keeps the material of a skinned mesh renderer and writes two cloth colors or two fur colors into
 * it. Each color is written only when the shader has the matching property. The material is
 * fetched in Start, and again by either setter while it is still missing, so colors can be set
 * before Start has run.
 */
using UnityEngine;

namespace dradelin.Game.GUI
{
	[AddComponentMenu("xlDev/UI/Menu/CharSelectionMaterialModifier")]
	public class CharSelectionMaterialModifier : MonoBehaviour 
	{
		//References
		public SkinnedMeshRenderer rdr;
		
		//Private variables
		Material mat;
		
		#region //functions
		void Start () 
		{
			GetMaterial();
		}
		
		void GetMaterial()
		{
			//Find rdr
			if(!rdr)
			{
				rdr = GetComponent<SkinnedMeshRenderer>();
			}
			
			if(rdr && rdr && rdr.material)
			{
				mat = rdr.material;
			}
		}
		
		public void SetClothColors(Color color1, Color color2)
		{
			if(!mat)
			{
				GetMaterial();
			}
			
			if(!mat)
			{
				return;
			}
			
			if(mat.HasProperty("_ColorCloth1"))
			{
				mat.SetColor("_ColorCloth1", color1);
			}
			
			if(mat.HasProperty("_ColorCloth2"))
			{
				mat.SetColor("_ColorCloth2", color2);
			}
		}
		
		public void SetSkinColors(Color color1, Color color2)
		{
			if(!mat)
			{
				GetMaterial();
			}
			
			if(!mat)
			{
				return;
			}
			
			if(mat != null && mat.HasProperty("_ColorFur1"))
			{
				mat.SetColor("_ColorFur1", color1);
			}
			
			if(mat != null && mat.HasProperty("_ColorFur2"))
			{
				mat.SetColor("_ColorFur2", color2);
			}
		}
		#endregion //functions
	}
}
