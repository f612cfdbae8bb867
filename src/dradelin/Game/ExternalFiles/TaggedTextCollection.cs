using System.Collections.Generic;
using UnityEngine;

namespace dradelin.Game.ExternalFiles {
	/// <summary>
	/// TaggedTextCollection.cs
	/// Gets an list of strings from a specified file in the ExternalFiles tool if the right tag is found in the file.
	/// </summary>

	[AddComponentMenu("xlDev/ExternalFiles/TaggedTextCollection")]
	public class TaggedTextCollection : MonoBehaviour {
		/// <summary>
		/// Tag name, must be the same as the one inside localization file
		/// </summary>
		[SerializeField]
		public List<string> textTags;
		[HideInInspector]
		public List<string> translatedText;

		/// <summary>
		/// Editor selected text file path
		/// </summary>
		[SerializeField]
		public string selectedFile = "NO FILE SELECTED";

		void Awake()
		{
			// Runs in Awake, so the list is filled before other components' Start reads it.
			SetText();

			// Subscription is paired with the removal in OnDestroy so a destroyed object is not
			// called on a language switch.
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

		// obtain string from externalfiles manager
		void SetText()
		{
			if(textTags == null)
				return;

			if(translatedText == null)
				translatedText = new List<string>();

			// Rebuilt from scratch on each switch so entries from the previous language do not
			// accumulate.
			translatedText.Clear();

			for (int i = 0; i < textTags.Count; i++)
			{
				string tag = ExternalFilesManager.FindTextFromTagInFile(selectedFile, textTags[i]);
				// A tag that is not found falls back to the tag text itself, keeping one entry per
				// tag so indices match textTags.
				translatedText.Add(!string.IsNullOrEmpty(tag) ? tag : textTags[i]);
			}
		}
	}
}
