/*
 * Tracks a wrapping index for male and female variants of one attribute. It reports the current
 * gender's index to the character creation menu after each press and on enable. It holds only
 * counts, not assets, and both indices move together on every press whichever gender is shown.
 */
using UnityEngine;

namespace dradelin.Game.GUI
{
	[AddComponentMenu("xlDev/UI/Menu/UICharacterSelection")]
	public class UICharCreationSelector : UICharSelector 
	{
		#region //public vars

		public bool handleGender;
		/// <summary>
		/// Sizes of the male and female choice lists; each index wraps within 0 to count minus one.
		/// </summary>
		public int maleElementNumber;
		public int femaleElementNumber;
		#endregion //public vars

		#region //properties
		public int maleCurrentlySelected { get; set; }
		public int femaleCurrentlySelected { get; set; }
		#endregion //properties
		
		#region //functions
		protected override void Awake()
		{
			base.Awake();

			maleCurrentlySelected = 0;
			femaleCurrentlySelected = 0;
		}

		public override void OnEnable()
		{
			base.OnEnable();

			if(handleGender && menuCharacterCreation && menuCharacterCreation.createdCharacter != null)
			{
				// Gender 0 counts as male here, matching the switchGender event raised by
				// SetGender.
				m_isMale = (menuCharacterCreation.createdCharacter.gender == 0) ? true : false;
			}

			SetCharacterAttribute();
		}
		
		public override void OnDisable()
		{
			base.OnDisable();
		}
		
		public override void Reset()
		{
			base.Reset();

			maleCurrentlySelected = 0;
			femaleCurrentlySelected = 0;
		}

		public override void OnLeftPressed()
		{
			if(menuCharacterCreation && menuCharacterCreation.isAsked)
				return;
			if(!this.isActiveAndEnabled)
				return;
		
			base.OnLeftPressed();
			SelectPrevious();
			SetCharacterAttribute();
		}

		public override void OnRightPressed()
		{
			if(menuCharacterCreation && menuCharacterCreation.isAsked)
				return;
			if(!this.isActiveAndEnabled)
				return;
		
			base.OnRightPressed();
			SelectNext();
			SetCharacterAttribute();
		}

		private void SetCharacterAttribute()
		{
			if(menuCharacterCreation)
			{
				menuCharacterCreation.SetCharacterAttribute(attributeType, (m_isMale) ? maleCurrentlySelected : femaleCurrentlySelected);
			}
		}

		protected override void HandleSwitchGender(bool isMale)
		{
			base.HandleSwitchGender(isMale);
			
			// Without handleGender the selector ignores gender switches and keeps its current
			// m_isMale.
			if(!handleGender)
				return;
			
			m_isMale = isMale;
		}

		/// <summary>
		/// With maleElementNumber 3 and femaleElementNumber 2, one press from (2, 1) gives (0, 0)
		/// and the next gives (1, 1).
		/// </summary>
		private void SelectNext()
		{
			if(maleCurrentlySelected == (maleElementNumber-1))
			{
				maleCurrentlySelected = 0;
			}
			else
			{
				maleCurrentlySelected ++;
			}
			
			
			if(femaleCurrentlySelected == (femaleElementNumber-1))
			{
				femaleCurrentlySelected = 0;
			}
			else
			{
				femaleCurrentlySelected ++;
			}
		}

		private void SelectPrevious()
		{			
			if(maleCurrentlySelected == 0)
			{
				maleCurrentlySelected = (maleElementNumber-1);
			}
			else
			{
				maleCurrentlySelected --;
			}
			
			if(femaleCurrentlySelected == 0)
			{
				femaleCurrentlySelected = (femaleElementNumber-1);
			}
			else
			{
				femaleCurrentlySelected --;
			}
		}

		#endregion //functions
	}
}
