/*
 * Loads guard and player dialog pools from JSON text assets in Resources when the component wakes,
 * and exposes static accessors over them. Each category is read in two steps: a RandomID call
 * draws an entry index from that pool's index list, then the matching getter turns the index into
 * a two-element array of Dialog and Answer. Each index list loses one index per draw and is
 * refilled with 0..count-1 once drained, so no entry repeats within a cycle. Player accessors take
 * isStealth to choose the stealth pool, and use the hacker pool otherwise.
 */
using System.Collections.Generic;

namespace dradelin.Game.ExternalFiles
{
	[UnityEngine.AddComponentMenu("xlDev/ExternalFiles/CommunicationBubbleFile")]
	public class CommunicationBubbleFile : dradelin.Core.Singleton<CommunicationBubbleFile>
	{
		/// <summary>
		/// Resource names passed to Resources.Load in Awake; the guard, stealth and hacker assets
		/// must hold JSON whose keys match the class each is parsed into.
		/// </summary>
		public string guardFile = "NPCGuardDialog";
		public string ScannerFile = "NPCScannerDialog";
		public string stealthFile = "StealthDialog";
		public string hackerFile = "HackerDialog";

		/// <summary>
		/// Filled in Awake. The static accessors test these for null, and then return 0 from
		/// RandomID methods or null from getters.
		/// </summary>
		public NPCGuardDialog guardDialogPool {get;set;}
		public PlayerDialog stealthDialogPool{get;set;}
		public PlayerDialog hackerDialogPool{get;set;}

		/// <summary>
		/// Loads and parses the guard, stealth and hacker assets in that order, reusing one
		/// TextAsset variable, and writes each pool through instance before base.Awake runs.
		/// </summary>
		protected override void Awake ()
		{
			UnityEngine.TextAsset guardText = UnityEngine.Resources.Load<UnityEngine.TextAsset> (guardFile);
			instance.guardDialogPool = UnityEngine.JsonUtility.FromJson<NPCGuardDialog>(guardText.text);

			guardText = UnityEngine.Resources.Load<UnityEngine.TextAsset> (stealthFile);
			instance.stealthDialogPool = UnityEngine.JsonUtility.FromJson<PlayerDialog>(guardText.text);

			guardText = UnityEngine.Resources.Load<UnityEngine.TextAsset> (hackerFile);
			instance.hackerDialogPool = UnityEngine.JsonUtility.FromJson<PlayerDialog>(guardText.text);

			base.Awake();
		}
		
		protected override void OnDestroy ()
		{
			base.OnDestroy();
		}

		// NPC Guard dialogs accessors
		static public int GetGuardMeetRandomID()
		{
			// A missing pool gives 0, which GetGuardMeet only accepts when a pool exists. An empty
			// GuardMeet list instead makes GetRandomGuardMeet return -1, which GetGuardMeet
			// rejects.
			if(instance.guardDialogPool == null)
				return 0;
			return instance.guardDialogPool.GetRandomGuardMeet();
		}
		
		/// <summary>
		/// Returns {Dialog, Answer} for entry id, or null when the pool or list is missing or id
		/// lies outside 0..Count-1. With three entries, id 2 returns the third pair, while id 3 or
		/// -1 returns null.
		/// </summary>
		static public string[] GetGuardMeet(int id)
		{
			if(instance.guardDialogPool == null)
				return null;
			if(id >= 0 && instance.guardDialogPool.GuardMeet != null && id < instance.guardDialogPool.GuardMeet.Count)
			{
				// A fresh array is built on each call, so a caller that changes it leaves the
				// pool's entries as they were.
				return new string[]{instance.guardDialogPool.GuardMeet[id].Dialog, instance.guardDialogPool.GuardMeet[id].Answer};
			}
			return null; 
		}

		/// <summary>
		/// Alert, Phone and PlayerCaught use the same draw-then-fetch pair as GuardMeet, each with
		/// its own index list and the same bounds check.
		/// </summary>
		static public int GetGuardAlertRandomID()
		{
			if(instance.guardDialogPool == null)
				return 0;
			return instance.guardDialogPool.GetRandomAlert();
		}
		
