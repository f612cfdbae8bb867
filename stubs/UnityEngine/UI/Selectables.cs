// Stand-in for the Unity engine (UnityEngine.UI): selectables (Selectable, Button, InputField, Dropdown, Slider) with selection through the EventSystem and Button presses reaching onClick. No visual transitions.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	[Serializable]
	public struct ColorBlock
	{
		public Color normalColor { get; set; }
		public Color highlightedColor { get; set; }
		public Color pressedColor { get; set; }
		public Color disabledColor { get; set; }

		public static ColorBlock defaultColorBlock
		{
			get { return new ColorBlock { normalColor = Color.white, highlightedColor = Color.white, pressedColor = Color.white, disabledColor = Color.white }; }
		}
	}

	[Serializable]
	public class AnimationTriggers
	{
		[SerializeField] string m_NormalTrigger = "Normal";

		public string normalTrigger
		{
			get { return m_NormalTrigger; }
			set { m_NormalTrigger = value; }
		}
	}

	public class Selectable : UIBehaviour, ISelectHandler, IDeselectHandler
	{
		[SerializeField] bool m_Interactable = true;
		/// <summary>
		/// This starts as an all-zero block here, while Unity's Selectable starts with
		/// ColorBlock.defaultColorBlock.
		/// </summary>
		[SerializeField] ColorBlock m_Colors;
		[SerializeField] AnimationTriggers m_AnimationTriggers = new AnimationTriggers();

		public bool interactable
		{
			get { return m_Interactable; }
			set { m_Interactable = value; }
		}

		public ColorBlock colors
		{
			get { return m_Colors; }
			set { m_Colors = value; }
		}

		public AnimationTriggers animationTriggers
		{
			get { return m_AnimationTriggers; }
			set { m_AnimationTriggers = value; }
		}

		/// <summary>
		/// Unity's IsInteractable also honours enclosing CanvasGroups; this stub reads only the
		/// flag.
		/// </summary>
		public virtual bool IsInteractable() { return m_Interactable; }

		/// <summary>Makes this object the EventSystem's selection (its select handlers run).</summary>
		public virtual void Select()
		{
			if (EventSystem.current == null || EventSystem.current.alreadySelecting)
				return;
			EventSystem.current.SetSelectedGameObject(gameObject);
		}

		public virtual void OnSelect(BaseEventData eventData) { }
		public virtual void OnDeselect(BaseEventData eventData) { }
	}

	public class Button : Selectable, ISubmitHandler
	{
		[Serializable]
		public class ButtonClickedEvent : UnityEvent { }

		[SerializeField] ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

		public ButtonClickedEvent onClick
		{
			get { return m_OnClick; }
			set { m_OnClick = value; }
		}

		void Press()
		{
			if (!IsActive() || !IsInteractable())
				return;
			m_OnClick.Invoke();
		}

		public virtual void OnSubmit(BaseEventData eventData)
		{
			Press();
		}
	}

	/// <summary>Text entry: the field is focused by ActivateInputField (which selects it) until DeactivateInputField or loss of selection.</summary>
	public class InputField : Selectable
	{
		[SerializeField] protected string m_Text = String.Empty;
		bool m_HasFocus;

		public string text
		{
			get { return m_Text; }
			set { m_Text = value ?? String.Empty; }
		}

		public bool isFocused { get { return m_HasFocus; } }

		public void ActivateInputField()
		{
			if (!IsActive() || !IsInteractable())
				return;
			if (EventSystem.current != null && EventSystem.current.currentSelectedGameObject != gameObject)
				EventSystem.current.SetSelectedGameObject(gameObject);
			// Focus is taken at once here; Unity's InputField only marks the request and activates
			// on its next LateUpdate.
			m_HasFocus = true;
		}

		public void DeactivateInputField()
		{
			m_HasFocus = false;
		}

		public override void OnDeselect(BaseEventData eventData)
		{
			DeactivateInputField();
			base.OnDeselect(eventData);
		}
	}

	public class Dropdown : Selectable
	{
		[SerializeField] int m_Value;

		public int value
		{
			get { return m_Value; }
			set { m_Value = value; }
		}
	}

	public class Slider : Selectable { }
}
