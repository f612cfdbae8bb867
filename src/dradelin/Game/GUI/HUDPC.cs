/*
 * Runs the player HUD's lifecycle from game events and shows floating score popups over world
 * positions. Awake subscribes to the init, start and terminate events and disables the component.
 * HandleGameInit, also reachable through DoGameInit, caches both PCControllers from PlayerData,
 * hands invWidget to the inventory and hides the object until HandleGameStarted shows it again.
 * ScoreUp takes the first inactive object in SnappedScoreUpObjects and runs a coroutine that keeps
 * it over the target. Deactivating the object at the end makes it free for reuse.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using dradelin.Core;
using dradelin.Engine.Actors.PC;
using dradelin.Game.ExternalFiles;
using dradelin.Engine.GUI;
using dradelin.Game.Inputs;

namespace dradelin.Game.GUI
{
	[AddComponentMenu("")]
	public class HudPC : HUDElement 
	{
		public Transform invWidget;
		
		public Color scoreColor = Color.white;
		public Color negativeScoreColor = Color.red;

		/// <summary>
		/// Pool of popup objects, where an entry counts as free while it is inactive. When every
		/// entry is active or destroyed, the score popup is skipped.
		/// </summary>
		public GameObject[] SnappedScoreUpObjects;
		/// <summary>
		/// Seconds each popup stays up, counted with Time.deltaTime. If it is zero or negative, the
		/// loop never runs and the popup is shown and hidden in the same frame.
		/// </summary>
		public float snapScoreUpDuration;
		
		protected PCController playerStealth;
		protected PCController playerHacker;

		protected override void Awake()
		{
			base.Awake();

			// OnDestroy removes these in reverse order, so the static events don't go on calling a
			// destroyed component.
			GameEvents.GameInitializing += HandleGameInit;
			GameEvents.GameStarted      += HandleGameStarted;
			GameEvents.GameTerminating  += HandleGameTerm;

			Resize ();
			// Stays disabled until HandleGameInit finds both the HUD and the inventory on pcCtrl.
			enabled = false;
        }

		protected override void OnDestroy()
		{
			GameEvents.GameTerminating -= HandleGameTerm;
			GameEvents.GameStarted      -= HandleGameStarted;
			GameEvents.GameInitializing -= HandleGameInit;

			base.OnDestroy();
		}

		public void DoGameInit()
		{
			HandleGameInit();
		}
		
		protected override void HandleGameInit()  
		{
			base.HandleGameInit();
			
			playerStealth = PlayerData.stealth;
			playerHacker = PlayerData.hacker;

            if (pcCtrl.hud != null && pcCtrl.inv != null)
			{
				pcCtrl.inv.Widget = invWidget;
				enabled = true;
			}
			
			// The object is hidden after init whether or not the check above passed.
			// HandleGameStarted is what shows it again.
			this.gameObject.SetActive(false);
		}
		
		public virtual void HandleGameTerm()   
		{
		}

		public virtual void HandleGameStarted()
		{
			this.gameObject.SetActive(true);
		}

		public void ScoreUp(Vector3 targetPos, Vector3 offset, int scoreUp, int totalScore)
		{
			// While the HUD is hidden, the score is dropped rather than queued.
			if(!gameObject.activeInHierarchy)
				return;
			
			// find inactive snapscoreup
			foreach(GameObject go in SnappedScoreUpObjects)
			{
				if(go && !go.activeSelf)
				{
					// one coroutine for one snapscoreup
					StartCoroutine(SnappedScoreUpCoroutine(go, targetPos, offset, scoreUp, totalScore));
					break;
				}
			}
		}
		
		private IEnumerator SnappedScoreUpCoroutine(GameObject go, Vector3 targetPos, Vector3 offset, int scoreUp, int totalScore)
		{
			if(!go)
				yield break;
			
			go.SetActive(true);
			RectTransform rect = go.transform as RectTransform;
			// Maps the target's 0..1 viewport position in the main camera into the GUI camera's
			// world space, so the popup sits over the target on screen. This first placement has
			// no offset.
			rect.position = guiCamera.ViewportToWorldPoint(mainCamera.WorldToViewportPoint(targetPos));

			if(go.GetComponent<ChildTextUpdate>())
				go.GetComponent<ChildTextUpdate>().UpdateText(scoreUp.ToString(), scoreUp > 0 ? scoreColor : negativeScoreColor);
			
			float timer = 0;
			while(timer < snapScoreUpDuration)
			{
				timer += Time.deltaTime;
				// Recomputed every frame so the popup follows camera motion. The offset is applied
				// only from here on.
				rect.position = guiCamera.ViewportToWorldPoint(mainCamera.WorldToViewportPoint(targetPos)) + offset;
				yield return null;
			}
			
			// Going inactive returns the object to the pool for the next ScoreUp.
			go.SetActive(false);
		}
		
		public void setPosToCamPos(RectTransform rect, Vector3 pos)
		{
			Vector3 newPos = guiCamera.ViewportToWorldPoint(mainCamera.WorldToViewportPoint(pos));
			rect.position = newPos;
		}
		
		public void setCornerPosToCamPos(RectTransform rect, Vector3 pos)
		{
			// Shifts the point by half the rect's size before projecting it. For example, a 100×40
			// rect at pos (10,0,5) becomes (60,20,5).
			pos = new Vector3(rect.rect.width / 2 + pos.x, rect.rect.height / 2 + pos.y, pos.z);
			Vector3 newPos = guiCamera.ViewportToWorldPoint(mainCamera.WorldToViewportPoint(pos));
			rect.position = newPos;
		}
	}
} // NS