		static public string[] GetGuardAlert(int id)
		{
			if(instance.guardDialogPool == null)
				return null;
			if(id >= 0 && instance.guardDialogPool.Alert != null && id < instance.guardDialogPool.Alert.Count)
			{
				return new string[]{instance.guardDialogPool.Alert[id].Dialog, instance.guardDialogPool.Alert[id].Answer};
			}
			return null; 
				
		}

		static public int GetGuardPhoneRandomID()
		{
			if(instance.guardDialogPool == null)
				return 0;
			return instance.guardDialogPool.GetRandomPhone();
		}
		
		static public string[] GetGuardPhone(int id)
		{
			if(instance.guardDialogPool == null)
				return null;
			if(id >= 0 && instance.guardDialogPool.Phone != null && id < instance.guardDialogPool.Phone.Count)
			{
				return new string[]{instance.guardDialogPool.Phone[id].Dialog, instance.guardDialogPool.Phone[id].Answer};
			}
			return null; 
		}

		static public int GetGuardPlayerCaughtRandomID()
		{
			if(instance.guardDialogPool == null)
				return 0;
			return instance.guardDialogPool.GetRandomPlayerCaught();
		}
		
		static public string[] GetGuardPlayerCaught(int id)
		{
			if(instance.guardDialogPool == null)
				return null;
			if(id >= 0 && instance.guardDialogPool.PlayerCaught != null && id < instance.guardDialogPool.PlayerCaught.Count)
			{
				return new string[]{instance.guardDialogPool.PlayerCaught[id].Dialog, instance.guardDialogPool.PlayerCaught[id].Answer};
			}
			return null; 
		}


		// NPC Player dialogs accessors

		static public int GetPlayerLiberateMateRandomID(bool isStealth)
		{
			// With isStealth true and a stealth pool loaded, the draw comes from the stealth pool.
			// Otherwise, including isStealth true with no stealth pool, it comes from the hacker
			// pool. It returns 0 when neither path reaches a pool.
			if(isStealth &&  instance.stealthDialogPool != null) 
				return instance.stealthDialogPool.GetRandomLiberateMate();
			else if (instance.hackerDialogPool != null) 
				return instance.hackerDialogPool.GetRandomLiberateMate();
			return 0;
		}
		
		static public string[] GetPlayerLiberateMate(int id, bool isStealth)
		{
			// Negative ids stop here because the Count > id tests below only check the upper
			// bound.
			if(id < 0)
				return null;
			// If the stealth pool is wanted but is too short for id, control drops to the hacker
			// branch and returns the hacker pair at that index. For example, with 2 stealth
			// entries and 5 hacker entries, id 3 with isStealth true returns hacker entry 3.
			if(isStealth && instance.stealthDialogPool != null && instance.stealthDialogPool.LiberateMate.Count > id) 
			{
				return new string[]{instance.stealthDialogPool.LiberateMate[id].Dialog, instance.stealthDialogPool.LiberateMate[id].Answer};
			}
			
			else if(instance.hackerDialogPool != null && instance.hackerDialogPool.LiberateMate.Count > id)
			{
				return new string[]{instance.hackerDialogPool.LiberateMate[id].Dialog, instance.hackerDialogPool.LiberateMate[id].Answer};
			}
			return null; 
		}

		/// <summary>
		/// The InJail, SilentAlarm, OnHack and OnFailHack accessors repeat the LiberateMate pool
		/// choice and fallback over their own lists.
		/// </summary>
		static public int GetPlayerInJailRandomID(bool isStealth)
		{
			if(isStealth &&  instance.stealthDialogPool != null) 
				return instance.stealthDialogPool.GetRandomInJail();
			else if (instance.hackerDialogPool != null) 
				return instance.hackerDialogPool.GetRandomInJail();
			return 0;
		}
		
