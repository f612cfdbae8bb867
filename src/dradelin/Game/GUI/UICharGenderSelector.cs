/*
 * Cycles through a list of base character models, keeping only the selected model active and
 * pushing its gender and race to the character creation menu. Each move deactivates the current
 * model, wraps the index and activates the new one; activation is what sends the attributes. Reset
 * hides every model and reselects the first.
 */
using UnityEngine;

namespace dradelin.Game.GUI
{
	[AddComponentMenu("xlDev/UI/Menu/UICharGenderSelector")]
	public class UICharGenderSelector : UICharSelector 
	{
		#region //structs

		[System.Serializable]
		public class CharacterBase
		{
			/// <summary>
			/// gender feeds UIMenuCharacterCreation.SetGender, where 0 means male; race is sent as
			/// the race attribute.
			/// </summary>
			public GameObject	goReference;
			public string 		name = string.Empty;
			[Range(0.0f,1.0f)]
			public int 			gender;
			public short 		race;
		}
		#endregion //structs
		
		#region //public vars

		public CharacterBase[] characters;
		#endregion //public vars

		#region //properties
		public int currentlySelected { get; set; }
		#endregion //properties

		#region //functions
		protected override void Awake()
		{
			base.Awake();

			currentlySelected = 0;
		}

		public override void OnEnable()
		{
			base.OnEnable();

			// Re-selecting on enable re-applies the stored model's gender and race to the
			// character the menu currently holds.
			OnSelect(currentlySelected);
		}
		
		public override void OnDisable()
		{
			base.OnDisable();
		}
		
		public override void Reset()
		{
			base.Reset();
			
			currentlySelected = 0;
			
			// Every model is hidden first so only index 0 is active after OnSelect.
			foreach(CharacterBase character in characters)
			{
				if(character != null)
				{
					character.goReference.SetActive(false);
				}
			}
			
			OnSelect(currentlySelected);
		}

		public override void OnRightPressed()
		{
			if(menuCharacterCreation && menuCharacterCreation.isAsked)
				return;
			if(!this.isActiveAndEnabled)
				return;
		
			base.OnRightPressed();
			SelectNext();
		}		
		
		public override void OnLeftPressed()
		{
			if(menuCharacterCreation && menuCharacterCreation.isAsked)
				return;
			if(!this.isActiveAndEnabled)
				return;
		
			base.OnLeftPressed();
			SelectPrevious();
		}

		protected override void HandleSwitchGender(bool isMale)
		{
			base.HandleSwitchGender(isMale);
		}		
		
		/// <summary>
		/// Gender goes first: SetGender raises switchGender and refreshes the other selectors
		/// before the race is stored.
		/// </summary>
		void SetCharacterAttribute()
		{
			//Set attributes
			if(characters == null || characters.Length < currentlySelected)
				return;
			
			if(menuCharacterCreation)
			{
				menuCharacterCreation.SetGender(characters[currentlySelected].gender);
				
				menuCharacterCreation.SetCharacterAttribute(UIMenuCharacterCreation.CharacterAttribute.race, characters[currentlySelected].race);
			}
		}
		
		/// <summary>
		/// Unselect runs before the index changes so the old model is hidden; with three models the
		/// order is 0, 1, 2, 0.
		/// </summary>
		private void SelectNext()
		{
			//No array
			if(characters == null || characters.Length < 1)
				return;
			
			//Deactivate current
			OnUnselect(currentlySelected);

			//Get next character
			if(currentlySelected == (characters.Length - 1))
			{
				currentlySelected = 0;
			}		
			else
			{
				currentlySelected ++;
			}
			
			//Activate next character
			OnSelect(currentlySelected);
		}
		
		private void SelectPrevious()
		{		
			//No array
			if(characters == null || characters.Length < 1)
				return;
			
			//Deactivate current
			OnUnselect(currentlySelected);

			//Get previous character
			if(currentlySelected == 0)
			{
				currentlySelected = (characters.Length-1);
			}
			else
			{
				currentlySelected --;
			}		
			
			//Activate previous character
			OnSelect(currentlySelected);
		}		

		void OnUnselect(int id)
		{
			//Deactivate model
			
			//No array
			if(characters == null || characters.Length < id)
				return;

			if(characters[id].goReference != null)
			{
				characters[id].goReference.SetActive(false);
			}
		}
		
		/// <summary>
		/// Activating the model also sends its attributes, so every select, including from OnEnable
		/// and Reset, updates the created character.
		/// </summary>
		void OnSelect(int id)
		{
			//Activate model
			
			//No array
			if(characters == null || characters.Length < id)
				return;

			if(characters[id].goReference != null)
			{
				characters[id].goReference.SetActive(true);
			}

			//Apply changes
			SetCharacterAttribute();
		}
		
		#endregion //functions
	}
}
