/*
 * Maps the Dropdown value to a language name through the languages table and assigns it to
 * ChosenLanguage, whose setter saves the choice, reloads the text files and raises the
 * language-switch event.
 */
using UnityEngine;
using UnityEngine.UI;

namespace dradelin.Game.ExternalFiles
{
	[AddComponentMenu("xlDev/ExternalFiles/LanguageChanger")]
	public class LanguageChanger : MonoBehaviour 
	{
		[System.Serializable]
		public class LangugageID
		{
			[SerializeField]
			public int languageID;
			[SerializeField]
			public string languageName = string.Empty;
		}
		public LangugageID[] languages;

		public void OnLanguageChange()
		{
			if (!GetComponent<Dropdown>())
				return;
			var id = GetComponent<Dropdown> ().value;
			foreach (var item in languages) {
				if(item != null && item.languageID == id)
				{
					ExternalFilesManager.instance.ChosenLanguage = item.languageName;
					return;
				}
			}
		}

	}
}
