/*
 * Central component of a player character, which other PC components query for their siblings.
 * Awake resets the control type and subscribes to game start. HandleGameLoad then resolves the
 * network, action, inventory, HUD, objective, camera and camera-control components, looking first
 * on this object and then in its children, and registers the player with PlayerData. When the game
 * starts, HandleGameStarted caches the GUI HUD and binds the input handler for local or networked
 * play. OnEnable and OnDisable show and hide the base class's HUD icons for the hacker role during
 * the listed game states.
 */
using UnityEngine;

using dradelin.Core;
using dradelin.Engine.Objects;
using dradelin.Engine.Actors;
using dradelin.Game;
using dradelin.Game.GUI;
using dradelin.Game.Utility;
using dradelin.Game.Networking;

namespace dradelin.Engine.Actors.PC
{
	//Main Player Character controller
	[AddComponentMenu("xlDev/Actors/PC/Controller")]
	public class PCController : ActorController
	{
		public enum ControlType
        {
            Keyboard,
            Joystick1,
            Joystick2,
            None
        }

        public enum PlayerId
        {
            Player1,
            Player2
        }

		/// <summary>
		/// Holds every IInventory on this object and its children, one per dimension. GetInventory
		/// searches it, and HandleGameLoad uses it to pick pcInv.
		/// </summary>
		protected IInventory[] 			pcInventories;								//Character's inventories (If has more than one)
		protected IInventory			pcInv;										//Character's inventory
        protected PCHud         		pcHud;                                      //Character's HUD
		protected PCAction   		pcActions;								//Character's actions
        protected PCNetwork             pcNet;                                      //Character's network component
        protected PCObjective           pcObjective;                                //Character's end game objective
		protected HUD					m_Hud;		

		public  CameraControl 	m_cameraControl { get; set; }

		public float 			crouchSpeed   = 1.5f;                                 //Crouch speed override
        public float 			walkSpeed     = 2.0f;								//Walk speed override
        public float 			runSpeed      = 5.0f;								//Run speed override

		public IInventory inv
		{ get { return pcInv; } }
		
		public PCHud hud
        { get { return pcHud; } }

		public PCAction actions
		{ get { return pcActions; } }

        public PCNetwork net
        { get { return pcNet; } }

        public PCObjective Objective
        { get { return pcObjective; } }
        
        public Camera MainCamera { get; protected set; }

        public Camera HudCamera { get; protected set; }

        //..........................................................................//
		public ControlType controlType { get; set; }

		public InputHandler inputHandler;