		static public string[] GetPlayerInJail(int id, bool isStealth)
		{
			if(id < 0)
				return null;
			if(isStealth && instance.stealthDialogPool != null && instance.stealthDialogPool.InJail.Count > id) 
			{
				return new string[]{instance.stealthDialogPool.InJail[id].Dialog, instance.stealthDialogPool.InJail[id].Answer};
			}
			
			else if(instance.hackerDialogPool != null && instance.hackerDialogPool.InJail.Count > id)
			{
				return new string[]{instance.hackerDialogPool.InJail[id].Dialog, instance.hackerDialogPool.InJail[id].Answer};
			}
			return null; 
		}	

		static public int GetPlayerSilentAlarmRandomID(bool isStealth)
		{
			if(isStealth &&  instance.stealthDialogPool != null) 
				return instance.stealthDialogPool.GetRandomSilentAlarm();
			else if (instance.hackerDialogPool != null) 
				return instance.hackerDialogPool.GetRandomSilentAlarm();
			return 0;
		}
		
		static public string[] GetPlayerSilentAlarm(int id, bool isStealth)
		{
			if(id < 0)
				return null;
			if(isStealth && instance.stealthDialogPool != null && instance.stealthDialogPool.SilentAlarm.Count > id) 
			{
				return new string[]{instance.stealthDialogPool.SilentAlarm[id].Dialog, instance.stealthDialogPool.SilentAlarm[id].Answer};
			}
			
			else if(instance.hackerDialogPool != null && instance.hackerDialogPool.SilentAlarm.Count > id)
			{
				return new string[]{instance.hackerDialogPool.SilentAlarm[id].Dialog, instance.hackerDialogPool.SilentAlarm[id].Answer};
			}
			return null; 
		}		

		static public int GetPlayerOnHackRandomID(bool isStealth)
		{
			if(isStealth &&  instance.stealthDialogPool != null) 
				return instance.stealthDialogPool.GetRandomOnHack();
			else if (instance.hackerDialogPool != null) 
				return instance.hackerDialogPool.GetRandomOnHack();
			return 0;
		}
		
		static public string[] GetPlayerOnHack(int id, bool isStealth)
		{
			if(id < 0)
				return null;
			if(isStealth && instance.stealthDialogPool != null && instance.stealthDialogPool.OnHack.Count > id) 
			{
				return new string[] {instance.stealthDialogPool.OnHack[id].Dialog, instance.stealthDialogPool.OnHack[id].Answer};
			}
			
			else if(instance.hackerDialogPool != null && instance.hackerDialogPool.OnHack.Count > id)
			{
				return new string[] {instance.hackerDialogPool.OnHack[id].Dialog, instance.hackerDialogPool.OnHack[id].Answer};
			}
			return null; 
		}	

		static public int GetPlayerOnFailHackRandomID(bool isStealth)
		{
			if(isStealth &&  instance.stealthDialogPool != null) 
				return instance.stealthDialogPool.GetRandomOnFailHack();
			else if (instance.hackerDialogPool != null) 
				return instance.hackerDialogPool.GetRandomOnFailHack();
			return 0;
		}
		
		static public string[] GetPlayerOnFailHack(int id, bool isStealth)
		{
			if(id < 0)
				return null;
			if(isStealth && instance.stealthDialogPool != null && instance.stealthDialogPool.OnFailHack.Count > id) 
			{
				return new string[] {instance.stealthDialogPool.OnFailHack[id].Dialog, instance.stealthDialogPool.OnFailHack[id].Answer};
			}
			
			else if(instance.hackerDialogPool != null && instance.hackerDialogPool.OnFailHack.Count > id)
			{
				return new string[] {instance.hackerDialogPool.OnFailHack[id].Dialog, instance.hackerDialogPool.OnFailHack[id].Answer};
			}
			return null; 
		}	

