/*
 * Drives the music state from gameplay events. Awake subscribes to GUI and game events. The
 * manager keeps per-dimension counts of players seen, chased and escorted, plus jail and alarm
 * counts shared by all dimensions, and plays the matching AudioTrigger when a count enters a new
 * state. Callers update a count with an Inc or Dec method and then call the matching ChangeFor
 * method, so the Inc must come first for the "count is exactly 1" checks to detect the first
 * occurrence. Game init and termination reset counts, while menu, start, mission-end and jail
 * events play their triggers directly.
 */
using GameTypes;
using dradelin.Core;
using dradelin.Game;
using dradelin.Game.GUI;

namespace dradelin.Engine.Audio
{
    using Actors.PC;
    using Pathfinding;
    using UnityEngine;

    [AddComponentMenu("xlDev/Audio/AudioManager")]
    public class AudioManager : Singleton<AudioManager>
    {
        #region ThreatCounters
        /// <summary>
        /// Threat counts for one dimension; the manager keeps two, indexed 0 and 1, matching bits
        /// 1&lt;&lt;0 and 1&lt;&lt;1 of threatDimension. The public property setters forward to the
        /// protected setters, which is what lets callers apply ++ and -- to the properties.
        /// </summary>
        public class ThreatCounters
        {
            public ThreatCounters()
            {
                ResetStates();
            }
            private int ms_SeenCount = 0;

            public int GlobalSeenCount
            {
                get
                {
                    return GetGlobalSeenCount();
                }

                set
                {
                    SetGlobalSeenCount(value);
                }
            }

            public int GetGlobalSeenCount()
            {
                return ms_SeenCount;
            }

            protected void SetGlobalSeenCount(int value)
            {
                ms_SeenCount = value;
            }

            private int ms_ChaseCount = 0;

            public int GlobalChaseCount
            {
                get
                {
                    return GetGlobalChaseCount();
                }

                set
                {
                    SetGlobalChaseCount(value);
                }
            }

            public int GetGlobalChaseCount()
            {
                return ms_ChaseCount;
            }

            protected void SetGlobalChaseCount(int value)
            {
                ms_ChaseCount = value;
            }

            private int ms_EscortCount = 0;

            public int GlobalEscortCount
            {
                get
                {
                    return GetGlobalEscortCount();
                }

                set
                {
                    SetGlobalEscortCount(value);
                }
            }

            public int GetGlobalEscortCount()
            {
                return ms_EscortCount;
            }

            protected void SetGlobalEscortCount(int value)
            {
                ms_EscortCount = value;
            }
            /// <summary>
            /// Runs from the constructor and from HandleGameInit, so each new game starts with all
            /// three counts at zero.
            /// </summary>
            public void ResetStates()
            {
                ms_SeenCount = 0;
                ms_ChaseCount = 0;
                ms_EscortCount = 0;
            }
        }
        #endregion

        /// <summary>
        /// Shared by both dimensions: while above zero, ChangeForNormal returns false whenever at
        /// least one dimension is checked.
        /// </summary>
        public int GlobalJailCount = 0;

        /// <summary>
        /// Shared alarm count, changed by HandleAlertTriggerEvent; DecAlarm clamps it at zero.
        /// </summary>
        public int GlobalAlarmCount = 0;

        /// <summary>
        /// Bitmask of dimensions whose threats drive the music; bit 1&lt;&lt;i selects
        /// threatCounters[i], and Inc/Dec calls for a dimension sharing no bit with it return
        /// early.
        /// </summary>
        [BitMask(typeof(GameTypes.GameSpaceEnum))]
        public GameSpaceEnum threatDimension;

        /// <summary>
        /// Built in Awake with exactly two entries, the size that the ChangeFor loops and the
        /// (int)dimension - 1 indexing depend on.
        /// </summary>
        protected AudioManager.ThreatCounters[] threatCounters;

        [Tooltip("Audio trigger played on Menu Start.")]
        public TriggerOnStart triggerOnMenuStart;

        [Tooltip("Audio trigger played just after the Menu Start.")]
        public TriggerOnAction triggerOnMenuAction;

        [Tooltip("Audio trigger played on Menu Stop.")]
        public TriggerOnStop triggerOnMenuStop;

        [Tooltip("Audio trigger played on Start.")]
        public TriggerOnStart triggerOnStart;

        [Tooltip("Audio trigger played just after the Start.")]
        public TriggerOnAction triggerOnAction;

        [Tooltip("Audio trigger, change the state of the music, normal state ingame.")]
        public TriggerOnDetectNormal triggerDetectNormal;

