/*
 * Loads a table of gendered word forms from Gender.json in the streaming assets folder when
 * constructed, and answers lookups that return the male or female form of a named entry. Each
 * GenderTable row pairs a Type key with its M and F strings.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;

namespace dradelin.Game.Narrative
{
	/// <summary>
	/// Gender handler.
	/// </summary>
	[AddComponentMenu("evlaVex/Narrative/GenderHandler")]
	public class GenderHandler
	{
		#region class
		[Serializable]
		public class GenderTags
		{
			public List<GenderTable> GenderTable;
		}
		#endregion class

		#region class
		[Serializable]
		public class GenderTable
		{
			public string Type = string.Empty;
			public string M = string.Empty;
			public string F = string.Empty;
		}
		#endregion class

		#region member variables
		public GenderTags genderTags;
		#endregion member variables

		#region Constructor
		public GenderHandler()
		{
			Load();
		}
		#endregion Constructor

		#region member functions

		#region member function
		/// <summary>
		/// Runs once, from the constructor. If the file is missing it only logs a warning, so
		/// genderTags stays null.
		/// </summary>
		void Load()
		{          
			var path = Application.streamingAssetsPath + "/Gender.json";

			if (!File.Exists (path)) {
				Debug.LogWarning ("File not found: " + path);
				return;
			}

			using (StreamReader sr = new StreamReader (path, Encoding.Default)) {
				string jsonString = sr.ReadToEnd();
				genderTags = JsonUtility.FromJson<GenderTags>(jsonString);	
			}
		}
		#endregion member function

		#region member function
		/// <summary>
		/// Type is matched ignoring case, but gender must be exactly "M", "Male", "F" or "Female".
		/// Any other value, such as "male", yields "&lt;ERROR&gt;".
		/// </summary>
		public string GetTag(string gender, string type)
		{
			GenderTable t = genderTags.GenderTable.Find(s => s.Type.ToLower().Equals(type.ToLower()));

			if (gender.Equals("M") || gender.Equals("Male"))
				return t.M;
			else if (gender.Equals("F") || gender.Equals("Female"))
				return t.F;
			else
				return "<ERROR>";
		}
		#endregion member function
		#endregion member functions
	}
}