		/// <summary>
		/// The four entry lists mirror keys in the guard JSON. Each has a matching index list
		/// holding the entry positions not yet drawn in the current cycle.
		/// </summary>
		[System.Serializable]
		public class NPCGuardDialog
		{
			public List <GuardMeet> GuardMeet;
			public List <Alert> Alert;
			public List <Phone>	Phone;
			public List <PlayerCaught> PlayerCaught;	


			/// <summary>
			/// These start empty, so the first draw fills them. Because they are public
			/// serializable fields, JsonUtility also reads them if the JSON carries these keys.
			/// </summary>
			public List<int> GuardMeetIndex = new List<int>();
			public List<int> AlertIndex = new List<int>();
			public List<int> PhoneIndex = new List<int>();
			public List<int> PlayerCaughtIndex = new List<int>();


			/// <summary>
			/// Appends 0..count-1 only when the list is empty, so a partly drawn list is kept. With
			/// count 4, an empty list becomes [0,1,2,3]; a count of 0 or less changes nothing.
			/// </summary>
			void ResetIndexList (List<int> newList, int count)
			{
				if(count <= 0)
					return;
				if(newList == null)
					newList = new List<int> ();
				if(newList.Count == 0)
				{
					for (int i = 0;  i < count; i++) {
						newList.Add (i);
					}
				}
			}

			public int GetRandomGuardMeet ()
			{
				// With no entries there is no index to draw. The -1 returned here makes
				// GetGuardMeet return null.
				if(GuardMeet == null || GuardMeet.Count == 0)
					return -1;
				// A refill happens only after the previous cycle has used up its indices.
				if(GuardMeetIndex == null || GuardMeetIndex.Count == 0)
				{
					ResetIndexList (GuardMeetIndex, GuardMeet.Count);
				}
				if(GuardMeetIndex == null || GuardMeetIndex.Count == 0)
					return -1;

				// Random.Range with int arguments excludes the upper bound, so indx spans
				// 0..Count-1. With the list [0,2,3], Range(0,3) may give 1, so val is 2 and the
				// list becomes [0,3].
				int indx = UnityEngine.Random.Range (0, GuardMeetIndex.Count);
				int val = GuardMeetIndex [indx];
				// Removing the drawn slot is what blocks repeats within a cycle. A list for n
				// entries refills after n draws.
				GuardMeetIndex.RemoveAt (indx);
				return val;
			}	

			/// <summary>
			/// The Alert, Phone and PlayerCaught draws repeat the GuardMeet steps over their own
			/// index lists.
			/// </summary>
			public int GetRandomAlert ()
			{
				if(Alert == null || Alert.Count == 0)
					return -1;
				if(AlertIndex == null || AlertIndex.Count == 0)
				{
					ResetIndexList (AlertIndex, Alert.Count);
				}
				if(AlertIndex == null || AlertIndex.Count == 0)
					return -1;
				
				int indx = UnityEngine.Random.Range (0, AlertIndex.Count);
				int val = AlertIndex [indx];
				AlertIndex.RemoveAt (indx);
				return val;
			}	

			public int GetRandomPhone ()
			{
				if(Phone == null || Phone.Count == 0)
					return -1;
				if(PhoneIndex == null || PhoneIndex.Count == 0)
				{
					ResetIndexList (PhoneIndex, Phone.Count);
				}
				if(PhoneIndex == null || PhoneIndex.Count == 0)
					return -1;
				
				int indx = UnityEngine.Random.Range (0, PhoneIndex.Count);
				int val = PhoneIndex [indx];
				PhoneIndex.RemoveAt (indx);
				return val;
			}	

			public int GetRandomPlayerCaught ()
			{
				if(PlayerCaught == null || PlayerCaught.Count == 0)
					return -1;
				if(PlayerCaughtIndex == null || PlayerCaughtIndex.Count == 0)
				{
					ResetIndexList (PlayerCaughtIndex, PlayerCaught.Count);
				}
				if(PlayerCaughtIndex == null || PlayerCaughtIndex.Count == 0)
					return -1;
				
				int indx = UnityEngine.Random.Range (0, PlayerCaughtIndex.Count);
				int val = PlayerCaughtIndex [indx];
				PlayerCaughtIndex.RemoveAt (indx);
				return val;
			}	
		}

