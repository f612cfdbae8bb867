using System;
using System.Threading;
using UnityEngine;
using dradelin.Core.Curves;

namespace dradelin.Game.Actors.PC
{
	[RequireComponent(typeof(Seeker))]
	[AddComponentMenu ("evlaVex/Actors/PC/GamePad Settings")]
	public class PCGamePadSettings : MonoBehaviour {

		[Tooltip ("Type 1 : Press to go to the target.\nTpye 2 : Strategic : Move around the character\nType 3 : Direct control")]
		public GamePadType gamePadType;
		
		[Tooltip ("Disable smooth moves when moving target (Cursor or Strategic only)")]
		public bool disableSmoothTargetMove;
		[Tooltip ("Target wont get back to the character when waiting or clicking(Cursor or Strategic only)")]
		public bool disableTargetComingBack;		

		[Tooltip ("if disabled press RT to run (Direct Only)")]
		public bool autoRun;
		//how much the stick has to be tilted to perform auto-running
		[Range(0.0f, 1.0f)]public float autoRunThreshold = 0.7f;

		public float GPTargetSpeed = 1.0f;
		/// <summary>
		/// Base speed of the gamepad target movement
		/// </summary>
		public float GPTargetBaseSpeed=1.0f;
		/// <summary>
		/// Max speed of the gamepad target movement
		/// </summary>
		public float GPTargetMaxSpeed=6.0f;

		/// <summary>
		/// Method used to lerp
		/// </summary>
		public GamePadEnum gamePadMovementFunction;
		
		/// <summary>
		/// Lerp time used
		/// </summary>
		public float lerpTime=1.0f;
		/// <summary>
		/// Type of easing
		/// </summary>
		public EasingType easingType;
		
		/// <summary>
		/// Inactivity time before resetting the lerp timer
		/// </summary>
		public float inactivityTimer=1.0f;
		
		/// <summary>
		/// The Gamepad Target Prefab
		/// </summary>
		public GameObject gamePadTargetPrefab;
		/// <summary>
		/// Transform of the gamepad target
		/// </summary>
		private Transform GPTargetTransform;

		/// <summary>
		/// Mask for the playable area
		/// </summary>
		public LayerMask playAreaLayerMask = (LayerMask)(-5);
		/// <summary>
		/// Mask for the obstacle area
		/// </summary>
		public LayerMask obstacleLayerMask = (LayerMask)(-5);

		/// <summary>
		/// The current lerp time in seconds
		/// </summary>
		public float currentLerpTime;
		/// <summary>
		/// The current inactivity time in seconds
		/// </summary>
		public float currentInactivityTimer;

		/// <summary>
		///  Stealth AI of the character concerned by the GamePad Settings
		/// </summary>
		private PCStealthAI stealthAI;
		
		public void Start()
		{
			stealthAI = gameObject.GetComponent<PCStealthAI>();
		}

		/// <summary>
		/// Hide the target
		/// </summary>
		public bool hideTarget;
		/// <summary>
		/// The renderer of the gamepad target
		/// </summary>
		private MeshRenderer targetRenderer;

		public void Update()
		{
			if (GPTargetTransform == null)
			{
				// The target is found by its clone name as a direct child; until it exists the
				// rest of Update is skipped.
				GPTargetTransform = transform.Find("GPTargetFor_char_stealth(Clone)");
				if (GPTargetTransform == null)
				{
					return;
				}

				targetRenderer = GPTargetTransform.GetComponent<MeshRenderer>();
			}

			if (GPTargetTransform == null)
			{
				return;
			}

			// Renderer toggles only on a change, so hideTarget can be flipped at any time.
			if (hideTarget && targetRenderer.enabled)
			{
				targetRenderer.enabled = false;
			}
			else if (!hideTarget && !targetRenderer.enabled)
			{
				targetRenderer.enabled = true;
			}


			// Strategic mode keeps the target attached to the character; every other mode detaches
			// it, re-applied every frame.
			if (this.gamePadType == GamePadType.Strategic && GPTargetTransform!=null)
			{
				stealthAI.AttachGPTargetToChar(); 
			}else if (this.gamePadType != GamePadType.Strategic && GPTargetTransform!=null)
			{
				stealthAI.DetachGPTargetFromChar();
			}
		}

		public float GetLerp()
		{
			// Returns -1 when smoothing is disabled, so callers must treat a negative value as no
			// smoothed speed.
			if (!disableSmoothTargetMove)
			{
				//Ease In
				if (gamePadMovementFunction == GamePadEnum.EaseIn)
				{
					//Timer increment
					currentLerpTime += Time.deltaTime;
					//cap
					if(currentLerpTime > lerpTime)
					{
						currentLerpTime=lerpTime;
					}
					//lerp % calculation
					float perc = currentLerpTime / lerpTime;
					//easing
					float easePerc = Easing.EaseIn (perc, easingType);
					
					// Example: base 1, max 6, eased 0.5 gives a speed of 3.5.
					return MathHelper.Lerp (GPTargetBaseSpeed, GPTargetMaxSpeed, easePerc);
				}
				
				//Ease Out
				if (gamePadMovementFunction == GamePadEnum.EaseOut)
				{
					currentLerpTime+= Time.deltaTime;
					if(currentLerpTime > lerpTime)
					{
						currentLerpTime=lerpTime;
					}
					float perc = currentLerpTime / lerpTime;
					float easePerc = Easing.EaseOut (perc, easingType);
					
					return MathHelper.Lerp (GPTargetBaseSpeed, GPTargetMaxSpeed, easePerc);
					
				}
				
				//Ease In Out
				if (gamePadMovementFunction == GamePadEnum.EaseInOut)
				{
					currentLerpTime+= Time.deltaTime;
					
					if(currentLerpTime > lerpTime)
					{
						currentLerpTime=lerpTime;
					}
					
					float perc = currentLerpTime/lerpTime;
					float easePerc = Easing.EaseInOut (perc, easingType);
					return MathHelper.Lerp (GPTargetBaseSpeed, GPTargetMaxSpeed, easePerc);
				}
			}


			// Also reached if gamePadMovementFunction holds a value outside the three cases.
			return -1f;
		}
		
		public enum GamePadType
		{
			Cursor,
			Strategic,
			Direct
		}


		
		public enum GamePadEnum
		{
			EaseIn,
			EaseOut,
			EaseInOut
		}

		public bool isType1()
		{
			// Type 1 is Cursor, type 2 Strategic and type 3 Direct, matching the tooltip
			// numbering.
			if (gamePadType == GamePadType.Cursor)
			{
				return true;
			}
			return false;
		}

		public bool isType2 ()
		{
			if (gamePadType == GamePadType.Strategic)
			{
				return true;
			}
			return false;
		}

		public bool isType3 ()
		{
			if (gamePadType == GamePadType.Direct)
			{
				return true;
			}
			return false;
		}
	}

}
