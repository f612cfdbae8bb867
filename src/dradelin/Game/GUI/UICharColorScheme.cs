/*
 * Holds named two-color cloth schemes for one cloth style. Outside play mode, it pushes the first
 * scheme onto the CharSelectionMaterialModifier that Start found among its children, inactive ones
 * included.
 */
using UnityEngine;

namespace dradelin.Game.GUI
{
	[AddComponentMenu("xlDev/UI/Menu/UICharColorScheme")]
	public class UICharColorScheme : MonoBehaviour 
	{
		#region //structs

		[System.Serializable]
		public class ColorScheme
		{
			public string 	schemeName;
			public Color	color1;
			public Color	color2;
		}
		#endregion //structs
		
		#region //references
		/// <summary>
		/// UICharCreationFromData reads entry colorId of this array, taken from the style whose
		/// index this object has.
		/// </summary>
		public ColorScheme[] clothColor;	
		#endregion //references

		#region //private vars
		
		private CharSelectionMaterialModifier charmodifier;
		
		#endregion //private vars

		#region //functions

		public void Start()
		{
			charmodifier = this.GetComponentInChildren<CharSelectionMaterialModifier>(true);
		}

		public void Update()
		{
			if(Application.isPlaying)
				return;
			
			if(clothColor == null || clothColor.Length < 1)
				return;
			
			charmodifier.SetClothColors(clothColor[0].color1, clothColor[0].color2);
		}
		#endregion //functions
	}
}