        [Tooltip("Audio trigger, change the state of the music, a player is detected or searched for.")]
        public TriggerOnDetectSeen triggerDetectSeen;

        [Tooltip("Audio trigger, change the state of the music, a player is chased, or alarm is activated.")]
        public TriggerOnDetectAlert triggerDetectAlert;

        [Tooltip("Audio trigger, change the state of the music, a player is escorted.")]
        public TriggerOnLock triggerOnCaught;

        [Tooltip("Audio trigger, change the state of the music, a player is in jail.")]
        public TriggerOnDetectJail triggerDetectJail;

        [Tooltip("Audio trigger, change the state of the music, an alarm has been raised.")]
        public TriggerOnAccessDenied triggerOnAlarm;

        [Tooltip("Audio trigger, change the state of the music, to music win.")]
        public TriggerOnSuccess triggerOnSuccess;

        [Tooltip("Audio trigger, change the state of the music, to music loose.")]
        public TriggerOnFail triggerOnFail;

        [Tooltip("Audio trigger, change the state when a game is stopped.")]
        public TriggerOnStop triggerOnStop;

        /// <summary>
        /// Index i is checked if the passed dimension overlaps threatDimension or threatDimension
        /// has bit 1&lt;&lt;i set. For example, with threatDimension = 1 and dimension = 2, index 0
        /// is checked and index 1 is skipped. The result stays true, and the normal trigger plays,
        /// only if no checked index has a seen, chase or escort count above zero and the jail and
        /// alarm counts are zero; if no index is checked it stays true.
        /// </summary>
        public bool ChangeForNormal(GameSpaceEnum dimension)
        {
            bool normalMusic = true;

            for (int i = 0; i < 2; i++)
            {
                if ((dimension & this.threatDimension) == 0 && !((this.threatDimension & (GameSpaceEnum)(1 << i)) != GameSpaceEnum.Null)) // not concerned.
                    continue;

                // Once any checked index sets the result to false, a later index cannot set it
                // back to true.
                if ((this.threatCounters[i].GlobalSeenCount > 0) ||
                    (this.GlobalAlarmCount > 0) ||
                    (this.threatCounters[i].GlobalChaseCount > 0) ||
                    (this.threatCounters[i].GlobalEscortCount > 0) ||
                    (this.GlobalJailCount > 0)
                    )
                    normalMusic = false;
                else
                    normalMusic &= true;
            }

            if (normalMusic && triggerDetectNormal != null)
                triggerDetectNormal.Play();
            return normalMusic;
        }

        public void IncSeen(GameSpaceEnum dimension)
        {
            if ((dimension & this.threatDimension) == 0) // not concerned.
                return;
            // A dimension value of 1 updates threatCounters[0] and 2 updates threatCounters[1].
            this.threatCounters[(int)dimension - 1].GlobalSeenCount++;
        }

        public void DecSeen(GameSpaceEnum dimension)
        {
            if ((dimension & this.threatDimension) == 0) // not concerned.
                return;
            this.threatCounters[(int)dimension - 1].GlobalSeenCount--;
        }

        /// <summary>
        /// Seen music starts only when a checked index has a seen count of exactly 1, the first
        /// sighting after IncSeen, and no chase or escort on that index, since those outrank it.
        /// The caller's optional trigger plays before triggerDetectSeen; a count of 2 or more plays
        /// nothing, so later sightings don't restart it.
        /// </summary>
        public bool ChangeForSeen(GameSpaceEnum dimension, AudioTrigger audioTrigger = null)
        {
            bool seenMusic = false;

            for (int i = 0; i < 2; i++)
            {
                if ((dimension & this.threatDimension) == 0 && !((this.threatDimension & (GameSpaceEnum)(1 << i)) != GameSpaceEnum.Null)) // not concerned.
                    continue;

                if (this.threatCounters[i].GlobalChaseCount > 0)
                    continue;
                if (this.threatCounters[i].GlobalEscortCount > 0)
                    continue;

                if (this.threatCounters[i].GlobalSeenCount == 1)
                    seenMusic = true;
            }

            if (seenMusic)
            {
                if (audioTrigger != null)
                    audioTrigger.Play();
                if (triggerDetectSeen != null)
                    triggerDetectSeen.Play();
            }
            return seenMusic;
        }

        public void IncChase(GameSpaceEnum dimension)
        {
            if ((dimension & this.threatDimension) == 0) // not concerned.
                return;
            this.threatCounters[(int)dimension - 1].GlobalChaseCount++;
        }

