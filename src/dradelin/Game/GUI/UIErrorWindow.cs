using UnityEngine;
using UnityEngine.UI;
using dradelin.Game.ExternalFiles;

namespace dradelin.Game.GUI
{
	/// <summary>
	/// GUIManager's dialog: an error with one button (TriggerError) or a question with a yes and
	/// a no button (Ask). It is shown while the component is enabled; setting enabled to false
	/// closes it without an answer.
	/// </summary>
	[AddComponentMenu("xlDev/UI/UIErrorWindow")]
	public class UIErrorWindow : MonoBehaviour
	{
		public delegate void SimpleEvent();

		/// <summary>
		/// Called once when the yes (or error) button is pressed; GUIManager.Ask sets it.
		/// </summary>
		public SimpleEvent onValidate;

		/// <summary>
		/// Called once when the no button is pressed; GUIManager.Ask sets it.
		/// </summary>
		public SimpleEvent onCancel;

		public GameObject window;
		public Text titleLabel;
		public Text messageLabel;
		public Button validateButton;
		public Text validateLabel;
		public Button cancelButton;
		public Text cancelLabel;

		/// <summary>
		/// Gives the dialog's buttons to the player Ask names (local co-op).
		/// </summary>
		public MenuInputSetter inputSetter;

		void Awake()
		{
			if (validateButton)
				validateButton.onClick.AddListener(Validate);
			if (cancelButton)
				cancelButton.onClick.AddListener(Cancel);
		}

		void OnEnable()
		{
			if (window)
				window.SetActive(true);
		}

		void OnDisable()
		{
			if (window)
				window.SetActive(false);
		}

		/// <summary>
		/// Shows an error; the texts come already localized. Its single button only closes the
		/// dialog, so the callbacks of an earlier question are dropped.
		/// </summary>
		public void TriggerError(string title, string message, string action)
		{
			onValidate = null;
			onCancel = null;

			SetText(titleLabel, title);
			SetText(messageLabel, message);
			SetText(validateLabel, action);
			if (cancelButton)
				cancelButton.gameObject.SetActive(false);

			Show();
		}

		/// <summary>
		/// Asks a yes/no question; the texts are localization tags. player1 tells which local
		/// player answers.
		/// </summary>
		public void Ask(string title, string message, string yesLabel, string noLabel, bool player1)
		{
			SetText(titleLabel, Localize(title));
			SetText(messageLabel, Localize(message));
			SetText(validateLabel, Localize(yesLabel));
			SetText(cancelLabel, Localize(noLabel));
			if (cancelButton)
				cancelButton.gameObject.SetActive(true);

			if (inputSetter)
			{
				inputSetter.isPlayer1 = player1;
				inputSetter.isPlayer2 = !player1;
			}

			Show();
		}

		public void Validate()
		{
			Answer(onValidate);
		}

		public void Cancel()
		{
			Answer(onCancel);
		}

		/// <summary>
		/// Closes first, so a callback may open the next dialog.
		/// </summary>
		private void Answer(SimpleEvent answer)
		{
			onValidate = null;
			onCancel = null;
			enabled = false;

			if (answer != null)
				answer();
		}

		private void Show()
		{
			if (window)
				window.SetActive(true);
			enabled = true;
		}

		private static string Localize(string tag)
		{
			string text = ExternalFilesManager.FindTextFromTag(tag);
			return string.IsNullOrEmpty(text) ? tag : text;
		}

		private static void SetText(Text label, string text)
		{
			if (label)
				label.text = text;
		}
	}
}
