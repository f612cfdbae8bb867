/*
 * Keeps the running points of the two roles, stealth and hacker, during a match, and at the end
 * turns them into a total, XP, time and secret bonuses and a letter grade. Static UpdateScore
 * forwards events to the local player's actions object. UpdateLocalScore applies an event to the
 * role's PersonnalScore counters and points, and the StealthScore and HackerScore setters keep
 * totalScore equal to their sum until gameEnded is set. ComputeScore then fills FinalScore and,
 * when the first player is the server of an online match, sends the figures in a
 * StopNetMatchRequest. The HUD found at game start supplies the elapsed time each frame and shows
 * score changes.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using dradelin.Core;
using dradelin.Engine.Networking.Match;
using dradelin.Game.GUI;
using dradelin.Game.Networking;

namespace dradelin.Game
{
	/// <summary>
	/// Score Manager.
	/// </summary>
	[AddComponentMenu("evlaVex/Managers/ScoreManager")]
	public class ScoreManager : dradelin.Core.Singleton<ScoreManager>{
		#region class
		/// <summary>
		/// End-of-match results that ComputeScore fills and the static getters read. Until then
		/// they hold Reset's zeros and Failed.
		/// </summary>
		public class FinalScore
		{
			public int totalScore;
			public int stealthXP;
			public int hackerXP;
			public int timeBonus;
			public int secretBonus;
			public int stealthTotalXP;
			public int hackerTotalXP;
			public Notation notation;

			public FinalScore()
			{
				this.Reset ();
			}

			public void Reset()
			{
				totalScore = 0;
				stealthXP = 0;
				hackerXP = 0;
				timeBonus = 0;
				secretBonus = 0;
				stealthTotalXP = 0;
				hackerTotalXP = 0;
				notation = Notation.Failed;
			}
		}
		#endregion class


		#region class
		/// <summary>
		/// Per-role event counters plus personnalScore, the role's running points. The manager
		/// keeps one instance for the stealth role and one for the hacker role.
		/// </summary>
		public class PersonnalScore
		{
			public PersonnalScore()
			{}

			public int dataValue {
				get;
				set;
			} 

			public int jailTimeValue {
				get;
				set;
			} 

			public int alertTriggerValue {
				get;
				set;
			} 

			public int failedHackValue {
				get;
				set;
			} 

			public int successHackValue {
				get;
				set;
			} 

			public int openDoor {
				get;
				set;
			} 

			public int minigameDone {
				get;
				set;
			} 

			public int alertDisabled {
				get;
				set;
			} 

			public int personnalScore
			{
				get;
				set;
			}

			public void Reset()
			{
				dataValue = 0;
				jailTimeValue = 0;
				alertTriggerValue = 0;
				failedHackValue = 0;
				successHackValue = 0;
				personnalScore = 0;
				openDoor = 0;
				minigameDone = 0;
				alertDisabled = 0;
			}
		}
		#endregion

		#region enum
		#region enum
		/// <summary>
		/// Lower numbers are better grades. ComputeScore sends the integer value to the match
		/// service.
		/// </summary>
		public enum Notation : int
		{
			S = 1,
			A = 2,
			B = 3,
			C = 4,
			D = 5,
			E = 6,
			Failed = 7
		};
		#endregion enum

		#region enum
		/// <summary>
		/// Event kinds handled by UpdateLocalScore. Secret awards no points at once and only counts
		/// toward the end-of-match secret bonus.
		/// </summary>
		public enum ScoreType : int
		{
			
			DataHacked = 0,
			JailTime = 1,
			AlertTriggered = 2,
			FailedHack = 3,
			Secret = 4,
			OpenDoor = 5,
			OpenDoorFail = 6,
			CoopMiniGame = 7,
			AlarmDisabled = 8
				
		};
		#endregion enum
		#endregion enum

		#region class
		/// <summary>
		/// Grade cut-offs as fractions of the maximum estimated in CalculateNotation. They are
		/// tested from S downward and the first one met wins, so with the defaults a ratio of 0.6
		/// misses A (0.75), meets B (0.5) and earns B.
		/// </summary>
		[Serializable]
		public class NotationThreshold
		{
			[Tooltip("Percent of the theoretical max score")]
			[Range(0, 1)]
			public float S = 1f;
			[Tooltip("Percent of the theoretical max score")]
			[Range(0, 1)]
			public float A = 0.75f;
			[Tooltip("Percent of the theoretical max score")]
			[Range(0, 1)]
			public float B = 0.5f;
			[Tooltip("Percent of the theoretical max score")]
			[Range(0, 1)]
			public float C = 0.25f;
			[Tooltip("Percent of the theoretical max score")]
			[Range(0, 1)]
			public float D = 0.1f;
		}
		#endregion class

		#region member variables
		protected FinalScore finalScore = new FinalScore();
		// HUD Reference
		protected HUD m_Hud;
		protected HudShared m_HudShared;

		protected PersonnalScore stealthPersonnalScore;
		protected PersonnalScore hackerPersonnalScore;


		public NotationThreshold notationThreshold;

		/// <summary>
		/// Mission length in seconds, from which GetTime subtracts the elapsed timerValue. The
		/// modifiers below are points per unit of an event's value, passed through
		/// CalculateScoreModification before they are added.
		/// </summary>
		public int timerBase = 1800; // seconds
		public int timerModifier = 1;
		public int dataModifier = 1;
		public int jailModifier = 10;
		public int alertModifier = 10;
		public int failedHackModifier = 20;
		public int secretModifier = 100;
		public int doorModifier = 50;
		/// <summary>
		/// The only negative modifier, so a failed door takes points away, but never below a
		/// combined total of zero.
		/// </summary>
		public int doorFailModifier = -50;
		public int coopGameModifier = 100;
		public int AlarmDisablerModifier = 260;



		#endregion member variables

		#region properties

		#region property
		public Notation notation { get; set; }
		#endregion property

		#region property
		/// <summary>
		/// Start clears it. While it is false the time bonus is 0 and CalculateNotation returns
		/// Failed.
		/// </summary>
		public bool missionComplete {get; set;}
		#endregion property

		#region property
		/// <summary>
		/// Elapsed seconds copied from the HUD clock each frame until the game ends.
		/// </summary>
		public int timerValue { get; set; }
		#endregion property


		#region property
		public int secretValue { get; set; }
		#endregion property

		#region property
		public int totalScore { get; set; }
		#endregion property




		#region property stealth
		/// <summary>
		/// Reads and writes always go to the singleton instance, whatever object the property is
		/// called on. The setter is ignored once gameEnded is set. Otherwise it rebuilds totalScore
		/// as the sum of both role scores, so a totalScore set directly, as by NullifyTotalScore,
		/// is replaced on the next change.
		/// </summary>
		public int StealthScore {
			get {
				return Singleton<ScoreManager>.instance.stealthPersonnalScore.personnalScore;
			}

			set {
				if (Singleton<ScoreManager>.instance.gameEnded)
					return;

				Singleton<ScoreManager>.instance.stealthPersonnalScore.personnalScore = value;
				Singleton<ScoreManager>.instance.totalScore = Singleton<ScoreManager>.instance.stealthPersonnalScore.personnalScore + Singleton<ScoreManager>.instance.hackerPersonnalScore.personnalScore;
			}
		}
		#endregion property

	

		#region property hacker
		/// <summary>
		/// Mirror of StealthScore for the hacker role, with the same gameEnded guard and totalScore
		/// recalculation.
		/// </summary>
		public int HackerScore {
			get {
				return Singleton<ScoreManager>.instance.hackerPersonnalScore.personnalScore;
			}
			set {
				if (Singleton<ScoreManager>.instance.gameEnded)
					return;

				Singleton<ScoreManager>.instance.hackerPersonnalScore.personnalScore = value;
				Singleton<ScoreManager>.instance.totalScore = Singleton<ScoreManager>.instance.stealthPersonnalScore.personnalScore + Singleton<ScoreManager>.instance.hackerPersonnalScore.personnalScore;

			}
		}
		#endregion property

		#region property
		/// <summary>
		/// Picks the role score that matches the local player. If PlayerData reports neither role,
		/// it returns 0.
		/// </summary>
		public int LocalPlayerScore {
			get {
				if (PlayerData.GetLocalPlayer() == PlayerData.stealth) 
				{
					return Singleton<ScoreManager>.instance.stealthPersonnalScore.personnalScore;
				} else if (PlayerData.GetLocalPlayer() == PlayerData.hacker) 
				{
					return Singleton<ScoreManager>.instance.hackerPersonnalScore.personnalScore;
				}
				return 0;
			}
		}
		#endregion property

		#region property
		/// <summary>
		/// Opposite pick to LocalPlayerScore, also 0 when the local player has neither role.
		/// </summary>
		public int OtherPlayerScore {
			get {
				if (PlayerData.GetLocalPlayer() == PlayerData.stealth) 
				{
					return Singleton<ScoreManager>.instance.hackerPersonnalScore.personnalScore;
				} else if (PlayerData.GetLocalPlayer() == PlayerData.hacker) 
				{
					return Singleton<ScoreManager>.instance.stealthPersonnalScore.personnalScore;
				}
				return 0;
			}
		}
		#endregion property


		/// <summary>
		/// Set by CalculateTotalScore. From then on the score setters and the timer copy in Update
		/// stop changing values. Awake and HandleGameStart clear it.
		/// </summary>
		public bool gameEnded { get;set;}

		public int doorNumber { get;set;}

		#endregion properties

		#region Constructor
		/// <summary>
		/// Clears the end flag and sets the pre-end grade on the singleton, then subscribes to
		/// match start and unload. OnDestroy removes both handlers, so a destroyed component gets
		/// no more calls.
		/// </summary>
		protected override void Awake()
		{

			Singleton<ScoreManager>.instance.gameEnded = false;
			Singleton<ScoreManager>.instance.notation = Notation.E;
			base.Awake();
			GameEvents.GameStarted += HandleGameStart;
			GameEvents.GameUnloading += HandleGameUnload;
		}

		protected override void OnDestroy()
		{
			GameEvents.GameStarted -= HandleGameStart;
			GameEvents.GameUnloading -= HandleGameUnload;
			base.OnDestroy();
		}

		/// <summary>
		/// Creates the two PersonnalScore objects if needed and zeros every counter. The score
		/// properties dereference these objects, so they must exist before any score event arrives.
		/// </summary>
		void Start()
		{
			missionComplete = false;
			timerValue = 0;

			if (stealthPersonnalScore == null)
				stealthPersonnalScore = new PersonnalScore ();
			if (hackerPersonnalScore == null)
				hackerPersonnalScore = new PersonnalScore ();
			stealthPersonnalScore.Reset();
			hackerPersonnalScore.Reset();

			secretValue = 0;
			totalScore = 0;

			finalScore.Reset();

		}

		/// <summary>
		/// Fetches the HUD for the new match. When no HUD component is found, m_HudShared keeps its
		/// previous value, and while it is null the timer and score animations do nothing.
		/// </summary>
		void HandleGameStart()
		{
			m_Hud = GUIManager.instance.HUD.GetComponent<HUD>();
			if (m_Hud)
			{
				m_HudShared = m_Hud.hudShared;
			}
				
			if (instance)
				instance.gameEnded = false;
		}


		/// <summary>
		/// Destroying the component fires OnDestroy, which unsubscribes both handlers.
		/// </summary>
		void HandleGameUnload()
		{
			Destroy(this);
		}
		#endregion Constructor

		#region member functions

		/// <summary>
		/// Copies the HUD clock, truncated to whole seconds, into timerValue. The copy stops once
		/// the game ends, which freezes the time used for the bonus.
		/// </summary>
		public void Update () {
			if (instance == null)
				return;
			
			if (m_HudShared == null)
				return;
			
			if (instance.gameEnded)
				return;

			timerValue = (int)m_HudShared.time;
		}

		#region member function

		#region member function
		/// <summary>
		/// Entry point for score events. It forwards them to PlayerData.player.actions with the
		/// role and value and changes no counters here.
		/// </summary>
		public static void UpdateScore(ScoreType scoreType, Vector3 pos, NetPlayer.PCRole role = NetPlayer.PCRole.None,int value = 1)
		{
			PlayerData.player.actions.UpdateScore (scoreType, pos, role, value);

		}
		#endregion member function
	

		#region member function
		/// <summary>
		/// Applies one event to a role. Only PCRole.Stealth counts as stealth, so None or any other
		/// role goes to the hacker. Each case bumps a counter, clamps modifier times value, adds
		/// the result through StealthScore or HackerScore and then shows it on the HUD. Counters
		/// still rise after gameEnded, though the points do not.
		/// </summary>
		public void UpdateLocalScore(ScoreType scoreType, Vector3 pos, NetPlayer.PCRole role = NetPlayer.PCRole.None,  int value = 1)
		{
			bool isStealth = role == NetPlayer.PCRole.Stealth;
			int score = 0;
			switch(scoreType)
			{

			case ScoreType.AlertTriggered:

				if (isStealth)
				{
					instance.stealthPersonnalScore.alertTriggerValue++;
					// Example: alertModifier 10, value 2 and totalScore 30 give 20, which keeps
					// the total positive, so 20 is added.
					score = CalculateScoreModification(instance.alertModifier * value);
					instance.StealthScore += score;
				}
				else 
				{
					instance.hackerPersonnalScore.alertTriggerValue++;
					score = CalculateScoreModification(instance.alertModifier * value);
					instance.HackerScore += score;
				}

				if(instance.m_HudShared != null)
				{
					instance.m_HudShared.PlayScoreBarAnimation();
				}
				UpdateScoreHud(score,pos);
				break;

			case ScoreType.DataHacked:

				if (isStealth)
				{
					instance.stealthPersonnalScore.successHackValue++;
					// Counts one successful hack per event, while dataValue and the points both
					// grow with value.
					instance.stealthPersonnalScore.dataValue += value;
					score = CalculateScoreModification(instance.dataModifier * value);
					instance.StealthScore += score;
				}
				else 
				{
					instance.hackerPersonnalScore.successHackValue++;
					instance.hackerPersonnalScore.dataValue += value;
					score = CalculateScoreModification(instance.dataModifier * value);
					instance.HackerScore += score;
				}

				if(instance.m_HudShared != null)
				{
					instance.m_HudShared.PlayScoreBarAnimation();
				}
				UpdateScoreHud(score,pos);
				break;

			case ScoreType.FailedHack:

				if (isStealth)
				{
					instance.stealthPersonnalScore.failedHackValue++;
					score = CalculateScoreModification(instance.failedHackModifier * value);
					instance.StealthScore += score;
				}
				else 
				{
					instance.hackerPersonnalScore.failedHackValue++;
					score = CalculateScoreModification(instance.failedHackModifier * value);
					instance.HackerScore += score;
				}

				UpdateScoreHud(score,pos);
				break;


			case ScoreType.JailTime:

				if (isStealth)
				{
					// Jail time grows by value rather than by one.
					instance.stealthPersonnalScore.jailTimeValue += value;
					score = CalculateScoreModification(instance.jailModifier * value);
					instance.StealthScore += score;
				}
				else 
				{
					instance.hackerPersonnalScore.jailTimeValue += value;
					score = CalculateScoreModification(instance.jailModifier * value);
					instance.HackerScore += score;
				}

				UpdateScoreHud(score,pos);
				break;

			// Secret ignores role and value, adds no points and shows nothing.
			// CalculateSecretBonus turns the count into points at the end.
			case ScoreType.Secret:
				instance.secretValue++;
				break;

			case ScoreType.OpenDoor:
				if (isStealth)
				{
					// The door count rises by one per event, whatever value is.
					instance.stealthPersonnalScore.openDoor += 1;
					score = CalculateScoreModification(instance.doorModifier * value);
					instance.StealthScore += score;
				}
				else 
				{
					instance.hackerPersonnalScore.openDoor += 1;
					score = CalculateScoreModification(instance.doorModifier * value);
					instance.HackerScore += score;
				}
				UpdateScoreHud(score,pos);
				break;
			case ScoreType.OpenDoorFail:
				if (isStealth)
				{
					
					// Example: doorFailModifier -50 with totalScore 30 gives 30 - 50 = -20, so the
					// clamp returns -30 and the total lands at 0. The clamp works on the combined
					// total, so a role at 0 whose partner holds those 30 points ends at -30.
					score = CalculateScoreModification(instance.doorFailModifier * value);
					instance.StealthScore += score;
				}
				else 
				{
					
					score = CalculateScoreModification(instance.doorFailModifier * value);
					instance.HackerScore += score;
				}
				UpdateScoreHud(score,pos);
				break;
			case ScoreType.CoopMiniGame:
				if (isStealth)
				{
					instance.stealthPersonnalScore.minigameDone += 1;
					score = CalculateScoreModification(instance.coopGameModifier * value);
					instance.StealthScore += score;
				}
				else 
				{
					instance.hackerPersonnalScore.minigameDone += 1;
					score = CalculateScoreModification(instance.coopGameModifier * value);
					instance.HackerScore += score;
				}
				UpdateScoreHud(score,pos);
				break;
			
			case ScoreType.AlarmDisabled:
				if (isStealth)
				{
					instance.stealthPersonnalScore.alertDisabled += 1;
					score = CalculateScoreModification(instance.AlarmDisablerModifier * value);
					instance.StealthScore += score;
				}
				else 
				{
					instance.hackerPersonnalScore.alertDisabled += 1;
					score = CalculateScoreModification(instance.AlarmDisablerModifier * value);
					instance.HackerScore += score;
				}
				UpdateScoreHud(score,pos);
				break;

			
		
			}		
		}
		#endregion member function

		#region member function
		/// <summary>
		/// Limits a change so totalScore never drops below zero. If total plus points is at most
		/// zero it returns -totalScore; otherwise it returns points unchanged. Without an instance
		/// it returns 0.
		/// </summary>
		static int CalculateScoreModification(int points)
		{
			if (!instance)
				return 0;

			if (instance.totalScore + points <= 0)
			{
				return -instance.totalScore;
			}
			else
				return points;
		}
		#endregion member function

		#region member function
		/// <summary>
		/// Shows the change and the new combined total at the world position of the event.
		/// </summary>
		void UpdateScoreHud(int value, Vector3 pos)
		{
			if(m_HudShared != null)
			{
				m_HudShared.PlayScoreAnim (value,instance.totalScore, pos);
			}
		}
		#endregion member function


		#region member function
		/// <summary>
		/// Zeros only totalScore. The role scores keep their points, and the next StealthScore or
		/// HackerScore change rebuilds the total from them.
		/// </summary>
		public static void NullifyTotalScore()
		{
			if ( instance != null) {
				instance.totalScore = 0;
			}

		}

		#endregion member function

		#region member function
		/// <summary>
		/// Order matters. CalculateTotalScore runs first: it sets gameEnded and adds the secret
		/// bonus and, for a completed mission, the time bonus, so the grade below is judged on the
		/// total with bonuses. A second call returns the same total without adding the bonuses
		/// again.
		/// </summary>
		public static void ComputeScore()
		{
			if (instance == null)
				return;

			instance.finalScore.totalScore = CalculateTotalScore();
			instance.finalScore.stealthXP = CalculateStealthXP();
			instance.finalScore.hackerXP = CalculateHackerXP();
			instance.finalScore.timeBonus = CalculateTimeBonus();
			instance.finalScore.secretBonus = CalculateSecretBonus();
			instance.finalScore.stealthTotalXP = CalculateStealthTotalXP();
			instance.finalScore.hackerTotalXP = CalculateHackerTotalXP();
			instance.finalScore.notation = CalculateNotation();

			// Reports the match only when online with a matchmaker and when the first player entry
			// is the server.
			if (NetManager.instance && !NetManager.instance.offline && NetManager.instance.netMatchMaker && NetManager.instance.players != null && NetManager.instance.players[0] != null && NetManager.instance.players[0].isServer)
			{
				var request = new StopNetMatchRequest ();
				request.win = instance.missionComplete;
				request.time = instance.timerValue;
				request.score = instance.finalScore.totalScore;
				request.notation = (int)instance.finalScore.notation;
				request.timeBonus = instance.finalScore.timeBonus;
				request.secretBonus = instance.finalScore.secretBonus;

				// Both arrays are ordered stealth first, then hacker.
				request.charXP = new int[]{ instance.finalScore.stealthXP, instance.finalScore.hackerXP };
				request.charTotalXP = new int[]{ instance.finalScore.stealthTotalXP, instance.finalScore.hackerTotalXP };


				

				request.secretValue =	instance.secretValue;
				request.secretModifier =	instance.secretModifier;

				// timeValue is the remaining time from GetTime, while time above is the elapsed
				// timerValue.
				request.timeValue =	GetTime();
				request.timerModifier =	instance.timerModifier;

				request.timerBase =	instance.timerBase;
				request.dataModifier =	instance.dataModifier;
				request.doorModifier =	instance.doorModifier;

				request.stealthScore = instance.StealthScore;
				request.hackerScore = instance.HackerScore;

				request.dataScore = ObjectiveManager.instance.dataScore;
				request.dataObjective = ObjectiveManager.instance.dataObjective;
				request.nbSecret = ObjectiveManager.instance.nbSecret;
				request.secretFound = ScoreManager.instance.secretValue;


				request.stealthData = ScoreManager.instance.stealthPersonnalScore.dataValue;
				request.hackerData = ScoreManager.instance.hackerPersonnalScore.dataValue;
				request.stealthJailtime = ScoreManager.instance.stealthPersonnalScore.jailTimeValue;
				request.hackerJailtime = ScoreManager.instance.hackerPersonnalScore.jailTimeValue;
				request.stealthAlert = ScoreManager.instance.stealthPersonnalScore.alertTriggerValue;
				request.hackerAlert = ScoreManager.instance.hackerPersonnalScore.alertTriggerValue;
				request.stealthHackFailed = ScoreManager.instance.stealthPersonnalScore.failedHackValue;
				request.hackerHackFailed = ScoreManager.instance.hackerPersonnalScore.failedHackValue;
				request.stealthHackSucceed = ScoreManager.instance.stealthPersonnalScore.successHackValue;
				request.hackerHackSucceed = ScoreManager.instance.hackerPersonnalScore.successHackValue;
				request.stealthOpenDoor = ScoreManager.instance.stealthPersonnalScore.openDoor;
				request.hackerOpenDoor = ScoreManager.instance.hackerPersonnalScore.openDoor;
				request.stealthMiniGameDone = ScoreManager.instance.stealthPersonnalScore.minigameDone;
				request.hackerMiniGameDone = ScoreManager.instance.hackerPersonnalScore.minigameDone;
				request.stealthAlertDisabled = ScoreManager.instance.stealthPersonnalScore.alertDisabled;
				request.hackerAlertDisabled = ScoreManager.instance.hackerPersonnalScore.alertDisabled;


				NetManager.instance.netMatchMaker.StopMatch (request, null);
			}
		}
		#endregion member function

		#region member function
		/// <summary>
		/// The getters below read finalScore, so they return ComputeScore's results only after it
		/// has run. Before that they give zeros and Failed.
		/// </summary>
		public static int GetTotalScore()
		{
			return instance.finalScore.totalScore;
		}
		#endregion member function

		#region member function
		/// <summary>
		/// Any local player other than stealth is treated as hacker here, unlike LocalPlayerScore,
		/// which returns 0.
		/// </summary>
		public static int GetLocalPlayerXP()
		{
			if (PlayerData.GetLocalPlayer () == PlayerData.stealth)
			{
				return ScoreManager.GetStealthXP();	
			}
			else
			{
				return ScoreManager.GetHackerXP ();
			}
		}
		#endregion member function

		#region member function
		public static int GetOtherPlayerXP()
		{
			if (PlayerData.GetLocalPlayer () == PlayerData.stealth)
			{
				return ScoreManager.GetHackerXP ();

			}
			else
			{
				return ScoreManager.GetStealthXP();	
			}
		}
		#endregion member function

		#region member function
		public static int GetStealthXP()
		{
			return instance.finalScore.stealthXP;
		}
		#endregion member function

		#region member function
		public static int GetHackerXP()
		{
			return instance.finalScore.hackerXP;
		}
		#endregion member function

		#region member function
		public static int GetTimeBonus()
		{
			return instance.finalScore.timeBonus;
		}
		#endregion member function

		#region member function
		public static int GetSecretBonus()
		{
			return instance.finalScore.secretBonus;
		}
		#endregion member function

		#region member function
		public static int GetLocalPlayerTotalXP()
		{
			if (PlayerData.GetLocalPlayer () == PlayerData.stealth)
			{
				return GetStealthTotalXP();	
			}
			else
			{
				return GetHackerTotalXP();
			}
		}
		#endregion member function

		#region member function
		public static int GetOtherPlayerTotalXP()
		{
			if (PlayerData.GetLocalPlayer () == PlayerData.stealth)
			{
				return GetHackerTotalXP();
			}
			else
			{
				return GetStealthTotalXP ();	
			}
		}
		#endregion member function

		#region member function
		public static int GetStealthTotalXP()
		{
			return instance.finalScore.stealthTotalXP;
		}
		#endregion member function

		#region member function
		public static int GetHackerTotalXP()
		{
			return instance.finalScore.hackerTotalXP;
		}
		#endregion member function

		#region member function
		public static Notation GetNotation()
		{
			return instance.finalScore.notation;
		}
		#endregion member function

		#region member function
		public static PersonnalScore GetLocalPlayerScore()
		{
			if (PlayerData.GetLocalPlayer() == PlayerData.stealth)
				return instance.stealthPersonnalScore;
			else
				return instance.hackerPersonnalScore;
		}
		#endregion member function

		#region member function
		public static PersonnalScore GetOtherPlayerScore()
		{
			if (PlayerData.GetLocalPlayer() == PlayerData.stealth)
				return instance.hackerPersonnalScore;
			else
				return instance.stealthPersonnalScore;
		}
		#endregion member function

		#region member function
		/// <summary>
		/// Remaining seconds, clamped at zero. With timerBase 1800, an elapsed time of 600 gives
		/// 1200 and one of 2000 gives 0.
		/// </summary>
		public static int GetTime()
		{
			int time = instance.timerBase - instance.timerValue;
			if (time < 0)
				time = 0;
			return time;
		}
		#endregion member function
	
		#region member function
		/// <summary>
		/// Makes its additions only once. The first call sets gameEnded and adds the bonuses, and
		/// later calls return totalScore as it is.
		/// </summary>
		protected static int CalculateTotalScore()
		{
			if (instance.gameEnded)
				return instance.totalScore;

			instance.gameEnded = true;
			instance.totalScore += CalculateSecretBonus();

			if (!instance.missionComplete)
				return instance.totalScore;

			instance.totalScore += CalculateTimeBonus();
			return instance.totalScore;
		}
		#endregion member function

		#region member function
		/// <summary>
		/// Remaining seconds times timerModifier, and zero unless the mission is complete. For
		/// example, 1200 s left at modifier 1 gives 1200.
		/// </summary>
		protected static int CalculateTimeBonus()
		{
			if (!instance || !instance.missionComplete)
				return 0;
			return GetTime() * instance.timerModifier;
		}
		#endregion member function

		#region member function
		/// <summary>
		/// Each found secret is worth secretModifier, so 3 secrets at 100 give 300.
		/// </summary>
		protected static int CalculateSecretBonus()
		{
			if (!instance)
				return 0;
			return instance.secretValue * instance.secretModifier;
		}
		#endregion member function

		#region member function
		/// <summary>
		/// XP is the role score divided by 100 with integer truncation, so 250 gives 2.
		/// </summary>
		protected static int CalculateStealthXP()
		{
			if (!instance)
				return 0;

			return instance.StealthScore/100;
		}
		#endregion member function

		#region member function
		protected static int CalculateHackerXP()
		{			
			if (!instance)
				return 0;

			return instance.HackerScore/100;
		}
		#endregion member function

		#region member function
		/// <summary>
		/// Each role gets the full time and secret bonus on top of its own score. For example, 450
		/// + 1200 + 300 = 1950, which gives 19.
		/// </summary>
		protected static int CalculateStealthTotalXP()
		{
			if (!instance)
				return 0;

			return (instance.StealthScore + CalculateTimeBonus() + CalculateSecretBonus())/100;
		}
		#endregion member function

		#region member function
		protected static int CalculateHackerTotalXP()
		{
			if (!instance)
				return 0;

			return (instance.HackerScore + CalculateTimeBonus() + CalculateSecretBonus())/100;
		}
		#endregion member function

		#region member function
		/// <summary>
		/// Returns E without an instance or thresholds, and Failed for an incomplete mission.
		/// Otherwise the total is divided by a fixed estimate of the best possible score.
		/// </summary>
		protected static Notation CalculateNotation()
		{
			if (!instance || instance.notationThreshold == null)
				return Notation.E; 

			if (!instance.missionComplete)
				return Notation.Failed;

			// With the defaults, the time part is 1800 - 400 = 1400, data adds 1000, doors add 22
			// × 50 = 1100 and secrets add 2 × 100 = 200, so max is 3700. A total of 2775 then
			// gives 0.75, which meets A.
			float scoreTimeMax = instance.timerBase * instance.timerModifier - 100 * instance.timerModifier * 4;
			float DataMax = 1000 * instance.dataModifier;
			float max = scoreTimeMax + DataMax + 22 * instance.doorModifier + 2 * instance.secretModifier;

			// totalScore is an int but max is a float, so this is a real division, not an integer
			// one.
			float percent = instance.totalScore / max;

			if (percent >= instance.notationThreshold.S)
				return Notation.S; 
			else if (percent >= instance.notationThreshold.A)
				return Notation.A; 
			else if (percent >= instance.notationThreshold.B)
				return Notation.B;
			else if (percent >= instance.notationThreshold.C)
				return Notation.C; 
			else if (percent >= instance.notationThreshold.D)
				return Notation.D; 
			else
				return Notation.E; 
		}
		#endregion member function
		#endregion member function
		#endregion member functions
	}
}