		/// <summary>
		/// Returns the first inventory whose dimension, cast to int, equals the argument exactly.
		/// No bit test is done, so passing 3 when the inventories hold 1 and 2 returns null. It
		/// also returns null until HandleGameLoad has filled the array.
		/// </summary>
		public IInventory GetInventory(int dimensionMask)
		{
			if (pcInventories == null)
			{
				return null;
			}
			foreach (IInventory inv in pcInventories)
			{
				if ((int)inv.Dimension == dimensionMask)
				{
					return inv;
				}
			}
			return null;
		}
		//..........................................................................//
		public void ChangeControls(ControlType newControlType)
        {
            // In local multiplayer, control changes are ignored unless the locally selected
            // character is a tutorial one, so each player otherwise keeps the input bound at game
            // start.
            if (PlayerData.IsLocalMultiplayer())
            {
                if(!(PlayerAccount.GetSelectedCharacterLocal() != null && PlayerAccount.GetSelectedCharacterLocal().IsTutorial()))
                    return;
            }

            // Repeating the current type does nothing, so the handler is reconfigured only on an
            // actual change.
            if (newControlType == controlType)
			{
				return;
			}
			controlType = newControlType;
			// ControlType.None is stored but has no case here, so the input handler keeps its
			// previous setting.
			switch (newControlType)
			{
				case ControlType.Keyboard:
				inputHandler.SetKeyboard();
				break;
				case ControlType.Joystick1:
				inputHandler.SetJoystick1();
				break;
				case ControlType.Joystick2:
				inputHandler.SetJoystick2();
				break;
			}
		}
		//..........................................................................//
		protected override void Awake()
        {
            base.Awake();

            // Starting at None means the first ChangeControls call with any real type passes the
            // equality check.
            controlType = ControlType.None;
            GameEvents.GameStarted += HandleGameStarted;
		}
		//..........................................................................//
		protected override void OnDestroy()
		{
            GameEvents.GameStarted -= HandleGameStarted;
            base.OnDestroy();
		}
		//..........................................................................//
		protected override void OnEnable()
		{
			base.OnEnable();

			// HUD icons are shown only while the game state is one of the five listed; in any
			// other state they are left as they are.
			bool shouldEnableHud = false;
            switch (Core.Singleton<GameStateManager>.instance.state)
            {
                case GameStateManager.EGameState.eGameInitialize:
                case GameStateManager.EGameState.eGameStart:
                case GameStateManager.EGameState.eGameEnd:
                case GameStateManager.EGameState.eGameTerminate:
                case GameStateManager.EGameState.eGameUnload:
                    shouldEnableHud = true;
                    break;
            }

            // OnEnable can run before HandleGameLoad, so the actions component is also resolved
            // here, first on this object and then in its children.
            if(!actions)
            {
				pcActions = GetComponent<PCAction>();
				if (pcActions == null)
				{
					pcActions = GetComponentInChildren<PCAction>();
				}
            }


            // Only the hacker role has its icons shown, and null entries in the list are skipped.
            if (shouldEnableHud && actions.role == NetPlayer.PCRole.Hacker)
            {
                foreach (ObjectHudIcon hudIcon in m_HudIcons)
                {
                    if (hudIcon)
                        hudIcon.Show();
                }
            }
        }
		//..........................................................................//
		protected override void OnDisable()
		{
			base.OnDisable();

			bool shouldDisableHud = false;
            // When the GameStateManager singleton reports no instance, the state is not read and
            // the icons are left untouched.
            if (Core.Singleton<GameStateManager>.instance)
            {
                switch (Core.Singleton<GameStateManager>.instance.state)
                {
                    case GameStateManager.EGameState.eGameInitialize:
                    case GameStateManager.EGameState.eGameStart:
                    case GameStateManager.EGameState.eGameEnd:
                    case GameStateManager.EGameState.eGameTerminate:
                    case GameStateManager.EGameState.eGameUnload:
                        shouldDisableHud = true;
                        break;
                }
            }

            // Actions must have been resolved before its role is read; if it was not, nothing is
            // hidden.
            if (shouldDisableHud && actions && actions.role == NetPlayer.PCRole.Hacker)
            {
                foreach (ObjectHudIcon hudIcon in m_HudIcons)
                {
                    if (hudIcon)
                        hudIcon.Hide();
                }
            }
        }
		//..........................................................................//
		protected override void HandleGameLoad()
		{
			base.HandleGameLoad();

			// Each sibling lookup below tries this object first and falls back to its children.
			pcNet = GetComponent<PCNetwork>();
			if (pcNet == null)
			{
				pcNet = GetComponentInChildren<PCNetwork>();
			}
            if (pcNet != null)
            {
                // The player is registered with PlayerData only when a network component was
                // found.
                PlayerData.RegisterPlayerId(this);
            }

            pcActions = GetComponent<PCAction>();
			if (pcActions == null)
			{
				pcActions = GetComponentInChildren<PCAction>();
			}
			
            // The loop does not stop at a match, so when several inventories share the actions'
            // dimension, the last one found becomes pcInv. This relies on pcActions having been
            // found just above.
            pcInventories = GetComponentsInChildren<IInventory>();
			if (pcInventories != null)
			{
				foreach (IInventory inv in pcInventories)
				{
					if (inv.Dimension == pcActions.dimension)
					{
						pcInv = inv;
					}
				}
			}
			// These are the fallbacks when no inventory matches the dimension: any inventory on
			// this object, then any in the children.
			if (pcInv == null)
			{
				pcInv = GetComponent<IInventory>();
			}
			if (pcInv == null)
			{
				pcInv = GetComponentInChildren<IInventory>();
			}

			pcHud = GetComponent<PCHud>();
			if (pcHud == null)
			{
				pcHud = GetComponentInChildren<PCHud>();
			}

			pcObjective = GetComponent<PCObjective>();
			if (pcObjective == null)
			{
				pcObjective = GetComponentInChildren<PCObjective>();
			}

			// Cameras are sorted by tag, and when several cameras share a tag the last one in the
			// search wins. Cameras with other tags are ignored.
			Camera[] cams = GetComponentsInChildren<Camera>();
			foreach (Camera cam in cams)
			{
				if (cam.tag == "MainCamera")
				{
					MainCamera = cam;
				}
				else if (cam.tag == "GUICamera")
				{
					HudCamera = cam;
				}
			}
			
			// Gives the camera control a back-reference to this controller.
			m_cameraControl = GetComponentInChildren<CameraControl>();
			if(m_cameraControl)
				m_cameraControl.pcCtrl = this;

		}
		//..........................................................................//
		private void HandleGameStarted()
		{
			// Caches the HUD component of the GUI manager's HUD object when both exist; otherwise
			// m_Hud keeps its previous value.
			if (Core.Singleton<GUIManager>.instance != null && Core.Singleton<GUIManager>.instance.HUD.GetComponent<HUD>() != null)
			{
				m_Hud = Core.Singleton<GUIManager>.instance.HUD.GetComponent<HUD>();
			}

			// Character must wait that the Tutorial is over for role selection etc
			if (PlayerAccount.GetSelectedCharacterLocal() != null && PlayerAccount.GetSelectedCharacterLocal().isStealthTuto && actions.role == NetPlayer.PCRole.Hacker)
			{
				// During the stealth tutorial the hacker stops here, and during the hacker
				// tutorial the stealth character does, so the waiting character has no input
				// bound.
				return;
			}
			else if (PlayerAccount.GetSelectedCharacterLocal() != null && PlayerAccount.GetSelectedCharacterLocal().isHackerTuto && actions.role == NetPlayer.PCRole.Stealth)
			{
				return;
			}

            // Falls back to an InputHandler on this object when none was assigned in the
            // inspector.
            if (!inputHandler)
            {
                inputHandler = GetComponent<InputHandler>();
            }
			if (PlayerData.IsLocalMultiplayer())
			{
                // PlayerData decides which local player this is, and each player reads its own
                // input setting from the PlayerData singleton.
                if (PlayerData.IsPlayer1(this))
                {
                    switch (Core.Singleton<PlayerData>.instance.player1Input)
                    {
                        // An unset input (None) is treated as the first joystick.
                        case PlayerData.InputType.None:
                        case PlayerData.InputType.Joystick1:
                            controlType = ControlType.Joystick1;
                            inputHandler.SetJoystick1();
                            break;
                        case PlayerData.InputType.Joystick2:
                            controlType = ControlType.Joystick2;
                            inputHandler.SetJoystick2();
                            break;
                        case PlayerData.InputType.Keyboard:
                            controlType = ControlType.Keyboard;
                            inputHandler.SetKeyboard();
                            break;
                    }
                }
                else
                {
                    switch (Core.Singleton<PlayerData>.instance.player2Input)
                    {
                        case PlayerData.InputType.None:
                        case PlayerData.InputType.Joystick1:
                            controlType = ControlType.Joystick1;
                            inputHandler.SetJoystick1();
                            break;
                        case PlayerData.InputType.Joystick2:
                            controlType = ControlType.Joystick2;
                            inputHandler.SetJoystick2();
                            break;
                        case PlayerData.InputType.Keyboard:
                            controlType = ControlType.Keyboard;
                            inputHandler.SetKeyboard();
                            break;
                    }
                }
            }
			else
			{
                //multi
                if (inputHandler)
                {
                    // Networked play always uses the first joystick. controlType is not updated
                    // here and keeps its value from Awake or from earlier calls.
                    inputHandler.SetJoystick1();
                }
           
			}
           
		}
	}
}