		/// <summary>
		/// Each guard entry type holds one Dialog/Answer pair, so each JSON list maps to its own
		/// class with the same shape.
		/// </summary>
		[System.Serializable]
		public class GuardMeet
		{
			public string Dialog = string.Empty;
			public string Answer = string.Empty;
		}

		[System.Serializable]
		public class Alert
		{
			public string Dialog = string.Empty;
			public string Answer = string.Empty;
		}
			
		[System.Serializable]
		public class Phone
		{
			public string Dialog = string.Empty;
			public string Answer = string.Empty;
		}

		[System.Serializable]
		public class PlayerCaught
		{
			public string Dialog = string.Empty;
			public string Answer = string.Empty;
		}	



		// Player dialogs
		[System.Serializable]
		public class PlayerDialog
		{
			/// <summary>
			/// Seven entry lists read from the player JSON. The stealth and hacker pools share this
			/// class, so both assets use the same keys.
			/// </summary>
			public List <SilentAlarm> SilentAlarm;
			public List <LiberateMate> LiberateMate;
			public List <Onchase>	Onchase;
			public List <InJail> InJail;
			public List <InbossRoom> InbossRoom;
			public List <OnHack> OnHack;
			public List <OnFailHack> OnFailHack;

			/// <summary>
			/// One index list per entry list, filled and drained by the matching GetRandom method.
			/// </summary>
			public List<int> SilentAlarmIndex = new List<int>();
			public List<int> LiberateMateIndex = new List<int>();
			public List<int> OnchaseIndex = new List<int>();
			public List<int> InJailIndex = new List<int>();
			public List<int> InbossRoomIndex = new List<int>();
			public List<int> OnHackIndex = new List<int>();
			public List<int> OnFailHackIndex = new List<int>();

			/// <summary>
			/// Uses the same refill rule as the guard version and fills 0..count-1 only into an
			/// empty list.
			/// </summary>
			void ResetIndexList (List<int> newList, int count)
			{
				if(count <= 0)
					return;
				if(newList == null)
					newList = new List<int> ();
				if(newList.Count == 0)
				{
					for (int i = 0;  i < count; i++) {
						newList.Add (i);
					}
				}
			}
			
			/// <summary>
			/// Draws the same way as GetRandomGuardMeet: -1 when there are no entries, a refill
			/// when the list is drained, then it takes and removes a random remaining index.
			/// </summary>
			public int GetRandomSilentAlarm ()
			{
				if(SilentAlarm == null || SilentAlarm.Count == 0)
					return -1;
				if(SilentAlarmIndex == null || SilentAlarmIndex.Count == 0)
				{
					ResetIndexList (SilentAlarmIndex, SilentAlarm.Count);
				}
				if(SilentAlarmIndex == null || SilentAlarmIndex.Count == 0)
					return -1;
				
				int indx = UnityEngine.Random.Range (0, SilentAlarmIndex.Count);
				int val = SilentAlarmIndex [indx];
				SilentAlarmIndex.RemoveAt (indx);
				return val;
			}	
			
			public int GetRandomLiberateMate ()
			{
				if(LiberateMate == null || LiberateMate.Count == 0)
					return -1;
				if(LiberateMateIndex == null || LiberateMateIndex.Count == 0)
				{
					ResetIndexList (LiberateMateIndex, LiberateMate.Count);
				}
				if(LiberateMateIndex == null || LiberateMateIndex.Count == 0)
					return -1;
				
				int indx = UnityEngine.Random.Range (0, LiberateMateIndex.Count);
				int val = LiberateMateIndex [indx];
				LiberateMateIndex.RemoveAt (indx);
				return val;
			}	
			
