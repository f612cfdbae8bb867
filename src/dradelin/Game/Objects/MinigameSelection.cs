/*
 * Per-object networked minigame settings and status. The inspector sets type, difficulty (fixed or
 * random) and duration, and three synced fields (progress, success, completed) drive door and IDS
 * animations found among child objects. Hooks run on clients when OnDeserialize applies an update,
 * and on a host through the Network setters guarded by syncVarHookGuard. Dirty bits are 1 for
 * progress, 2 for success and 4 for completed. Game events record whether the player is jailed and
 * when to look up the animation components.
 */
using UnityEngine;
using UnityEngine.Networking;

using dradelin.Engine;
using dradelin.Engine.Actors.PC;
using dradelin.Engine.Objects;
using dradelin.Core;

using dradelin.Game.Utility;
using dradelin.Game.Networking;


namespace dradelin.Game.Objects
{
	[AddComponentMenu("evlaVex/Objects/MinigameSelection")]
	public class MinigameSelection : Engine.Networking.NetBehaviour
	{
		/// <summary>
		/// Values run 1 to 5 with no gaps; Start's random pick depends on that.
		/// </summary>
		public enum MinigameDifficulty
		{
            VeryEasy     = 1,
			Easy         = 2,
			Normal       = 3,
			Hard         = 4,
            VeryHard     = 5,
		};

        public enum MinigameType
        {
            InputCombo = 0,
            InputSpam = 1,
            CoopDoor = 2,
            CoopAlarm = 3,
        }

        [SyncVar(hook = "OnChangeProgressValue")]
        public float progress = 0f;
        [SyncVar]
        public bool minigameSuccess = false;
        [SyncVar(hook = "OnMinigameCompleted")]
        public bool minigameCompleted = false;

		public bool minigameRunning { get; set; }
		public bool minigameLeft { get; set; }
		public bool playerFree { get; set; }
		public Trigger trigger { get; set; }
		public Minigame minigame { get; set; }

        public MinigameType minigameType = MinigameType.InputCombo;
		public bool useRandomDifficulty = false;
		public MinigameDifficulty minigameDifficulty = MinigameDifficulty.Easy;
		public float minigameDuration = 0.0f;
        public bool syncMinigame;

        DoorJailAnimation doorAnim;
        IDSAnimation idsAnim;

        /// <summary>
        /// If the incoming value differs, it is stored through Networkprogress so the dirty bit is
        /// set. Missing animation components are looked up. For InputSpam, progress maps to a door
        /// step: 0.0 gives 0, 0.2 gives 1, 0.5 gives 2 and 0.8 gives 3.
        /// </summary>
        void OnChangeProgressValue(float value)
        {
            if (this.progress != value)
                this.Networkprogress = value;

            if (!doorAnim)
                doorAnim = GetComponentInChildren<DoorJailAnimation>();

            if (!idsAnim)
                idsAnim = GetComponentInChildren<IDSAnimation>();

            if (minigameType == MinigameType.InputSpam)
            {
                if (doorAnim)
                {
                    doorAnim.OnMinigameInput();

                    if (progress <= 0.01f)
                    {
                        doorAnim.AnimSteps(0);
                    }
                    else if (progress > 0.01f && progress < 0.3f)
                    {
                        doorAnim.AnimSteps(1);
                    }
                    else if (progress > 0.30f && progress < 0.66f)
                    {
                        doorAnim.AnimSteps(2);
                    }
                    else
                    {
                        doorAnim.AnimSteps(3);
                    }
                }

                if (idsAnim)
                {
                    idsAnim.OnMinigameInput();
                    idsAnim.SetValue(value);
                }
            }
        }

        /// <summary>
        /// Stores a differing value through NetworkminigameCompleted. Completion with a door
        /// animation plays its end; otherwise the door and IDS start animations play.
        /// </summary>
        void OnMinigameCompleted(bool value)
        {
            if (this.minigameCompleted != value)
                this.NetworkminigameCompleted = value;

            if (minigameCompleted && doorAnim)
            {
                doorAnim.OnMinigameEnd();
            }
            else
            {
                if (doorAnim)
                {
                    doorAnim.OnMinigameStart();
                    doorAnim.OnMinigameStart();
                }

                if (idsAnim)
                    idsAnim.OnMinigameStart();

            }
        }

		protected override void Start ()
		{
			base.Start ();

			if (this.useRandomDifficulty)
			{
                // Enum.GetNames gives 5, and int Random.Range excludes its maximum, so Range(1, 6)
                // yields 1 through 5.
                minigameDifficulty = (MinigameDifficulty)(UnityEngine.Random.Range(1, System.Enum.GetNames(typeof(MinigameDifficulty)).Length + 1));
			}

			this.playerFree = true;
			this.minigameSuccess = false;
			// A new object starts as completed, so nothing counts as running until a minigame
			// begins.
			this.minigameCompleted = true;
			this.minigameRunning = false;
		}

