using UnityEngine;
using UnityEngine.UI;

namespace dradelin.Game.ExternalFiles {
	// **************************************************************************
	// This script is used to finalize the replacement of tag in a file, for use when initializing
	// the translated text in a game system
	// **************************************************************************

	[AddComponentMenu("xlDev/ExternalFiles/LocalizationKeyReplace")]
	public class LocalizationKeyReplace : MonoBehaviour {
		public Text textToReplace;

		/// Variable definition :
		//optional multiple gender   [1stGenderValue;2ndGenderValue] Yielding *text*, *text*
		//optional multiple person   <characterKey> Yielding *characterValue*
		//optional multiple gender and person   both combined : [1stGenderValue;2ndGenderValue]|<characterKey> Yielding *text*|*text*



		/// PRIVATE DATA ///////////////////////////////////////////

		bool m_isAltValue;
		LocalizationKey m_keys;
		string m_previousText = string.Empty;

		/// PUBLIC ACCESSORS ///////////////////////////////////////

		public bool IsAltValue
		{
			get {return m_isAltValue;}
			set {m_isAltValue= value;}
		}

		/// METHODS ////////////////////////////////////////////////

		void Awake ()
		{
			if(!textToReplace)
			{
				textToReplace = GetComponent<Text>();
			}
		}

		void Update()
		{
			if(!textToReplace)
				return;
			// Translate only when the text differs from what was last seen, so translated output
			// is not reprocessed every frame.
			if(m_previousText == textToReplace.text)
				return;

			// This stores the text before translation, so the translated text seen on the next
			// frame differs once and is processed a second time; by then the tags are already
			// gone.
			m_previousText = textToReplace.text;
			Translate();
		}
		
		void OnEnable ()
		{
			m_keys = LocalizationKey.instance;
			if(!m_keys)
				return;
		}

		public void Translate()
		{
			// Names go first, so a name value that itself holds a gender tag is resolved in the
			// same pass.
			ReplaceTextFromTag();
			ReplaceGenderTag();
		}

		/// Replaces all characters name tags to their full names
		/// Should be called from an LocalizationKey, it picks the needed property (depending on the character)
		/// It uses the defined LocalizationKeyword structures
		/// It finds the name in tags such as e.g. <personName>
		/// @param _keyword The structure containing the data for the name to replace
		void ReplaceTextFromTag ()
		{ 		
			if(!m_keys) m_keys = LocalizationKey.instance;
			
			if(!m_keys || m_keys.keyArray == null || m_keys.keyArray.Length == 0)
				return; //keyword is null for some reason so it doesn't work

			if(!textToReplace)
				return;

			//process all the keys
			foreach(LocalizationKey.LocalizationKeyword key in m_keys.keyArray)
			{
				//if no keyword or value, skip : don't break or it would stop everything else
				if (string.IsNullOrEmpty(key.keyword) || string.IsNullOrEmpty(key.value))
					continue;
				// In alt mode a key without altValue is skipped rather than falling back to value.
				if (IsAltValue && string.IsNullOrEmpty(key.altValue))
					continue;

				//replace all tags in the string with the current tag, depending on value/alt value must be used
				ReplaceInUiText(key.keyword, IsAltValue ? key.altValue : key.value);
			}			
		}

		//Generic helper function for the string replacement
		void ReplaceInUiText (string toReplace, string value)
		{
			if(!textToReplace)
				return;

			//actual replacement in multiple places
			textToReplace.text = textToReplace.text.Replace(toReplace, value);
		}

		/// <summary>
		/// Replaces the gender tag with the matching gender (male by default or alt)
		/// It uses the defined LocalizationGenderKeyword structures
		/// It finds tags in the mode [firstGenderTextValue;secondGenderTextValue]
		/// </summary>
		void ReplaceGenderTag()
		{
			if(!m_keys || m_keys.genderKeyArray == null || m_keys.genderKeyArray.Length == 0)
				return; //keyword is null for some reason so it doesn't work

			if(!textToReplace)
				return;

			//process all the gender keys
			foreach(LocalizationKey.LocalizationGenderKeyword key in m_keys.genderKeyArray)
			{
				if(string.IsNullOrEmpty(key.keyword))
					continue;

				// The tag that gets replaced runs from the keyword to the first ']' after it.
				if(!textToReplace.text.Contains(key.keyword))
					continue;

				//replace all gender tags in the string potentially
				while(textToReplace.text.Contains(key.keyword))
				{
					//set the text from the gender tag by finding the keyword and the first ] after it
					string genderTag = FindGenderTag(textToReplace.text, key.keyword);

					// A null or empty tag ends this keyword's loop.
					if(string.IsNullOrEmpty(genderTag))
						break;

					//not alt value gender will be the player's while alt value gender will be the antagonist's
					string correctGenderValue = SplitBracketText(genderTag, ';', IsAltValue ? key.altIsMale : key.isMale);

					//replace the gender collection with the correct gender
					ReplaceInUiText(genderTag, correctGenderValue);
				}
			}		
		}

		/// <summary>
		/// find the first gender tag in the passed string, returns the full tag used for replacement
		/// </summary>
		string FindGenderTag(string toReplace, string genderTag)
		{
			// Takes the keyword and the first ']' after it. For "a %g[he;she] b" and the keyword
			// "%g" it returns "%g[he;she]"; a keyword with no ']' after it gives null.
			int startBracket = toReplace.IndexOf(genderTag, System.StringComparison.Ordinal);
			int endBracket = toReplace.IndexOf(']', startBracket);
			if(endBracket < 0)
				return null;

			return toReplace.Substring(startBracket, endBracket - startBracket + 1);
		}

		//multi purpose split helper
		string SplitBracketText(string textToSelect, char separator, bool selectFirst)
		{
			//strip the brackets
			string selectedText = textToSelect.Split('[',']')[1];
			
			//select the correct one depending on the select bool
			selectedText = selectedText.Split(separator)[selectFirst ? 0 : 1];
				
			return selectedText;
		}
	}
}
