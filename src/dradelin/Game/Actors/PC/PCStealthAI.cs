/*
 * Turns mouse clicks, gamepad sticks and a movable gamepad marker into path target positions for a
 * player character, and tracks whether that character is controlled, caught or escorted. The state
 * is a networked sync variable. SetActionState writes it locally and sends a command to the
 * server. Each applied change runs OnChangeActionState, which broadcasts OnCaught, OnControlled or
 * OnEscorted on the GameObject to reset speed and the path target. Game events subscribed in Awake
 * drive the state changes. Update watches an escorted character for getting stuck and raises the
 * jail and escape triggers. HandleGameInit resolves the controller and camera, and HandleGameStart
 * resolves the path helpers, the click cursor and the gamepad marker.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using UnityEngine;
using UnityEngine.Networking;

using dradelin.Core;
using dradelin.Engine;
using dradelin.Engine.Actors;
using dradelin.Engine.Actors.PC;
using dradelin.Engine.Level;

using dradelin.Game.Networking;
using dradelin.Game.Objects;
using dradelin.Game.Utility;

namespace dradelin.Game.Actors.PC
{
	/// <summary>
	/// Input entry points return early unless the character is in the Controlled state, so caught
	/// or escorted characters ignore steering.
	/// </summary>
	[AddComponentMenu("xlDev/Actors/PC/Stealth AI")]
	[RequireComponent(typeof(ActorPath))]
	public class PCStealthAI : ActorAI
	{
		/// <summary>
		/// Layers searched by the mouse raycast; among the hits, only wall and floor layers are
		/// acted on.
		/// </summary>
		public UnityEngine.LayerMask	raycastMask;
		public	PCController	m_stealthCtrl = null;
		/// <summary>
		/// Marker the stick moves around; a click sends the path there. If unset, HandleGameStart
		/// creates it from the gamepad settings prefab.
		/// </summary>
		public Transform			gamePadTarget = null;
		public GameObject			mouseCursorPrefab = null;
		public enum AIState
		{
			Controlled,
			Caught,
			Escorted
		}

		public AIState ActionState {
			get {
				return this.actionState;
			}
		}
		/// <summary>
		/// On clients, OnDeserialize calls the hook with received values; on a host, the
		/// NetworkactionState setter calls it before storing.
		/// </summary>
		[SyncVar(hook = "OnChangeActionState")] protected AIState	actionState = AIState.Controlled;

		/// <summary>
		/// Set by crouch requests and cleared each Update after being copied into isStealth, so
		/// sneaking lasts only while it is requested every frame.
		/// </summary>
		protected	bool				isTouchedForStealth	= false;
		protected	bool				isStealth			= false;
		protected	FloorGameZone		floorZone			= null;
		protected	PCGamePadSettings	GPSettings			= null;
		internal	Jail				jail				= null;

		/// <summary>
		/// Ignores a request equal to the current state. Only the object with authority applies it:
		/// locally first, then through the command so the server stores it too. On a host the
		/// command call runs directly.
		/// </summary>
		protected void SetActionState(AIState newState)
		{
			if(newState == actionState) {
				return;
			}

			if(hasAuthority) {
				NetworkactionState = newState;
				CallCmdChangeActionState(newState);
			}
		}

		[Command]
		protected void CmdChangeActionState(AIState newState)
		{
			NetworkactionState = newState;
		}

		/// <summary>
		/// When the setter calls this under its guard, actionState still holds the old value.
		/// Assigning NetworkactionState re-enters the setter, and the guard stops it from
		/// recursing, so the switch below reads the new state.
		/// </summary>
		protected void OnChangeActionState(AIState newState) {
			if(actionState != newState) {
				NetworkactionState = newState;
			}

			switch(actionState)
			{
			case AIState.Caught:
				// SendMessage also reaches this component's own private OnCaught, OnControlled and
				// OnEscorted.
				SendMessage("OnCaught", SendMessageOptions.DontRequireReceiver);
				break;
			case AIState.Controlled:
				SendMessage("OnControlled", SendMessageOptions.DontRequireReceiver);
				break;
			case AIState.Escorted:
				SendMessage("OnEscorted", SendMessageOptions.DontRequireReceiver);
				break;
			}
		}

		public	float		timeBeforeControlInJail	= 1.5f;
		public	float		jailReachedDistance		= 0.5f;
		protected	bool	inJail					= false;

		private void OnCaught()
		{
			speed = m_stealthCtrl.walkSpeed;

			// Block
			SendMessage("DoActionWalk",                   SendMessageOptions.DontRequireReceiver);
			SendMessage("DoActionCrouch", false,          SendMessageOptions.DontRequireReceiver);

			// Path Block
			SyncChangeTargetPosition(GetFeetPosition());
		}

		private void OnControlled()
		{
			speed = m_stealthCtrl.walkSpeed;
			if (funnelMod != null) funnelMod.enabled = true;

			SyncChangeTargetPosition(GetFeetPosition() + transform.forward * 0.001f);
		}
	

		public	float		wallClicHeight				= 0.5f;

		/// <summary>
		/// Seconds the funnel-toggling logic in Update waits before switching the funnel modifier
		/// on or off.
		/// </summary>
		protected	float		maxTimeEscortedFunnel = 3f;
		protected	Vector3		lastEscortPosition = Vector3.zero;
		/// <summary>
		/// Resets the stuck timers and looks for a jail, first in the current game zone and then in
		/// the floor zone at the character's position. The tutorial sets the target without syncing
		/// it. With no jail found, both the in-jail and escaped triggers fire at once.
		/// </summary>
		private void OnEscorted()
		{
			speed = m_stealthCtrl.walkSpeed;
			if(funnelMod != null) funnelMod.enabled = true;
			timeEscorted		= 0f;
			timeEscortedStuck	= 0f;
			lastEscortPosition	= GetFeetPosition();

			GameZone gameZone = (pcActions.CurrentGameZone) ? pcActions.CurrentGameZone : null;

			jail = (gameZone) ? gameZone.jail : null;
			inJail = false;
			if(jail == null && floorZone != null) {
				jail = floorZone.GetJail(transform.position);
			}

			if(jail != null) {
				if(PlayerAccount.IsTutorial()) {
					ChangeTargetPosition(jail.GetWaypointPosition());
				} else {
					SyncChangeTargetPosition(jail.GetWaypointPosition());
				}
			} else {
				m_stealthCtrl.actions.SetPlayerTrigger(PlayerTrigger.PlayerInJail, 	NetworkInstanceId.Invalid);
				m_stealthCtrl.actions.SetPlayerTrigger(PlayerTrigger.PlayerEscaped, NetworkInstanceId.Invalid);
			}
		}

		/// <summary>
		/// Only switches speed; the target is set elsewhere.
		/// </summary>
		private void DoActionWalk()
		{
			if(path == null) {
				return;
			}

			if(m_stealthCtrl == null || actionState != AIState.Controlled) {
				return;
			}

			speed = m_stealthCtrl.walkSpeed;
		}

		/// <summary>
		/// Steers about 3 units ahead along the stick direction, turned by the camera angle.
		/// Example: stick {0,-1} gives (0,0,1); with the camera facing +z the angle is -180, so it
		/// is rotated by 180 to (0,0,-1), and the target becomes position plus (0,0,-3).
		/// </summary>
		public void DoActionGamePadWalk(float[] stickPos)
		{
			if(path == null) {
				return;
			}

			if(m_stealthCtrl == null || actionState != AIState.Controlled) {
				return;
			}

			speed = m_stealthCtrl.walkSpeed;
			Vector2 CurrentStickPosition			= new Vector2(-stickPos[0], -stickPos[1]);

			// Magnitude is taken from the raw stick, before normalising, so partial tilts stay at
			// walk speed.
			if (GPSettings.autoRun && CurrentStickPosition.magnitude > GPSettings.autoRunThreshold)
			{
				speed = m_stealthCtrl.runSpeed;
			}

			Vector3 currentDirectionXZ				= new Vector3(-stickPos[0], 0, -stickPos[1]);
			// A zero stick normalises to zero, which gives a ray length of 0 and a target on the
			// character itself.
			currentDirectionXZ.Normalize();
			currentDirectionXZ 						= RotateVectorY(new Vector3(currentDirectionXZ.x,currentDirectionXZ.y,currentDirectionXZ.z), -GetCameraAngle());

			Vector3 currentForwardMaxTarget			= new Vector3(currentDirectionXZ.x * 3.0f + transform.position.x , transform.position.y, currentDirectionXZ.z * 3.0f + transform.position.z);
			float distTargetMax						= currentDirectionXZ.magnitude * 3.0f;
			// The ray starts 0.3 above the character, and this direction rises 0.3 over the 3-unit
			// horizontal run.
			Vector3 currentDirTest					= - new Vector3(transform.position.x - currentForwardMaxTarget.x,transform.position.y - currentForwardMaxTarget.y - 0.3f,transform.position.z - currentForwardMaxTarget.z);
			RaycastHit gamePadHit;
			Ray gamePadRay							=  new Ray(new Vector3(transform.position.x , transform.position.y + 0.3f, transform.position.z) , currentDirTest);

			// On an obstacle, the part of the hit-to-target offset along the hit normal is
			// removed, which leaves a slide point along the wall surface. A second ray checks the
			// way to that point. The target is then set 80% of the way to the second hit, or to
			// the slide point if nothing blocks.
			if (Physics.Raycast(gamePadRay, out gamePadHit, distTargetMax,	GPSettings.obstacleLayerMask, QueryTriggerInteraction.Ignore))
			{
				Vector3 reflectDir					=  - (gamePadHit.normal.normalized);
				Vector3 gamePadMTPosDecal 			=  - new Vector3(gamePadHit.point.x - currentForwardMaxTarget.x,transform.position.y - TargetPosition.y,gamePadHit.point.z - currentForwardMaxTarget.z);
				Vector3 gamePadMTPosDecalProjected 	=  Vector3.Project(gamePadMTPosDecal,reflectDir);
				gamePadMTPosDecal 					-= gamePadMTPosDecalProjected;
				Vector3 gamePadMTPos				=  gamePadHit.point + gamePadMTPosDecal;
				Vector3 currentDirTest2 			=  - new Vector3(transform.position.x - gamePadMTPos.x,transform.position.y - gamePadMTPos.y,transform.position.z - gamePadMTPos.z);

				RaycastHit gamePadHit2;
				Ray gamePadRay2						=  new Ray(new Vector3(transform.position.x , transform.position.y + 0.3f, transform.position.z) , currentDirTest2);

				
				if (Physics.Raycast(gamePadRay2, out gamePadHit2, currentDirTest2.magnitude,	GPSettings.obstacleLayerMask, QueryTriggerInteraction.Ignore))
				{
					Vector3 projectedPosition = - new Vector3(transform.position.x - gamePadHit2.point.x,transform.position.y - gamePadHit2.point.y,transform.position.z - gamePadHit2.point.z);
					SyncChangeTargetPosition(new dradelin.Core.Vector2XZ(transform.position + projectedPosition * 0.8f));
				}
				else
				{
					SyncChangeTargetPosition(new dradelin.Core.Vector2XZ(transform.position + currentDirTest2 * 0.8f));
				}

			}
			else
			{
				// Clear path: the full 3-unit target is used. In auto-run, the marker is placed
				// using the raw stick vector, so its distance scales with tilt.
				SyncChangeTargetPosition(currentForwardMaxTarget);
				if (GPSettings.autoRun)
				{
					Vector3 newTargetPos			= new Vector3( CurrentStickPosition.x,0,CurrentStickPosition.y);
					newTargetPos 					= RotateVectorY(newTargetPos, -GetCameraAngle());
					gamePadTarget.position 			= new Vector3(newTargetPos.x * 3.0f + transform.position.x , transform.position.y, newTargetPos.z * 3.0f + transform.position.z);
				}
			}
		}

		/// <summary>
		/// Same obstacle sliding as the walk variant, but always at run speed and without moving
		/// the marker.
		/// </summary>
		public void DoActionGamePadRun(float[] stickPos)
		{
			if(path == null) {
				return;
			}

			if(m_stealthCtrl == null || actionState != AIState.Controlled) {
				return;
			}

			speed = m_stealthCtrl.runSpeed;
			Vector3 currentDirectionXZ		= new Vector3(-stickPos[0], 0, -stickPos[1]);
			currentDirectionXZ.Normalize();
			currentDirectionXZ 				= RotateVectorY(new Vector3(currentDirectionXZ.x,currentDirectionXZ.y,currentDirectionXZ.z), -GetCameraAngle());

			Vector3 currentForwardMaxTarget	= new Vector3(currentDirectionXZ.x * 3.0f + transform.position.x , transform.position.y, currentDirectionXZ.z * 3.0f + transform.position.z);
			float distTargetMax				= currentDirectionXZ.magnitude * 3.0f;
			Vector3 currentDirTest			= - new Vector3(transform.position.x - currentForwardMaxTarget.x,transform.position.y - currentForwardMaxTarget.y - 0.3f,transform.position.z - currentForwardMaxTarget.z);
			RaycastHit gamePadHit;
			Ray gamePadRay					=  new Ray(new Vector3(transform.position.x , transform.position.y + 0.3f, transform.position.z) , currentDirTest);
			if (Physics.Raycast(gamePadRay, out gamePadHit, distTargetMax, GPSettings.obstacleLayerMask, QueryTriggerInteraction.Ignore))
			{
				Vector3 reflectDir			=  - (gamePadHit.normal.normalized);
				Vector3 gamePadMTPosDecal 	=  - new Vector3(gamePadHit.point.x - currentForwardMaxTarget.x,transform.position.y - TargetPosition.y, gamePadHit.point.z - currentForwardMaxTarget.z);
				Vector3 gamePadMTPosDecalProjected = Vector3.Project(gamePadMTPosDecal,reflectDir);
				gamePadMTPosDecal 			-= gamePadMTPosDecalProjected;
				Vector3 gamePadMTPos		=  gamePadHit.point + gamePadMTPosDecal;
				Vector3 currentDirTest2 	=  - new Vector3(transform.position.x - gamePadMTPos.x,transform.position.y - gamePadMTPos.y, transform.position.z - gamePadMTPos.z);

				RaycastHit gamePadHit2;
				Ray gamePadRay2				=  new Ray(new Vector3(transform.position.x , transform.position.y + 0.3f, transform.position.z) , currentDirTest2);

				if (Physics.Raycast(gamePadRay2, out gamePadHit2, Vector3.Distance(transform.position, currentDirTest2),	GPSettings.obstacleLayerMask, QueryTriggerInteraction.Ignore))
				{
					Vector3 projectedPosition = - new Vector3(transform.position.x - gamePadHit2.point.x,transform.position.y - gamePadHit2.point.y,transform.position.z - gamePadHit2.point.z);					
					SyncChangeTargetPosition(new dradelin.Core.Vector2XZ(transform.position + projectedPosition * 0.8f));
				}
				else
				{
					SyncChangeTargetPosition(new dradelin.Core.Vector2XZ(transform.position + currentDirTest2 * 0.8f));
				}
			}
			else
			{
				SyncChangeTargetPosition(currentForwardMaxTarget);
			}
		}

		private void DoActionRun()
		{
			if(path == null) {
				return;
			}

			if(m_stealthCtrl == null || actionState != AIState.Controlled) {
				return;
			}
	
			speed = m_stealthCtrl.runSpeed;
		}

		/// <summary>
		/// While not controlled, a true request is dropped but false still passes. The sneak
		/// message carries the flag accumulated this frame, so once any call asks for stealth, it
		/// holds until Update clears it.
		/// </summary>
		private void DoActionCrouch(bool stealth)
		{
			if(actionState != AIState.Controlled && stealth) {
				return;
			}

			SendMessage("DoActionSneak", isTouchedForStealth || stealth, SendMessageOptions.DontRequireReceiver);

			isTouchedForStealth |= stealth;
		}

		private void DoActionSneak(bool sneak)
		{
			if(m_stealthCtrl == null || actionState != AIState.Controlled) {
				return;
			}
		}

		/// <summary>
		/// Sends the path to the marker at walk speed and resets the marker speed to its base
		/// value.
		/// </summary>
		public void DoActionGamePadClicToWalk()
		{
			if(path == null) {
				return;
			}

			if(m_stealthCtrl == null || actionState != AIState.Controlled) 
			{
				return;
			}


			speed 							= m_stealthCtrl.walkSpeed;
			GPSettings.GPTargetSpeed 		= GPSettings.GPTargetBaseSpeed;
			UpdateGamePadTargetPosition();
		}

		public void DoActionGamePadClicToRun()
		{
			if(path == null) {
				return;
			}

			if(m_stealthCtrl == null || actionState != AIState.Controlled) 
			{
				return;
			}

			speed 							= m_stealthCtrl.runSpeed;
			GPSettings.GPTargetSpeed 		= GPSettings.GPTargetBaseSpeed;
			UpdateGamePadTargetPosition();
		}
			
		/// <summary>
		/// Any stick input resets the idle timer. The marker moves on XZ by direction times speed
		/// times deltaTime, using either the eased GetLerp speed or the fixed maximum. Example: a
		/// maximum of 5, deltaTime 0.02 and full tilt move it 0.1 units per frame.
		/// </summary>
		public void DoActionMoveGamePadTarget(float[] stickPos)
		{
			if(path == null) {
				return;
			}
			if(actionState != AIState.Controlled) {
				return;
			}

			GPSettings.currentInactivityTimer 	= 0f;

			if (!GPSettings.disableSmoothTargetMove)
			{
				Vector3 newDir = RotateVectorY(new Vector3(-stickPos[0], 0, -stickPos[1]), -GetCameraAngle());
				gamePadTarget.position 			+= new Vector3(newDir.x* GPSettings.GetLerp()*Time.deltaTime, 0f  , newDir.z* GPSettings.GetLerp()*Time.deltaTime);
			}
			else
			{
				Vector3 newDir = RotateVectorY(new Vector3(-stickPos[0], 0, -stickPos[1]), -GetCameraAngle());
				gamePadTarget.position 			+= new Vector3(newDir.x* GPSettings.GPTargetMaxSpeed*Time.deltaTime, 0f  , newDir.z* GPSettings.GPTargetMaxSpeed*Time.deltaTime);
			}
		}


		/// <summary>
		/// Accumulates idle time. At the threshold, the timer is clamped there, so every later idle
		/// frame snaps the marker back onto the character and resets its easing and speed again.
		/// </summary>
		public void NoGamePadAction(float[] pos)
		{
			if(actionState != AIState.Controlled) {
				return;
			}

			if(gamePadTarget == null) 
			{
				return;
			}
            
            GPSettings.currentInactivityTimer += Time.deltaTime;
            if (GPSettings.currentInactivityTimer>=GPSettings.inactivityTimer) 
			{
                GPSettings.currentInactivityTimer		= GPSettings.inactivityTimer;
                gamePadTarget.position 					= transform.position;
                GPSettings.currentLerpTime				= 0f;
				GPSettings.GPTargetSpeed				= GPSettings.GPTargetBaseSpeed;

            }
		}

		/// <summary>
		/// Local player only. Both targets are pulled to the character before the facing changes,
		/// so they sit 0.3 ahead along the old forward direction. The focus point is then flattened
		/// through Vector2XZ before the character turns toward it.
		/// </summary>
		public void UpdateAwarness(Vector3 focusPos)
		{
            if (!isLocalPlayer) 
			{
                return;
            }
			if(this.actionState != AIState.Controlled) {
				return;
			}
            GamePadTargetToCharacter();
            TargetToCharacter();
				
			Vector3 projectedPos = new Vector2XZ(focusPos);
			transform.forward = (projectedPos - transform.position).normalized;
		}

		/// <summary>
		/// The target is placed 0.3 ahead rather than on the character, so the comparison stays
		/// true and later calls keep resetting it.
		/// </summary>
		public void TargetToCharacter()
		{
			if(TargetPosition != transform.position) {
				SyncChangeTargetPosition(transform.position + transform.forward * 0.3f);
			}
		}

		public void GamePadTargetToCharacter()
		{
			if(gamePadTarget == null) 
			{
				return;
			}

			if(gamePadTarget.position != transform.position) 
			{
				gamePadTarget.position = transform.position + transform.forward * 0.3f;
			}
		}

		protected	Camera		m_mainCamera = null;
		/// <summary>
		/// Returns 0 before HandleGameInit caches the camera and after HandleGameEnd clears it.
		/// Vector3.Angle is unsigned (0 to 180), so results run from -180 to 0.
		/// </summary>
		private float GetCameraAngle()
		{       
			if (!m_mainCamera) 
			{
				return 0.0f;
			}

			Vector3 cameraForward			= m_mainCamera.transform.forward;
			cameraForward.y = 0.0f;
			float angle = Vector3.Angle(new Vector3(0.0f,0.0f,1.0f), cameraForward) - 180.0f;


			return angle;
		}
		
		/// <summary>
		/// Rotates the XZ part in degrees and drops y. Example: (1,0,0) at 90 gives cos 0 and sin
		/// 1, so the result is (0,0,1).
		/// </summary>
		public Vector3 RotateVectorY(Vector3 v,float angle)
		{    
			float angleRadian			= Mathf.Deg2Rad * angle;
			float cosT					= (float)System.Math.Cos(angleRadian);
			float sinT					= (float)System.Math.Sin(angleRadian);
			
			float x 					= v.x*cosT - v.z*sinT;
			float y 					= v.x*sinT + v.z*cosT;
			
			return new Vector3(x,0,y);
		}

		/// <summary>
		/// A wall hit below wallClicHeight wins and ends the scan. Otherwise the last floor hit in
		/// array order is used, and RaycastAll returns hits unsorted. With no usable hit, the
		/// current target is kept. touchStay skips the click animation.
		/// </summary>
		public void UpdateTargetPositionAgainstMouse(bool touchStay)
		{
			if(!m_stealthCtrl) 
			{
				return;
			}

			RaycastHit[] wallHits		= Physics.RaycastAll(	m_stealthCtrl.MainCamera.ScreenPointToRay(Input.mousePosition),
																Mathf.Infinity, raycastMask);

			Vector3 currentPointHit 	= TargetPosition;
			foreach(var wHit in wallHits)
			{
				if(!wHit.transform) {
					continue;
				}
					
				if (wHit.transform.gameObject.layer == Layers.instance.wall) 
				{
					if (wHit.point.y < wallClicHeight) 
					{
						currentPointHit 	= wHit.point;
						break;
					}
				}
				if (wHit.transform.gameObject.layer == Layers.instance.floor) 
				{
					currentPointHit 		= wHit.point;
				}
			}

			SyncChangeTargetPosition(currentPointHit);

			if (!touchStay && clicAnim)
			{
				clicAnim.transform.position		= currentPointHit;
				clicAnim.SetTrigger("ClickMouse");
			}
		}
		
		/// <summary>
		/// In type 2 mode the marker returns to the character, and the idle timer is set to its
		/// threshold after each click.
		/// </summary>
		private void UpdateGamePadTargetPosition()
		{
			GPSettings.currentLerpTime 			= 0f;
			SyncChangeTargetPosition(gamePadTarget.position);
			if (GPSettings.isType2())
			{
				GPSettings.currentInactivityTimer = GPSettings.inactivityTimer;
                gamePadTarget.position 				   = transform.position;
			}
		}
		
		/// <summary>
		/// GPSettings is read once here. The gamepad handlers use it without null checks, so a
		/// PCGamePadSettings component must be present.
		/// </summary>
		protected override void Awake()
		{
			base.Awake();

			GameEvents.GameStarted			+= HandleGameStart;
			GameEvents.EndMissionDialog		+= HandleGameEnd;
			GameEvents.GameEnded			+= HandleGameEnd;
			GameEvents.PlayerCaught			+= HandlePlayerCaught;
			GameEvents.PlayerEscorted		+= HandlePlayerEscorted;
			GameEvents.PlayerInJail			+= HandlePlayerInJail;
			GameEvents.PlayerFlee			+= HandlePlayerFlee;
			GPSettings						= gameObject.GetComponent<PCGamePadSettings>();
		}

		/// <summary>
		/// Unsubscribes every handler added in Awake.
		/// </summary>
		protected override void OnDestroy()
		{
			GameEvents.PlayerFlee			-= HandlePlayerFlee;
			GameEvents.PlayerInJail			-= HandlePlayerInJail;
			GameEvents.PlayerEscorted		-= HandlePlayerEscorted;
			GameEvents.PlayerCaught			-= HandlePlayerCaught;
			GameEvents.EndMissionDialog		-= HandleGameEnd;
			GameEvents.GameEnded			-= HandleGameEnd;
			GameEvents.GameStarted			-= HandleGameStart;

			base.OnDestroy();
		}


		protected	Pathfinding.FunnelModifier	funnelMod			= null;
		protected	PCStealthAction				pcActions			= null;
		protected	Animator 					clicAnim			= null;
		protected	float 						timeEscorted		= 0f;
		protected	float 						timeEscortedStuck	= 0f;
		/// <summary>
		/// During escort, or always in the hacker tutorial, the funnel modifier alternates. While
		/// it is on and the feet move under 0.01 units per frame (squared 0.0001), stuck time
		/// builds up, and past the limit the funnel is switched off. While it is off, time builds
		/// up regardless of movement, and past the limit the funnel is switched back on. The hacker
		/// tutorial also nudges the character one unit forward at each switch.
		/// </summary>
		public void Update()
		{
			isStealth			= isTouchedForStealth;
			isTouchedForStealth	= false;

			if(actionState == AIState.Escorted || PlayerAccount.IsHackerTutorial()) 
			{
				if(funnelMod != null) {
//					Manage different behavior here depending on the auto-stuck or not in the model...
					if(funnelMod.enabled && (lastEscortPosition - GetFeetPosition()).sqrMagnitude < 0.0001f) {
						timeEscortedStuck += Time.deltaTime;
						timeEscorted = 0f;
						if(timeEscortedStuck > maxTimeEscortedFunnel) {
							if(PlayerAccount.IsHackerTutorial()){
								transform.position += transform.forward.normalized;
							}
							funnelMod.enabled       = false;
						}
					}
					else if(!funnelMod.enabled) {
						timeEscorted += Time.deltaTime;
						timeEscortedStuck = 0f;
						if(timeEscorted > maxTimeEscortedFunnel) {
							if(PlayerAccount.IsHackerTutorial()){
								transform.position += transform.forward.normalized;
							}
							funnelMod.enabled       = true;
						}
					}
				}

				// Refreshed every frame, so the stuck test above measures movement per frame.
				lastEscortPosition = GetFeetPosition();
			}

			// Jailed once led to the jail waypoint; escaped once back in control out of the jail.
			if(jail != null) {
				// Compares squared distances: a reach of 0.5 means under 0.25. inJail keeps the
				// trigger from firing again.
				if(actionState == AIState.Escorted && !inJail && (jail.GetWaypointPosition() - GetFeetPosition()).sqrMagnitude < jailReachedDistance * jailReachedDistance) {
					inJail = true;
					m_stealthCtrl.actions.SetPlayerTrigger(PlayerTrigger.PlayerInJail, NetworkInstanceId.Invalid);
				}
				else if(actionState == AIState.Controlled && inJail && m_stealthCtrl.actions.caught && !jail.bounds.Contains(GetFeetPosition())) {
					inJail = false;
					m_stealthCtrl.actions.SetPlayerTrigger(PlayerTrigger.PlayerEscaped, NetworkInstanceId.Invalid);
				}
			}
		}

		/// <summary>
		/// Parenting makes the marker follow the character, which type 2 mode relies on.
		/// </summary>
		public void AttachGPTargetToChar()
		{
			if(gamePadTarget == null) {
				return;
			}

			gamePadTarget.transform.parent = gameObject.transform;
		}

		public void DetachGPTargetFromChar()
		{
			if(gamePadTarget == null) {
				return;
			}

			gamePadTarget.transform.parent = null;
		}



		/// <summary>
		/// Falls back from the inspector field, to a component on this object, to the global player
		/// data, and then caches that controller's camera.
		/// </summary>
		protected override void HandleGameInit()
		{
			base.HandleGameInit();

			if(m_stealthCtrl == null) {
				m_stealthCtrl				= GetComponent<PCController> ();
				if(m_stealthCtrl == null) {
					m_stealthCtrl				= PlayerData.stealth;
				}
			}
				
			m_mainCamera				= m_stealthCtrl.MainCamera;
		}

		/// <summary>
		/// Without a path, the component disables itself. The click cursor is created unparented at
		/// the origin. A missing Floor tag returns before the marker and camera TargetMover are set
		/// up.
		/// </summary>
		private void HandleGameStart()
		{
			if(path == null) {
				enabled = false;
				return;
			}
			if(mouseCursorPrefab) {
			GameObject cursor			= Instantiate(mouseCursorPrefab);
			cursor.transform.SetParent(null);
			cursor.transform.position	= Vector3.zero;
			cursor.transform.localScale = Vector3.one;
				clicAnim				= cursor.GetComponent<Animator>();
			}

			funnelMod					= GetComponent<Pathfinding.FunnelModifier>();
			pcActions					= GetComponent<PCStealthAction> ();

			if(pcActions) {
				path.AddTargetReachedCallback(new ActorPath.TargetReachedDelegate(pcActions.OnTargetReached));
			}

			GameObject floor			= GameObject.FindGameObjectWithTag("Floor");
			if(!floor) {
				return;
			}

			floorZone					= floor.GetComponent<FloorGameZone>();

			if(gamePadTarget == null && GPSettings.gamePadTargetPrefab != null)
			{
                gamePadTarget					= (Instantiate(GPSettings.gamePadTargetPrefab.gameObject) as GameObject).transform;
                gamePadTarget.name				= "GPTargetFor_" + name;
                gamePadTarget.position			= transform.position;
                if (GPSettings.isType2())
				{
					AttachGPTargetToChar();
                }
			}

			Pathfinding.TargetMover targetMover = null;
			// Only the local player's camera TargetMover is pointed at this character's target.
			if(m_stealthCtrl && m_stealthCtrl.net && m_stealthCtrl.net.isLocalPlayer && m_stealthCtrl.MainCamera != null) {
				targetMover = m_stealthCtrl.MainCamera.GetComponent<Pathfinding.TargetMover>();
				if(targetMover != null) {
					targetMover.target			= this.Target; 
				}
			}
		}

		/// <summary>
		/// Clearing the camera makes GetCameraAngle return 0 from here on.
		/// </summary>
		private void HandleGameEnd()
		{
			if(pcActions) {
				path.RemoveTargetReachedCallback(new ActorPath.TargetReachedDelegate(pcActions.OnTargetReached));
			}
			m_mainCamera = null;
		}

		/// <summary>
		/// Hacker characters are never marked caught or escorted.
		/// </summary>
		protected void HandlePlayerCaught(PCController pcCtrl, ActorController npcCtrl)
		{
			if(pcCtrl == null || pcCtrl.actions.role == NetPlayer.PCRole.Hacker) {
				return;
			}

			SetActionState(AIState.Caught);
		}
	
		protected void HandlePlayerEscorted(PCController pcCtrl, ActorController npcCtrl)
		{

			if(pcCtrl == null || pcCtrl.actions.role == NetPlayer.PCRole.Hacker) {
				return;
			}
			
			// Stores the escorting NPC before the state change, so OnEscorted runs with it already
			// set.
			escortedBy = npcCtrl;

			SetActionState(AIState.Escorted);
		}

		protected void HandlePlayerInJail(PCController pcCtrl)
		{

			if(pcCtrl == null || pcCtrl.actions.role == NetPlayer.PCRole.Hacker) {
				return;
			}

			escortedBy = null;

			// Control returns after a delay rather than at once.
			StartCoroutine(FreePlayerControl());
		}
				
		private void HandlePlayerFlee(PCController pcCtrl, ActorController npcCtrl)
		{
			escortedBy = null;
			SetActionState(AIState.Controlled);
		}


		public void SetPlayerControlled()
		{
			escortedBy = null;
			SetActionState(AIState.Controlled);
		}

		/// <summary>
		/// Waits timeBeforeControlInJail seconds (1.5 by default) before handing control back.
		/// </summary>
		protected IEnumerator FreePlayerControl()
		{
			yield return new WaitForSeconds(timeBeforeControlInJail);
			SetActionState(AIState.Controlled);
		}









		//***********************************************************UNETWORK**********************************************************

		void UNetVersion()
		{
		}

		/// <summary>
		/// On a host with a local client, runs the hook once under a guard, then stores the value
		/// and marks sync dirty bit 1.
		/// </summary>
		public AIState NetworkactionState
		{
			get { return actionState; }
			[param: In]
			set
			{
				AIState actionState_cast = value;
				uint dirty_bit_one = 1 << 0;
				if (NetworkServer.localClientActive && !syncVarHookGuard)
				{
					syncVarHookGuard = true;
					OnChangeActionState(value);
					syncVarHookGuard = false;
				}
				SetSyncVar<AIState>(actionState_cast, ref actionState, dirty_bit_one);
			}
		}
		/// <summary>
		/// Server-side dispatcher: reads the state as an int and applies it through the command.
		/// </summary>
		static protected void InvokeCmdCmdChangeActionState(NetworkBehaviour obj, NetworkReader reader)
		{
			if (!NetworkServer.active)
			{
				Debug.LogError("Command CmdChangeActionState called on client.");
				return;
			}
			((PCStealthAI)obj).CmdChangeActionState((AIState)reader.ReadInt32());
		}

		/// <summary>
		/// On a host it runs the command directly. Otherwise it writes a message of two shorts, the
		/// command id, the network id and the state as an int.
		/// </summary>
		public void CallCmdChangeActionState(dradelin.Game.Actors.PC.PCStealthAI.AIState newState)
		{
			if (!NetworkClient.active)
			{
				Debug.LogError("Command function CmdChangeActionState called on server.");
				return;
			}

			if (isServer)
			{
				CmdChangeActionState(newState);
				return;
			}

			NetworkWriter networkWriter = new NetworkWriter();
			networkWriter.Write((short)0);
			networkWriter.Write((short)MsgType.Command);
			networkWriter.WritePackedUInt32((uint)kCmdCmdChangeActionState);
			networkWriter.Write(GetComponent<NetworkIdentity>().netId);
			
			networkWriter.Write((int)newState);

			SendCommandInternal(networkWriter, 0, "CmdChangeActionState");
		}
		static int kCmdCmdChangeActionState;
		/// <summary>
		/// Registers the command dispatcher under kCmdCmdChangeActionState.
		/// </summary>
		static PCStealthAI()
		{
			kCmdCmdChangeActionState = 547792147;
			NetworkBehaviour.RegisterCommandDelegate(typeof(PCStealthAI), kCmdCmdChangeActionState, InvokeCmdCmdChangeActionState);
			NetworkCRC.RegisterBehaviour("PCStealthAI", 0);
		}

		/// <summary>
		/// A full write sends only the state, with no dirty mask. A delta write sends the dirty
		/// mask and adds the state when bit 0 is set.
		/// </summary>
		public override bool OnSerialize (NetworkWriter writer, bool forceAll)
		{
			bool wroteSyncVar = false;
			bool wroteBase = base.OnSerialize(writer, forceAll);
			if (forceAll)
			{
				writer.Write((int)actionState);
				return true;
			}
			wroteSyncVar = false;
			if ((base.syncVarDirtyBits & 1u) != 0u)
			{
				if (!wroteSyncVar)
				{
					writer.WritePackedUInt32(base.syncVarDirtyBits);
					wroteSyncVar = true;
				}
				writer.Write((int)actionState);
			}
			if (!wroteSyncVar)
			{
				writer.WritePackedUInt32(base.syncVarDirtyBits);
			}
			return wroteSyncVar || wroteBase;
		}
		
		/// <summary>
		/// The initial state is stored without the hook. Later updates read the dirty mask and pass
		/// the state through OnChangeActionState, which stores it.
		/// </summary>
		public override void OnDeserialize (NetworkReader reader, bool initialState)
		{
			base.OnDeserialize (reader, initialState);
			if (initialState)
			{
				actionState = (AIState)reader.ReadInt32();
				return;
			}
			int num = (int)reader.ReadPackedUInt32();
			if ((num & 1) != 0)
			{
				OnChangeActionState((AIState)reader.ReadInt32());
			}
		}
	}
}
