/*
 * Drives a mission's objective display and end screen from GameEvents, which are subscribed in
 * Awake and removed in OnDestroy. GameStarted must come first: it finds the HUD, builds the end
 * screen under it and prints dataObjective on each HUD notification. A mission end, from an event
 * or a tutorial method, records the result in ScoreManager, computes the score, marks the
 * notifications complete or failed and reveals the end screen after timeBeforeEnd. Rows from
 * NetMatch's stop response fill its leaderboard, and unloading drops that handler and destroys
 * this component.
 */
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using dradelin.Core;
using dradelin.Engine.Networking.Match;
using GameTypes;
using dradelin.Game.GUI;
using dradelin.Engine.Networking;

namespace dradelin.Game {
	[AddComponentMenu("xlDev/Managers/ObjectiveManager")]
	public class ObjectiveManager : Singleton<ObjectiveManager> {
		public int dataScore;
		public int dataObjective = 150;
		public float timeBeforeEnd = 3.0f;
		public int nbSecret = 2;
		public GameObject endScreen;
		
		HUD hud;
		EndMenu m_instanciatedEndScreen;
		Text scoreHUD;
		
		protected override void Awake() {
			base.Awake();
			GameEvents.MissionEnded += HandleMissionEnded;
			GameEvents.GameStarted += HandleGameStarted;
			GameEvents.GameUnloading += HandleGameUnload;
		}
		
		protected override void OnDestroy() {
			GameEvents.GameUnloading -= HandleGameUnload;
			GameEvents.GameStarted -= HandleGameStarted;
			GameEvents.MissionEnded -= HandleMissionEnded;
			base.OnDestroy();
		}
		
		private void PopulateLeaderboard(StopNetMatchResponse stopNetMatchResponse) {
			// Responses that arrive before GameStarted has built the end screen are ignored.
			if(!m_instanciatedEndScreen)
				return;
		
			foreach(StopNetMatchResponse.Line line in stopNetMatchResponse.lines) {
				// Keeps a row only when its score is non-negative and it has exactly two
				// characters with non-empty names; for example, a score of 120 with one empty name
				// is dropped.
				if(line.score >= 0 && line.characters.Length == 2 && !string.IsNullOrEmpty(line.characters[0].name) && !string.IsNullOrEmpty(line.characters[1].name)) {
					m_instanciatedEndScreen.LeaderBoard.leaderBoardEntries.ScoreEntry.Add(new LeaderBoard.ScoreEntry(line.score.ToString(), line.characters[0].name, line.characters[1].name));					
				}
			}
			Debug.Log("leaderboard");
		}
		
		public void HandleGameStarted() {
			// Without a HUD component nothing is built, and MissionEnd later returns at once.
			hud = Singleton<GUIManager>.instance.HUD.GetComponent<HUD>();
			if(hud == null)
				return;
			
			GameObject gameObject = (GameObject)Instantiate(endScreen, Vector3.zero, new Quaternion(0,0,0,0));
			m_instanciatedEndScreen = gameObject? gameObject.GetComponent<EndMenu>() : null;
		
			// Reparenting under the HUD, then zeroing position and size and resetting scale,
			// places the screen at the HUD's origin.
			RectTransform rt = (RectTransform)m_instanciatedEndScreen.transform;
			rt.SetParent (hud.transform);
			rt.position = new Vector3 (0,0,0);
			rt.sizeDelta = Vector2.zero;
			rt.localPosition = Vector3.zero;
			rt.localScale = new Vector3(1.0f, 1.0f, 1.0f);
			
			PrintObjective();
		}
		
		private void HandleGameUnload() {
			NetMatch.onStopNetMatch -= PopulateLeaderboard;
			// Removes only this component; Unity then calls OnDestroy, which unsubscribes the
			// GameEvents handlers.
			Destroy(this);
		}
		
		#region Defeat
		
		public void StealthTutorialEnd() {
			GameEvents.TriggerChangeGameState(GameStateManager.EGameState.eGameEnd);
		    GUIManager.ForcePrintLoading();
			MissionEnd(true);
		}
		
		public void HackerTutorialEnd() {
			GameEvents.TriggerChangeGameState(GameStateManager.EGameState.eGameEnd);
			MissionEnd(true);
		}
		
		#endregion
		
		// Print the Objective when the player enter in the mission
		public void PrintObjective() {
			if(!hud)
				return;
			
			foreach (HudNotificationText hudNotificationText in hud.hudNotificationText) {
				if (hudNotificationText) {
					hudNotificationText.PrintObjective(dataObjective);
				}
			}
		}
		
		/// <summary>
		/// The leaderboard handler is removed before being added on every call, so repeated calls
		/// keep a single subscription.
		/// </summary>
		protected void MissionEnd(bool win) {
			if (hud == null || endScreen == null)
				return;
			
			// Register to StopNetMatch event
			NetMatch.onStopNetMatch -= PopulateLeaderboard;
			NetMatch.onStopNetMatch += PopulateLeaderboard;
			
			// Set on every call that passes the guard, even when the end screen is already shown.
			ScoreManager.instance.missionComplete = win;
			
			// Don't run more than once
			if (m_instanciatedEndScreen && m_instanciatedEndScreen.gameObject && !m_instanciatedEndScreen.gameObject.activeSelf) {
				
	        	// Score computation and HUD updates happen only while the end screen is still
	        	// inactive; endMenu activates it after the delay.
	        	ScoreManager.ComputeScore();
				
				if (hud) {
					foreach (HudNotificationText hudNotificationText in hud.hudNotificationText) {
						if (hudNotificationText) {
							if (win) {
								hudNotificationText.SetComplete();
							}
							else {
								hudNotificationText.SetFailed();
							}
						}
					}
				}
	        	StartCoroutine (endMenu(win));
			}
			
		}
		
		public void HandleMissionEnded(bool win) {			
			MissionEnd(win);
		}
		
		IEnumerator endMenu(bool success) {
			// The wait lasts timeBeforeEnd seconds, 3 by default, before the screen appears.
			yield return new WaitForSeconds (timeBeforeEnd);
			
	        if (m_instanciatedEndScreen && m_instanciatedEndScreen.gameObject) {
				m_instanciatedEndScreen.gameWon = success;
				
	            m_instanciatedEndScreen.gameObject.SetActive(true);
				Animator endAnim = m_instanciatedEndScreen.GetComponent<Animator>();
				
	            if (success && endAnim != null) {
	                endAnim.SetTrigger("MissionComplete");
	            }
				else if (endAnim != null) {
	                endAnim.SetTrigger("MissionFailed");
				}
	        }
	    }
	}
}
