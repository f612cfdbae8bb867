using UnityEngine;
using UnityEngine.UI;

namespace dradelin.Game.ExternalFiles {
	/// <summary>
	/// TaggedTextFinder.cs
	/// Gets an text from a specified file in the ExternalFiles tool if the right tag is found in the file.
	/// </summary>

	[AddComponentMenu("xlDev/ExternalFiles/TaggedTextFinder")]
	public class TaggedTextFinder : MonoBehaviour {

		public string translatedText { get; set; }

		// Set by Inspector
		public bool replaceTextComponent = true;

		Text textToReplace;

		/// <summary>
		/// Tag name, must be the same as the one inside localization file
		/// </summary>
		[Space(10)]
		public string textTag = string.Empty;

		/// <summary>
		/// Editor selected text file path
		/// </summary>
		public string selectedFile = "NO FILE SELECTED";

		void Awake()
		{
			SetText();

			GameEvents.LanguageSwitch += HandleLanguageSwitch;
		}

		void OnDestroy()
		{
			GameEvents.LanguageSwitch -= HandleLanguageSwitch;
		}

		void HandleLanguageSwitch ()
		{
			SetText();
		}

		void SetText()
		{
			// Cleared first so a lookup that fails leaves no text from the previous language.
			translatedText = string.Empty;

			if(!textToReplace)
				textToReplace = GetComponent<Text>();

			translatedText = ExternalFilesManager.FindTextFromTagInFile(selectedFile, textTag);

			// Replace self text with translation
			if(textToReplace)
			{
				// Rich text is forced on because the translated strings may carry markup.
				textToReplace.supportRichText = true;

				if(replaceTextComponent)
					textToReplace.text = (!string.IsNullOrEmpty(translatedText) ? translatedText : textTag);
			}
		}
	}
}