			/// <summary>
			/// Onchase and InbossRoom are drawn in the same way over their own index lists.
			/// </summary>
			public int GetRandomOnchase ()
			{
				if(Onchase == null || Onchase.Count == 0)
					return -1;
				if(OnchaseIndex == null || OnchaseIndex.Count == 0)
				{
					ResetIndexList (OnchaseIndex, Onchase.Count);
				}
				if(OnchaseIndex == null || OnchaseIndex.Count == 0)
					return -1;
				
				int indx = UnityEngine.Random.Range (0, OnchaseIndex.Count);
				int val = OnchaseIndex [indx];
				OnchaseIndex.RemoveAt (indx);
				return val;
			}	
			
			public int GetRandomInJail ()
			{
				if(InJail == null || InJail.Count == 0)
					return -1;
				if(InJailIndex == null || InJailIndex.Count == 0)
				{
					ResetIndexList (InJailIndex, InJail.Count);
				}
				if(InJailIndex == null || InJailIndex.Count == 0)
					return -1;
				
				int indx = UnityEngine.Random.Range (0, InJailIndex.Count);
				int val = InJailIndex [indx];
				InJailIndex.RemoveAt (indx);
				return val;
			}	
			
			public int GetRandomInbossRoom ()
			{
				if(InbossRoom == null || InbossRoom.Count == 0)
					return -1;
				if(InbossRoomIndex == null || InbossRoomIndex.Count == 0)
				{
					ResetIndexList (InbossRoomIndex, InbossRoom.Count);
				}
				if(InbossRoomIndex == null || InbossRoomIndex.Count == 0)
					return -1;
				
				int indx = UnityEngine.Random.Range (0, InbossRoomIndex.Count);
				int val = InbossRoomIndex [indx];
				InbossRoomIndex.RemoveAt (indx);
				return val;
			}

			public int GetRandomOnHack ()
			{
				if(OnHack == null || OnHack.Count == 0)
					return -1;
				if(OnHackIndex == null || OnHackIndex.Count == 0)
				{
					ResetIndexList (OnHackIndex, OnHack.Count);
				}
				if(OnHackIndex == null || OnHackIndex.Count == 0)
					return -1;
				
				int indx = UnityEngine.Random.Range (0, OnHackIndex.Count);
				int val = OnHackIndex [indx];
				OnHackIndex.RemoveAt (indx);
				return val;
			}


			public int GetRandomOnFailHack ()
			{
				if(OnFailHack == null || OnFailHack.Count == 0)
					return -1;
				if(OnFailHackIndex == null || OnFailHackIndex.Count == 0)
				{
					ResetIndexList (OnFailHackIndex, OnFailHack.Count);
				}
				if(OnFailHackIndex == null || OnFailHackIndex.Count == 0)
					return -1;
				
				int indx = UnityEngine.Random.Range (0, OnFailHackIndex.Count);
				int val = OnFailHackIndex [indx];
				OnFailHackIndex.RemoveAt (indx);
				return val;
			}
		}

		/// <summary>
		/// Each player entry type holds one Dialog/Answer pair, which the getters copy into the
		/// returned array.
		/// </summary>
		[System.Serializable]
		public class SilentAlarm
		{
			public string Dialog = string.Empty;
			public string Answer = string.Empty;
		}
		
		[System.Serializable]
		public class LiberateMate
		{
			public string Dialog = string.Empty;
			public string Answer = string.Empty;
		}
		
		[System.Serializable]
		public class Onchase
		{
			public string Dialog = string.Empty;
			public string Answer = string.Empty;
		}
		
		[System.Serializable]
		public class InJail
		{
			public string Dialog = string.Empty;
			public string Answer = string.Empty;
		}
		
		[System.Serializable]
		public class InbossRoom
		{
			public string Dialog = string.Empty;
			public string Answer = string.Empty;
		}
		
		[System.Serializable]
		public class OnHack
		{
			public string Dialog = string.Empty;
			public string Answer = string.Empty;
		}

		[System.Serializable]
		public class OnFailHack
		{
			public string Dialog = string.Empty;
			public string Answer = string.Empty;
		}

	}
}