        public void DecChase(GameSpaceEnum dimension)
        {
            if ((dimension & this.threatDimension) == 0) // not concerned.
                return;
            this.threatCounters[(int)dimension - 1].GlobalChaseCount--;
        }

        /// <summary>
        /// One level above ChangeForSeen: chase music plays when a checked index's chase count is
        /// exactly 1, and only an escort on that index blocks it.
        /// </summary>
        public bool ChangeForChase(GameSpaceEnum dimension)
        {
            bool chaseMusic = false;

            for (int i = 0; i < 2; i++)
            {
                if ((dimension & this.threatDimension) == 0 && !((this.threatDimension & (GameSpaceEnum)(1 << i)) != GameSpaceEnum.Null)) // not concerned.
                    continue;

                if (this.threatCounters[i].GlobalEscortCount > 0)
                    continue;

                if (this.threatCounters[i].GlobalChaseCount == 1)
                    chaseMusic = true;
            }

            if (chaseMusic && triggerDetectAlert != null)
                triggerDetectAlert.Play();
            return true;
        }

        public void IncEscort(GameSpaceEnum dimension)
        {
            if ((dimension & this.threatDimension) == 0) // not concerned.
                return;
            this.threatCounters[(int)dimension - 1].GlobalEscortCount++;
        }

        public void DecEscort(GameSpaceEnum dimension)
        {
            if ((dimension & this.threatDimension) == 0) // not concerned.
                return;
            this.threatCounters[(int)dimension - 1].GlobalEscortCount--;
        }

        /// <summary>
        /// Escort outranks seen and chase, so only its own count matters: the trigger plays when a
        /// checked index reaches exactly 1.
        /// </summary>
        public bool ChangeForEscort(GameSpaceEnum dimension)
        {
            bool escortMusic = false;

            for (int i = 0; i < 2; i++)
            {
                if ((dimension & this.threatDimension) == 0 && !((this.threatDimension & (GameSpaceEnum)(1 << i)) != GameSpaceEnum.Null)) // not concerned.
                    continue;

                if (this.threatCounters[i].GlobalEscortCount == 1)
                    escortMusic = true;
            }

            if (escortMusic && triggerOnCaught != null)
                triggerOnCaught.Play();
            return escortMusic;
        }

        public void IncJail()
        {
            this.GlobalJailCount++;
        }
        /// <summary>
        /// Clamps at zero, so an escape with no matching jail entry leaves the count at zero.
        /// </summary>
        public void DecJail()
        {
            if (this.GlobalJailCount > 0)
                this.GlobalJailCount--;
        }

        public void IncAlarm()
        {
            this.GlobalAlarmCount++;
        }

        public void DecAlarm()
        {
            if (this.GlobalAlarmCount > 0)
                this.GlobalAlarmCount--;
        }

        /// <summary>
        /// When activated, it plays the alarm trigger if any dimension enabled in threatDimension
        /// has no chase and no seen count; here only threatDimension decides which indexes are
        /// checked. When deactivated, it falls back to ChangeForNormal over all dimensions, which
        /// restores normal music only if nothing else is active, including another alarm still
        /// counted.
        /// </summary>
        protected virtual bool ChangeForAlarm(bool activated)
        {
            bool alarmMusic = false;

            if (activated)
            {
                for (int i = 0; i < 2; i++)
                {
                    if ((this.threatDimension & (GameSpaceEnum)(1 << i)) == GameSpaceEnum.Null) // not concerned.
                        continue;

                    if (this.threatCounters[i].GlobalChaseCount <= 0 &&
                        this.threatCounters[i].GlobalSeenCount <= 0)
                        alarmMusic = true;
                }

                if (alarmMusic && triggerOnAlarm != null)
                    triggerOnAlarm.Play();
            }
            else
            {
                alarmMusic = this.ChangeForNormal(GameSpaceEnum.All);
            }
            return alarmMusic;
        }

        /// <summary>
        /// The two counter sets built here are used by every Inc, Dec and ChangeFor call.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();

            GUIEvents.MainMenu += HandleMainMenu;
            GameEvents.GameInitializing += this.HandleGameInit;
            GameEvents.GameTerminating += this.HandleGameTerm;
            GameEvents.GameStarted += this.HandleGameStart;
            GameEvents.PlayerInJail += this.HandlePlayerInJail;
            GameEvents.PlayerEscaped += this.HandlePlayerEscaped;
            GameEvents.AlertTriggerEvent += this.HandleAlertTriggerEvent;
            GameEvents.AlarmStressEvent += this.HandleAlarmStressEvent;
            GameEvents.MissionEnded += this.HandleMissionEnded;

