/*
 * Base class for the character creation selectors. It hooks the static switchGender event for the
 * object's lifetime and plays the title and line animations on enable and disable. It also gives
 * overridable press and reset hooks; its press handlers only run the guards that subclasses repeat
 * before acting.
 */
using UnityEngine;

namespace dradelin.Game.GUI
{
	[AddComponentMenu("xlDev/UI/Menu/UICharSelector")]
	public class UICharSelector : MonoBehaviour 
	{
		#region //public vars

		public UIMenuCharacterCreation menuCharacterCreation;
		public Animator animTitle;
		public Animator animLine;
		public UIMenuCharacterCreation.CharacterAttribute attributeType;
		#endregion //public vars
		#region //private vars
		/// <summary>
		/// Starts as male; subclasses change it in HandleSwitchGender or OnEnable.
		/// </summary>
		protected bool m_isMale = true;
		#endregion //private vars
		#region //functions

		protected virtual void Awake()
		{
			UIMenuCharacterCreation.switchGender += HandleSwitchGender;
		}

		void OnDestroy()
		{
			UIMenuCharacterCreation.switchGender -= HandleSwitchGender;
		}
		
		public virtual void OnEnable()
		{
			SetAnim(animTitle, true);
			SetAnim(animLine, true);
		}
		
		public virtual void OnDisable()
		{
			SetAnim(animTitle, false);
			SetAnim(animLine, false);
		}
		
		public virtual void OnRightPressed()
		{
			//No input
			if(menuCharacterCreation && menuCharacterCreation.isAsked)
				return;
			
			if(!this.isActiveAndEnabled)
				return;
		}		
		
		public virtual void OnLeftPressed()
		{
			//No input
			if(menuCharacterCreation && menuCharacterCreation.isAsked)
				return;
			
			if(!this.isActiveAndEnabled)
				return;
		}		

		protected virtual void HandleSwitchGender(bool isMale)
		{
		}
		
		/// <summary>
		/// Rebind resets the animator before the Select flag is set; animators inactive in the
		/// hierarchy are skipped.
		/// </summary>
		protected void SetAnim(Animator anim, bool active)
		{
			if(anim && anim.gameObject.activeInHierarchy)
			{
				anim.Rebind();
				anim.SetBool("Select", active);
			}
		}

		public virtual void Reset()
		{
		}
		#endregion //functions
	}
}
