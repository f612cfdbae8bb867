/*
 * Cycles through per-gender cloth color schemes, applies the chosen pair to every material
 * modifier of the current gender and reports the index to the character creation menu. Left and
 * right presses move a wrapping index kept separately for male and female, so each gender keeps
 * its own choice. Enable and disable re-apply the colors, which lets
 * UIMenuCharacterCreation.RefreshAllSelectors refresh this selector by toggling it. All lifecycle
 * work is skipped outside play mode.
 */
using UnityEngine;
using System.Collections.Generic;

namespace dradelin.Game.GUI
{
	[AddComponentMenu("xlDev/UI/Menu/UICharColorSelector")]
	public class UICharColorSelector : UICharSelector 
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
		
		#region //public vars
		/// <summary>
		/// Indexed by maleCurrentlySelected or femaleCurrentlySelected; a null or empty array
		/// leaves that gender's index and materials untouched.
		/// </summary>
		public ColorScheme[] maleColorScheme;
		public ColorScheme[] femaleColorScheme;
		public List<CharSelectionMaterialModifier> maleMaterials;
		public List<CharSelectionMaterialModifier> femaleMaterials;
		#endregion //public vars

		#region //properties
		public int maleCurrentlySelected { get; set; }
		public int femaleCurrentlySelected { get; set; }
		#endregion //properties
		#region //functions
		
		private void TESTUpdateMaterials()
		{
			//FEMALES
			foreach(CharSelectionMaterialModifier mat in femaleMaterials)
			{
				//Apply colors on material
				if(mat != null && femaleColorScheme != null && femaleColorScheme.Length > 0)
				{
					mat.SetClothColors(femaleColorScheme[0].color1, femaleColorScheme[0].color2);
				}
			}
		}
		/// <summary>
		/// Returning before base.OnEnable outside play mode also skips the title and line
		/// animations.
		/// </summary>
		public override void OnEnable()
		{
			if(!Application.isPlaying)
				return;
			
			base.OnEnable();
			UpdateMaterials();
			SetCharacterAttribute();
		}
		
		public override void OnDisable()
		{
			if(!Application.isPlaying)
				return;
			
			base.OnDisable();
			UpdateMaterials();
		}
		
		public override void Reset()
		{
			base.Reset();
		}

		private void SetCharacterAttribute()
		{
			if(menuCharacterCreation)
			{
				// Sends only the index of the gender now shown, as the value of attributeType.
				menuCharacterCreation.SetCharacterAttribute(attributeType, (m_isMale) ? maleCurrentlySelected : femaleCurrentlySelected);
			}
		}

		/// <summary>
		/// The index moves first, then the colors and the attribute are pushed with the new value.
		/// </summary>
		public override void OnRightPressed()
		{
			if(menuCharacterCreation && menuCharacterCreation.isAsked)
				return;
			if(!this.isActiveAndEnabled)
				return;
		
			base.OnRightPressed();
			SelectNext();
			UpdateMaterials();
			SetCharacterAttribute();
		}		

		public override void OnLeftPressed()
		{
			if(menuCharacterCreation && menuCharacterCreation.isAsked)
				return;
			if(!this.isActiveAndEnabled)
				return;
		
			base.OnLeftPressed();
			SelectPrevious();
			UpdateMaterials();
			SetCharacterAttribute();
		}

		protected override void HandleSwitchGender(bool isMale)
		{
			base.HandleSwitchGender(isMale);
			
			// The base handler does nothing; this copy decides which scheme list later presses and
			// UpdateMaterials use.
			m_isMale = isMale;
		}
		
		/// <summary>
		/// Wraps at the end: with three male schemes the index goes 0, 1, 2, then back to 0. If
		/// male is shown but the male list is null or empty, the else branch advances the female
		/// index instead.
		/// </summary>
		private void SelectNext()
		{
			
			//MALES
			if(m_isMale && maleColorScheme != null && maleColorScheme.Length > 0)
			{
				//Get next male material
				if(maleCurrentlySelected == (maleColorScheme.Length-1))
				{
					maleCurrentlySelected = 0;
				}
				else
				{
					maleCurrentlySelected ++;
				}
			}
			//FEMALES
			else if(femaleColorScheme != null && femaleColorScheme.Length > 0)
			{
				//Get next female material
				if(femaleCurrentlySelected == (femaleColorScheme.Length-1))
				{
					femaleCurrentlySelected = 0;
				}
				else
				{
					femaleCurrentlySelected ++;
				}
			}
		}
		
		/// <summary>
		/// Mirror of SelectNext: from 0 it wraps to the last entry, so with three schemes 0 becomes
		/// 2.
		/// </summary>
		private void SelectPrevious()
		{			
			//MALES
			if(m_isMale && maleColorScheme != null && maleColorScheme.Length > 0)
			{
				//Get previous male material
				if(maleCurrentlySelected == 0)
				{
					maleCurrentlySelected = (maleColorScheme.Length-1);
				}
				else
				{
					maleCurrentlySelected --;
				}
			}
			//FEMALES
			else if(femaleColorScheme != null && femaleColorScheme.Length > 0)
			{
				//Get previous female material
				if(femaleCurrentlySelected == 0)
				{
					femaleCurrentlySelected = (femaleColorScheme.Length-1);
				}
				else
				{
					femaleCurrentlySelected --;
				}
			}
		}
		
		/// <summary>
		/// Applies the selected pair to each non-null modifier of the current gender and also
		/// reports the index, so a following SetCharacterAttribute sends the same value again.
		/// </summary>
		private void UpdateMaterials()
		{
			//MALES
			if(m_isMale)
			{
				foreach(CharSelectionMaterialModifier mat in maleMaterials)
				{
					//Apply colors on material
					if(mat != null && maleColorScheme != null && maleColorScheme.Length > 0)
					{
						mat.SetClothColors(maleColorScheme[maleCurrentlySelected].color1, maleColorScheme[maleCurrentlySelected].color2);
					}
				}	
				
				//Apply mods
				if(menuCharacterCreation)
				{
					menuCharacterCreation.SetCharacterAttribute(attributeType, maleCurrentlySelected);
				}
			}
			//FEMALES
			else
			{
				foreach(CharSelectionMaterialModifier mat in femaleMaterials)
				{
					//Apply colors on material
					if(mat != null && femaleColorScheme != null && femaleColorScheme.Length > 0)
					{
						mat.SetClothColors(femaleColorScheme[femaleCurrentlySelected].color1, femaleColorScheme[femaleCurrentlySelected].color2);
					}
				}	
				
				//Apply mods
				if(menuCharacterCreation)
				{
					menuCharacterCreation.SetCharacterAttribute(attributeType, femaleCurrentlySelected);
				}
			}
		}		
		#endregion //functions
	}
}