            this.threatCounters = new ThreatCounters[2] { new ThreatCounters(), new ThreatCounters() };
        }

        /// <summary>
        /// Unhooks every handler added in Awake; otherwise the static events would keep calling
        /// into a destroyed manager.
        /// </summary>
        protected override void OnDestroy()
        {
            GameEvents.MissionEnded -= this.HandleMissionEnded;
            GameEvents.AlarmStressEvent -= this.HandleAlarmStressEvent;
            GameEvents.AlertTriggerEvent -= this.HandleAlertTriggerEvent;
            GameEvents.PlayerEscaped -= this.HandlePlayerEscaped;
            GameEvents.PlayerInJail -= this.HandlePlayerInJail;
            GameEvents.GameStarted -= this.HandleGameStart;
            GameEvents.GameTerminating -= this.HandleGameTerm;
            GameEvents.GameInitializing -= this.HandleGameInit;
            GUIEvents.MainMenu -= HandleMainMenu;
            base.OnDestroy();
        }

        /// <summary>
        /// Unity's object-to-bool test is false for unassigned or destroyed triggers, so empty
        /// inspector slots are skipped.
        /// </summary>
        void HandleMissionEnded(bool win)
        {
            if (win)
            {
                if (this.triggerOnSuccess)
                {
                    this.triggerOnSuccess.Play();
                }
            }
            else
            {
                if (this.triggerOnFail)
                {
                    this.triggerOnFail.Play();
                }
            }
        }

        /// <summary>
        /// Plays the jail trigger and leaves the alarm count unchanged.
        /// </summary>
        void HandleAlarmStressEvent()
        {
            if (this.triggerDetectJail)
            {
                this.triggerDetectJail.Play();
            }
        }

        /// <summary>
        /// The menu stop trigger fires before the menu start and menu action triggers.
        /// </summary>
        void HandleMainMenu()
        {
            if (this.triggerOnMenuStop)
            {
                this.triggerOnMenuStop.Play();
            }
            if (this.triggerOnMenuStart)
            {
                this.triggerOnMenuStart.Play();
            }
            if (this.triggerOnMenuAction)
            {
                this.triggerOnMenuAction.Play();
            }
        }

        /// <summary>
        /// Clears the shared jail and alarm counts and sets threatDimension to GameSpaceEnum.Null;
        /// the per-dimension counters are reset in HandleGameInit instead.
        /// </summary>
        void HandleGameTerm()
        {
            if (this.triggerOnStop)
            {
                this.triggerOnStop.Play();
            }

            this.GlobalJailCount = 0;
            this.GlobalAlarmCount = 0;
            this.threatDimension = GameSpaceEnum.Null;
        }

        /// <summary>
        /// Resets shared and per-dimension counts but leaves threatDimension untouched.
        /// </summary>
        void HandleGameInit()
        {
            this.GlobalJailCount = 0;
            this.GlobalAlarmCount = 0;

            this.threatCounters[0].ResetStates();
            this.threatCounters[1].ResetStates();
        }

        /// <summary>
        /// Whatever triggerOnStart holds now plays, which may be the one AudioRandomizer swapped in
        /// during game initialization.
        /// </summary>
        void HandleGameStart()
        {
            if (this.triggerOnStart)
            {
                this.triggerOnStart.Play();
            }
            if (this.triggerOnAction)
            {
                this.triggerOnAction.Play();
            }
        }

        /// <summary>
        /// A tutorial jail neither changes the count nor plays music.
        /// </summary>
        void HandlePlayerInJail(PCController player)
        {
            if (PlayerAccount.IsTutorial())
                return;

            this.IncJail();

            if (triggerDetectJail)
                triggerDetectJail.Play();
        }

        /// <summary>
        /// Normal music returns only if the jail count is now zero and no other threat or alarm
        /// remains.
        /// </summary>
        void HandlePlayerEscaped(PCController player)
        {
            this.DecJail();

            this.ChangeForNormal(GameSpaceEnum.All);
        }

        /// <summary>
        /// The alarm count changes before ChangeForAlarm runs. With two alarms raised, ending one
        /// leaves the count at 1, so ChangeForNormal keeps normal music off.
        /// </summary>
        void HandleAlertTriggerEvent(bool activated)
        {
            if (activated)
            {
                this.IncAlarm();
                this.ChangeForAlarm(activated);
            }
            else
            {
                this.DecAlarm();
                this.ChangeForAlarm(activated);
            }
        }
    }
}
