using UnityEngine;

namespace dradelin.Game.ExternalFiles
{
	[ExecuteInEditMode]
	[AddComponentMenu("xlDev/ExternalFiles/ExternalFilesManager")]
	public class ExternalFilesManager : dradelin.Core.Singleton<ExternalFilesManager> 
	{
		//Languages choices
		[System.Serializable]
		public class Language
		{
			//Nom de la langue et dossier où l'on retrouve les fichiers de textes
			public string name = "english";
			public string folder = "en_US";

			public override string ToString ()
			{
				return "name : " + name + " folder : " + folder;
			}

		}
		public Language[] languages;

		[HideInInspector]
		[Space(10)]
		public string chosenLanguage; // never erase this variable!!!

		[HideInInspector]
		public string fileFolder; // never erase this variable!!!

		//variable global static, contenant la langue choisie
		public static Language selectedLanguage;

		//Recuperer l'ensemble des lexiques du jeux pour une langue spécifique
		public ExternalFile[] externalFiles{get;set;}

		/// <summary>
		/// The getter returns the text "NULL", not null, when no language is set.
		/// </summary>
		public string ChosenLanguage{
			get{
				return chosenLanguage != null ? chosenLanguage : "NULL";
			}
			set{
				chosenLanguage = value;

				if (string.IsNullOrEmpty (chosenLanguage))
					return;

				// The name match ignores case. No break is taken, so if several entries share a
				// name, the last one sets fileFolder.
				foreach (var item in languages) {

					if (item == null)
						continue;
					
					if (item.name.ToLower() == chosenLanguage.ToLower()) {
						selectedLanguage = item;
						fileFolder = item.folder;
					}
				}

				// The raw value is saved even when no language matched, and files are then
				// reloaded from the unchanged fileFolder.
				PlayerPrefs.SetString ("Language", chosenLanguage);
				Debug.Log ("<b>LANGUAGE : " + chosenLanguage + "</b>");
				// Init has to run before the event fires, so listeners read text from the new
				// language.
				Init ();
				GameEvents.TriggerLanguageSwitch ();
			}
		}

		//Static function allow to get text from tag in given file with language suffixe (Still need external file manager initialization
		static public string FindTextFromTagInFile(string file,string t)
		{
			if (!instance)
				return string.Empty;

			foreach (var item in instance.externalFiles) 
			{
				if (item == null || item.extFile == null)
				{
					continue;
				}
				if(item.fileName == file)
				{
					return item.extFile.FindTextFromTag(t);
				}
			}
			return t;
		}

		//Static function allow to get text from tag wiyhout ID to file but array  wiyh external file have to be initialized
		static public string FindTextFromTag(string t)
		{
			if (!instance)
				return string.Empty;

			string result = string.Empty;
			foreach (var item in instance.externalFiles) 
			{
				if (item == null || item.extFile == null)
				{
					continue;
				}
				result = item.extFile.FindTextFromTag(t);
				if(!string.IsNullOrEmpty(result))
				{
					return result;
				}
			}
			return t;
		}
		
		public void Init()
		{
			FindExternalFiles ();

			if (externalFiles == null || externalFiles.Length < 1) 
				return;	
			foreach (ExternalFile item in externalFiles) {
				if (!item)
					continue;
				item.Init ();
			}
		}

		protected override void Awake()
		{
			// Files first load from the serialized fileFolder. A saved language then reloads them
			// through the setter.
			base.Awake ();

			Init ();
						
			if (PlayerPrefs.HasKey ("Language"))
				ChosenLanguage = PlayerPrefs.GetString ("Language", chosenLanguage);
		}

		protected void FindExternalFiles()
		{
			externalFiles =  GetComponents<ExternalFile> ();
		}
	}
}
