/*
 * Builds a character preview from a PlayerAccount.Character record. Only the cloth-style and race
 * objects whose indices match the record are shown. The shown style's modifier is colored from the
 * matching UICharColorScheme entry, and the fur color is set on that style's renderer.
 * UIMenuCharacterCreation calls it after each change; with setOnEnable it also runs on enable from
 * the locally selected character.
 */
using UnityEngine;
using UnityEngine.Serialization;
using dradelin.Core;

namespace dradelin.Game.GUI
{
	[ExecuteInEditMode]
	[AddComponentMenu("xlDev/UI/Menu/UICharCreationFromData")]
	public class UICharCreationFromData : MonoBehaviour 
	{
		#region //public vars

		public bool setOnEnable;
		
		[FormerlySerializedAs("colorScheme")]
		public UICharColorScheme[] styles;
		public GameObject[] clothStyle;
		public GameObject[] raceGO;

		public CharSelectionMaterialModifier[] clothColor;

		public Color racoonFurColor = Color.white;
		public Color defaultFurColor = Color.white;
		#endregion //public vars

		#region //functions

		public void CreateCharacterFromData(PlayerAccount.Character charData)
		{	
			if(charData == null)
				return;
			
			EnableGameObjectAtID(charData.clothStyle, clothStyle);
			EnableGameObjectAtID(charData.race, raceGO);
		
			SetClothColors(charData.clothStyle, charData.clothColor, clothColor);
			
			HotFixRacoon(charData);
		}

		/// <summary>
		/// Race 1 with gender 0 gets racoonFurColor and any other pair gets defaultFurColor. The
		/// color is written to _ColorFur1 of the renderer on the object at the record's cloth
		/// style.
		/// </summary>
		void HotFixRacoon(PlayerAccount.Character charData)
		{
			if(charData == null)
				return;
			
			if(charData.race == 1 && charData.gender == 0)
			{
				if(clothStyle != null && clothStyle[charData.clothStyle] && clothStyle[charData.clothStyle].GetComponent<Renderer>() && clothStyle[charData.clothStyle].GetComponent<Renderer>().material)
				{
					clothStyle[charData.clothStyle].GetComponent<Renderer>().material.SetColor("_ColorFur1", racoonFurColor);
				}
			}
			else
			{
				if(clothStyle != null && clothStyle[charData.clothStyle] && clothStyle[charData.clothStyle].GetComponent<Renderer>() && clothStyle[charData.clothStyle].GetComponent<Renderer>().material)
				{
					clothStyle[charData.clothStyle].GetComponent<Renderer>().material.SetColor("_ColorFur1", defaultFurColor);
				}
			}
		}
		
		/// <summary>
		/// Every slot is set: with four objects and id 2 only index 2 ends active, and an id
		/// outside the array hides all of them.
		/// </summary>
		public void EnableGameObjectAtID(int id, GameObject[] gos)
		{
			if(gos == null || gos.Length < 1)
				return;
			
			for(int i = 0; i < gos.Length; i++)
			{
				if(i == id)
				{
					gos[i].SetActive(true);
				}
				else
				{
					gos[i].SetActive(false);
				}
			}
		}
		
		/// <summary>
		/// styleId picks both the scheme object and the modifier, and colorId picks the pair inside
		/// that scheme: style 1 with color 3 applies styles[1].clothColor[3] to matColor[1].
		/// </summary>
		public void SetClothColors(int styleId, int colorId, CharSelectionMaterialModifier[] matColor)
		{
			//Take colors scheme relative to style id
			if(styles == null || styles.Length == 0 || styles.Length <= styleId || styles[styleId].clothColor == null || matColor == null)
				return;
			
			if(matColor == null || matColor.Length <= styleId)
				return;
			
			//Apply colors
			matColor[styleId].SetClothColors(styles[styleId].clothColor[colorId].color1, styles[styleId].clothColor[colorId].color2);
		}
		
		void OnEnable()
		{
			if(!setOnEnable)
				return;
			
			if(Singleton<PlayerAccount>.instance)
			{
				CreateCharacterFromData(PlayerAccount.GetSelectedCharacterLocal());
			}
		}
		#endregion //functions
	}
}
