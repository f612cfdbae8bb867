using UnityEngine;

namespace dradelin.Game.ExternalFiles {
	
	// **************************************************************************
	// This script is used to hold dictionary of all the keyword that need to be replaced from localization file
	// **************************************************************************

	[AddComponentMenu("xlDev/ExternalFiles/LocalizationKey")]
	public class LocalizationKey : dradelin.Core.Singleton<LocalizationKey>
	{
		/// <summary>
		/// value and altValue are properties, not fields, so they are not serialized and must be
		/// set at runtime.
		/// </summary>
		[System.Serializable]
		public class LocalizationKeyword
		{
			//keyword to replace
			public string keyword = string.Empty;
			//value to replace it with
			public string value { get; set; }
			//alternative value to replace it with (if antagonist is computer, value, else altValue)
			public string altValue {get;set;}
		}

		/// <summary>
		/// isMale and altIsMale are properties too; both start false, which picks the second entry
		/// of a [a;b] tag.
		/// </summary>
		[System.Serializable]
		public class LocalizationGenderKeyword
		{
			//keyword to replace
			public string keyword = string.Empty;
			//might be replacable by antagonist and player
			public bool isMale{get;set;}
			//default gender will be the player's one, altIsMale will be set to the antagonist's gender
			public bool altIsMale{get;set;}
		}


		//character that the antagonist is currently interacting with
		[Header("--- Keys ---")]
		public LocalizationKey.LocalizationKeyword playerName;
		//character that the player is currently interacting with (dupplicate of characterName... for now ?)
		public LocalizationKey.LocalizationKeyword targetName;
		public LocalizationKeyword clientName;
		public LocalizationKeyword characterName;
		public LocalizationKeyword randomName;
		public LocalizationKeyword mentorName;
		public LocalizationKeyword sidekickName;
		public LocalizationKeyword damselName;
		public LocalizationKeyword victimName;
		public LocalizationKeyword antagonistName;
		public LocalizationKeyword lastfriendName;

		[Header("--- Gender ---")]
		public LocalizationGenderKeyword NPCGender;
		public LocalizationGenderKeyword PlayerGender;
		public LocalizationGenderKeyword MentorGender;
		public LocalizationGenderKeyword SidekickGender;
		public LocalizationGenderKeyword VictimGender;
		public LocalizationGenderKeyword LastfriendGender;

		/// <summary>
		/// Null until Awake has run, which is why LocalizationKeyReplace checks for null and zero
		/// length.
		/// </summary>
		public LocalizationKey.LocalizationKeyword[] keyArray{get;set;}
		public LocalizationGenderKeyword[] genderKeyArray{get;set;}

		/// <summary>
		/// Runs every frame so playerName always mirrors characterName, value and altValue both;
		/// anything written to playerName directly is overwritten on the next frame.
		/// </summary>
		void Update ()
		{
			playerName.value = characterName.value;
			playerName.altValue = characterName.altValue;
		}

		protected override void Awake()
		{
			base.Awake();

			// The arrays are built once, after base.Awake(); replacers read them in this order, so
			// a later tag can match text produced by an earlier replacement.
			keyArray = new LocalizationKey.LocalizationKeyword[]{playerName,targetName,clientName,characterName,randomName,mentorName,sidekickName,damselName,victimName,antagonistName,lastfriendName};
			genderKeyArray = new LocalizationKey.LocalizationGenderKeyword[]{NPCGender,PlayerGender,MentorGender,SidekickGender,VictimGender, LastfriendGender};
		}
	}
}
