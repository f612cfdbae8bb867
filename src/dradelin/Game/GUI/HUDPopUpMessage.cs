/*
 * Shows a yes/no popup for Disconnect or Retry. ShowsPopUp stores the type, activates
 * popUpMessageGO, fills the four labels through localization tags and fires the animator's
 * "Choice" trigger. Update watches the popup and waits until wasActive has been set a frame after
 * it appeared. It then reads use or startValidate as yes and cancel or start as no. PopUpAnswer
 * hides the popup, clears wasActive a frame later and broadcasts the answer through GameEvents.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using dradelin.Game.ExternalFiles;
using dradelin.Game.Inputs;
using dradelin.Engine.GUI;
using dradelin.Core;


namespace dradelin.Game.GUI
{
	[AddComponentMenu("xlDev/UI/HUD/HudPopUpMessage")]
	public class HudPopUpMessage : HUDElement
	{
		[Header("Object References")]
		public Animator popUpAnim;
		public GameObject popUpMessageGO;
		public Text titelLabel;
		public Text textBox;
		public Text okText;
		public Text cancelText;
		
		[Header("Localization")]
		public string disconnectTitleTag = string.Empty;
		public string disconnectTag = string.Empty;
		public string disconnectOkTag = string.Empty;
		public string disconnectCancelTag = string.Empty;
		
		[Space(5)]
		public string retryTitleTag = "RETRY ?";
		public string retryTag = "RETRY ?";
		public string retryOkTag = "OK LETS RETRY";
		public string retryCancelTag = "NO";
		
		/// <summary>
		/// Type of the last shown popup. PopUpAnswer sends it, so ShowsPopUp must have set it
		/// before an answer is given.
		/// </summary>
		PopUpType m_popUpType = PopUpType.None;

		/// <summary>
		/// Follows popUpMessageGO's active state one frame late. Other components read it to know
		/// the popup owns the buttons.
		/// </summary>
		public bool wasActive { get; set; }

		protected override void Awake()
		{
			base.Awake();
			wasActive = false;
		}

		private void Update()
		{
			if(!popUpMessageGO || !pcCtrl || !pcCtrl.inputHandler)
				return;

			// Coroutines resume after Update, so input is read only from the second frame after
			// the popup appears. A press in the frame it opens is never taken as an answer. Until
			// the flag flips, one coroutine may start per frame, and each of them sets true.
			if (popUpMessageGO.activeInHierarchy && !wasActive)
				StartCoroutine(WaitForActive(true));

			if (popUpMessageGO.activeInHierarchy && wasActive)
			{
				// Confirm is checked first, so a confirm and a cancel in the same frame count as
				// yes.
				if (InputInterface.instance && (InputInterface.instance.GetButtonDown(pcCtrl.inputHandler.use)
				 ||InputInterface.instance.GetButtonDown(pcCtrl.inputHandler.startValidate)))
				{
					PopUpAnswer(true);
				}
				else if (InputInterface.instance && (InputInterface.instance.GetButtonDown(pcCtrl.inputHandler.cancel)
				 || InputInterface.instance.GetButtonDown(pcCtrl.inputHandler.start)))
				{
					PopUpAnswer(false);
				}
			}
		}

		/// <summary>
		/// PopUpType.None matches no case and leaves the stored type and the popup untouched.
		/// </summary>
		public void ShowsPopUp(PopUpType popUpType)
		{
			switch (popUpType)
			{
			case PopUpType.Disconnect :
				m_popUpType = PopUpType.Disconnect;
				DisconnectMessage();
				SetAnim();
				break;
				
			case PopUpType.Retry :
				m_popUpType = PopUpType.Retry;
				RetryMessage();
				SetAnim();
				break;
			}
		}
		
		public void PopUpAnswer(bool validate)
		{
			if (popUpMessageGO)
			{
				popUpMessageGO.SetActive(false);
			}

			// Cleared a frame late, like the set, so components checking wasActive in this frame
			// still see the popup as open.
			StartCoroutine(WaitForActive(false));

			// The answer is broadcast with the stored type and pcCtrl; listeners compare the player
			// to tell whose answer it is.
			GameEvents.TriggerPopUpAnswer((int)m_popUpType, validate, pcCtrl);
		}

		IEnumerator WaitForActive(bool active)
		{
			yield return null;
			wasActive = active;
		}
		
		private void DisconnectMessage()
		{
			if (popUpMessageGO)
			{
				popUpMessageGO.SetActive(true);
			}
			
			SetTextFromTag(titelLabel, disconnectTitleTag);
			SetTextFromTag(textBox, disconnectTag);
			SetTextFromTag(okText, disconnectOkTag);
			SetTextFromTag(cancelText, disconnectCancelTag);
		}
		
		private void RetryMessage()
		{
			if (popUpMessageGO)
			{
				popUpMessageGO.SetActive(true);
			}
			
			SetTextFromTag(titelLabel, retryTitleTag);
			SetTextFromTag(textBox, retryTag);
			SetTextFromTag(okText, retryOkTag);
			SetTextFromTag(cancelText, retryCancelTag);
		}
		
		/// <summary>
		/// An empty tag leaves the label's current text as it is. An empty lookup result is
		/// likewise ignored by SetText.
		/// </summary>
		private void SetTextFromTag(Text t, string s)
		{
			if (t == null || string.IsNullOrEmpty(s))
				return;
			SetText(t, ExternalFilesManager.FindTextFromTag(s));
		}
		
		private void SetText(Text t, string s)
		{
			if (t && !string.IsNullOrEmpty(s))
			{
				// Labels are switched on when they get text, but nothing here switches them off.
				t.gameObject.SetActive(true);
				t.text = s;
			}
		}
		
		/// <summary>
		/// Both real types use the same "Choice" trigger. None and any other value set nothing.
		/// </summary>
		public void SetAnim()
		{
			if(popUpAnim == null)
				return;
			
			switch (m_popUpType)
			{
			case PopUpType.None :
				break;	
			case PopUpType.Disconnect :
				popUpAnim.SetTrigger("Choice");
				break;
			case PopUpType.Retry :
				popUpAnim.SetTrigger("Choice");
				break;
			default :
				break;
			}
		}

		public enum PopUpType
		{
			None = 0,
			Disconnect = 1,
			Retry = 2
		}
	}
}