		void Awake()
		{
			// These subscriptions are removed in OnDestroy.
			GameEvents.GameStarted += HandleGameStarted;
			GameEvents.PlayerInJail += HandlePlayerInJail;
			GameEvents.PlayerEscaped += HandlePlayerEscaped;
			this.minigameLeft = false;
		}

		protected virtual void OnDestroy()
		{
			GameEvents.GameStarted -= HandleGameStarted;
			GameEvents.PlayerInJail -= HandlePlayerInJail;
			GameEvents.PlayerEscaped -= HandlePlayerEscaped;
		}

		void HandleGameStarted ()
		{
            doorAnim = GetComponentInChildren<DoorJailAnimation>();
            idsAnim = GetComponentInChildren<IDSAnimation>();
		}

		void HandlePlayerInJail (dradelin.Engine.Actors.PC.PCController player)
		{
			this.playerFree = false;
		}

		void HandlePlayerEscaped (dradelin.Engine.Actors.PC.PCController player)
		{
			this.playerFree = true;
		}

		public void OnMinigameEnd()
		{
			// Plain field writes: they call neither SetSyncVar nor the hooks.
			this.minigameSuccess = false;
			this.minigameCompleted = true;
		}

		public void SetModifier(float modifier)
		{
			if (this.minigame)
			{
				this.minigame.SetModifier(modifier);
			}
		}

		public void StopMinigame()
		{
			// The running minigame is flagged both completed and failed, which ends it as a
			// failure.
			if (this.minigame)
			{
				this.minigame.minigameCompleted = true;
				this.minigame.minigameFailed = true;
			}
		}

		public float Networkprogress
		{
			get { return progress; }
			[param: System.Runtime.InteropServices.In]
			set
			{
				// On a host the hook runs once, guarded so it cannot re-enter; SetSyncVar then
				// stores the value and raises bit 1.
				if (NetworkServer.localClientActive && !syncVarHookGuard)
				{
					syncVarHookGuard = true;
					OnChangeProgressValue(value);
					syncVarHookGuard = false;
				}
				SetSyncVar(value, ref progress, 1u);
			}
		}

		public bool NetworkminigameSuccess
		{
			get { return minigameSuccess; }
			[param: System.Runtime.InteropServices.In]
			set { SetSyncVar(value, ref minigameSuccess, 2u); }
		}

		public bool NetworkminigameCompleted
		{
			get { return minigameCompleted; }
			[param: System.Runtime.InteropServices.In]
			set
			{
				if (NetworkServer.localClientActive && !syncVarHookGuard)
				{
					syncVarHookGuard = true;
					OnMinigameCompleted(value);
					syncVarHookGuard = false;
				}
				SetSyncVar(value, ref minigameCompleted, 4u);
			}
		}

		/// <summary>
		/// A full update writes all three values in field order. A delta writes the mask once, then
		/// each dirty field in bit order. OnDeserialize must read in exactly this order.
		/// </summary>
		public override bool OnSerialize(NetworkWriter writer, bool forceAll)
		{
			bool wroteBase = base.OnSerialize(writer, forceAll);
			if (forceAll)
			{
				writer.Write(progress);
				writer.Write(minigameSuccess);
				writer.Write(minigameCompleted);
				return true;
			}
			bool wroteSyncVar = false;
			if ((base.syncVarDirtyBits & 1u) != 0u)
			{
				if (!wroteSyncVar)
				{
					writer.WritePackedUInt32(base.syncVarDirtyBits);
					wroteSyncVar = true;
				}
				writer.Write(progress);
			}
			if ((base.syncVarDirtyBits & 2u) != 0u)
			{
				if (!wroteSyncVar)
				{
					writer.WritePackedUInt32(base.syncVarDirtyBits);
					wroteSyncVar = true;
				}
				writer.Write(minigameSuccess);
			}
			if ((base.syncVarDirtyBits & 4u) != 0u)
			{
				if (!wroteSyncVar)
				{
					writer.WritePackedUInt32(base.syncVarDirtyBits);
					wroteSyncVar = true;
				}
				writer.Write(minigameCompleted);
			}
			if (!wroteSyncVar)
			{
				writer.WritePackedUInt32(base.syncVarDirtyBits);
			}
			return wroteSyncVar || wroteBase;
		}

		/// <summary>
		/// Deltas for progress and completed go through their hooks, so client animations play;
		/// success is assigned directly.
		/// </summary>
		public override void OnDeserialize(NetworkReader reader, bool initialState)
		{
			base.OnDeserialize(reader, initialState);
			if (initialState)
			{
				progress = reader.ReadSingle();
				minigameSuccess = reader.ReadBoolean();
				minigameCompleted = reader.ReadBoolean();
				return;
			}
			int num = (int)reader.ReadPackedUInt32();
			if ((num & 1) != 0)
			{
				OnChangeProgressValue(reader.ReadSingle());
			}
			if ((num & 2) != 0)
			{
				minigameSuccess = reader.ReadBoolean();
			}
			if ((num & 4) != 0)
			{
				OnMinigameCompleted(reader.ReadBoolean());
			}
		}
	}
}
