using UnityEngine;
using System.Collections.Generic;

namespace dradelin.Game.ExternalFiles
{
	//Classe permettant la lecture d'un fichier externe
	[AddComponentMenu("xlDev/ExternalFiles/ExternalFile")]
	public class ExternalFile : MonoBehaviour 
	{
		public string fileName = string.Empty;
		//Chemin d'acces au dossier globale du fichier en fonction de la langue (english,french,...)
		string directoryPath = string.Empty;

		//Class principale de lecture du fichier,ou l'on retrouve la liste des tag de textes
		[System.Serializable]
		public class LexicalFile
		{
			public List<LexicalObject> Elements;	

			/// <summary>
			/// Returns the Text of the first entry whose Tag matches exactly, case included. Null
			/// entries are skipped. Returns an empty string when no tag matches.
			/// </summary>
			public string FindTextFromTag (string tag)
			{
				foreach (LexicalObject element in Elements) 
				{
					if(element == null)
					{
						continue;
					}
					if(element.Tag == tag) 
					{
						return element.Text;
					}
				}
				return string.Empty;
			}
		}

		//Class principale pour perssiter le tag et le texte correspondant à ce tag
		[System.Serializable]
		public class LexicalObject
		{
			public string Tag = string.Empty;
			public string Text = string.Empty;
		}

		//Recuperer le texte correspondant au tag dasn l'objet lexical (lexique)
		public LexicalFile extFile{get;set;}

		//Lecture du fichier externe dans les Resources, dans le dossier de la langue choisie
		public virtual void Init () {
			// The path is the selected language folder followed by the file name, both relative to
			// a Resources folder, with no extension, as Resources.Load expects.
			directoryPath = ExternalFilesManager .instance.fileFolder + "/" + fileName;

			TextAsset txt = Resources.Load<TextAsset> (directoryPath);

			if (!txt) 
			{
				Debug.LogError(" /!\\ NO FILE FOUND : " + directoryPath + " /!\\ ");
				// On a missing file, extFile keeps whatever it held before: null on first load, or
				// the previous language's lexicon after a switch.
				return;
			}
			else
				//Deserialisation du fichier Json avec la toolBox UnityEngine
				extFile	= JsonUtility.FromJson<LexicalFile> (txt.text);
		}
	}
}
