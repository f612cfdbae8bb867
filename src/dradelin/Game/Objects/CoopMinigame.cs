/*
 * Holds the shared lifecycle of a two-role co-op puzzle: two interaction slots indexed by role, a
 * running flag, a seed, and success and failure flags. Subclasses override
 * InitCoopGameInteractions, which runs on GameInitializing, to fill the slots with their own
 * types. InitMinigame seeds Random and resets the slots, while PlayerJoin and PlayerLeft flip
 * ready and left. The success and failure coroutines stop the run, wait timeBeforeEnd and raise
 * the matching flag; failure clears both flags again one frame later.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

using dradelin.Core;
using dradelin.Engine.Actors.PC;
using dradelin.Engine.Networking;
using dradelin.Game.GUI;
using dradelin.Game.Networking;
using dradelin.Game.ExternalFiles;

namespace dradelin.Game.Objects
{
    [AddComponentMenu("xlDev/Objects/CoopMinigame")]
    public class CoopMinigame : NetBehaviour
    {
        #region CoopGameInteraction
        [System.Serializable]
        public class CoopGameInteraction
        {
            /// <summary>
            /// ready is true between PlayerJoin and PlayerLeft; left is true after PlayerLeft until
            /// the next join or InitMinigame.
            /// </summary>
            [UnityEngine.SerializeField]
            public bool ready;

            [UnityEngine.SerializeField]
            public bool left;

            public CoopGameInteraction()
            {
                ready = false;
                left = false;
            }
        }
        #endregion

        #region Definitions
        public enum MinigameType
        {
            CoopDoor,
            CoopAlarm,
        }

        public enum MinigameInput
        {
            Up,
            Down,
            Left,
            Right,
            X,
            B
        }
        #endregion

        #region CoopMinigameVar
        public MinigameType             minigameType;
        public float                    timeBeforeEnd;

        protected bool                  m_minigameRunnning = false;
        /// <summary>
        /// Fixed at two slots, role 0 and role 1; they stay null until GameInitializing fires.
        /// </summary>
        protected CoopGameInteraction[] interactions = new CoopGameInteraction[2];
        /// <summary>
        /// -1 means no seed has been applied, and InitSeed ignores -1.
        /// </summary>
        protected int                   m_seed = -1;

        protected string instruction = "COOP DOOR INSTRUCTION";

        public bool minigameCompleted
        {
            get;
            set;
        }

        public bool minigameFailed
        {
            get;
            set;
        }

        public bool minigameSuccess
        {
            get;
            set;
        }

        public bool minigameRunning
        {
            get { return m_minigameRunnning; }
            set { m_minigameRunnning = value; }
        }
        #endregion

        #region CoopMinigameFunction
        protected virtual void Awake()
        {
            GameEvents.GameInitializing += HandleGameInit;

            instruction = ExternalFilesManager.FindTextFromTagInFile("IngameActions", "IG_INSTRUCTION_COOPDOOR");
        }

        protected virtual void OnDestroy()
        {
            GameEvents.GameInitializing -= HandleGameInit;
        }

        private void HandleGameInit()
        {
            InitCoopGameInteractions();
        }

        public virtual string GetMinigameInstruction()
        {
            return instruction;
        }

        public virtual void PlayerJoin(int role)
        {
            GetCoopGameInteraction(role).left = false;
            GetCoopGameInteraction(role).ready = true;
        }

        public virtual void PlayerLeft(int role)
        {
            GetCoopGameInteraction(role).ready = false;
            GetCoopGameInteraction(role).left = true;
        }

        protected virtual void InitCoopGameInteractions()
        {
            for(int roleIdx = 0; roleIdx < 2; roleIdx++)
            {
                interactions[roleIdx] = new CoopGameInteraction();
            }
        }

        public CoopGameInteraction GetCoopGameInteraction(int role)
        {
            // Returns null instead of throwing for a role outside the array.
            if (role < 0 || role >= interactions.Length)
                return null;
            return interactions[role];
        }

        protected virtual void InitSeed(int value)
        {
            if (value != -1)
            {
                UnityEngine.Random.seed = value;
                m_seed = value;
            }
        }

        /// <summary>
        /// Clears the result flags even when it then returns because a run is active.
        /// </summary>
        public virtual void InitMinigame(int minigameDifficulty, int seed = -1)
        {
            minigameSuccess = false;
            minigameFailed = false;

            if (m_minigameRunnning)
                return;

            InitSeed(seed);

            int nbRole = 2;
            for(int roleIdx = 0; roleIdx < nbRole; roleIdx++)
            {
                CoopGameInteraction currentInteraction = GetCoopGameInteraction(roleIdx);
                currentInteraction.ready = false;
                currentInteraction.left = false;
            }

            m_minigameRunnning = true;
        }

        public virtual void StartMinigame()
        {

        }

		/// <summary>
		/// The running flag drops at once, before the timeBeforeEnd wait, while the success flag is
		/// set only after it.
		/// </summary>
		public virtual IEnumerator OnMinigameSuccess()
		{
			m_minigameRunnning = false;

			yield return new WaitForSeconds(timeBeforeEnd);

			minigameSuccess = true;
			minigameFailed = false;

			yield return null;
		}

		public virtual IEnumerator OnMinigameFail()
		{
			m_minigameRunnning = false;

            // With timeBeforeEnd at zero or below, the flags are set without yielding first.
            if(timeBeforeEnd > 0.0f)
                yield return new WaitForSeconds(timeBeforeEnd);

			minigameSuccess = false;
			minigameFailed = true;

			StartCoroutine(ReinitCR());

			yield return null;
		}

		//Reinit minigameSuccess and minigameFailed status after a few time to be sure every one get it
		private IEnumerator ReinitCR()
		{
			yield return null;

			m_minigameRunnning = false;

			minigameSuccess = false;
			minigameFailed = false;
		}
        #endregion
    }
}
