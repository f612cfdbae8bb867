/*
 * Tracks whether the stealth and hacker players are jailed, counts down a jail timer for each role
 * every frame, and ends the mission when both roles are caught or either timer runs out. HUD jail
 * icons, and the medal progress bars found under them, are registered through the write-only
 * properties, and each state change is sent to every registered icon. Callers mark a role as
 * jailed with StartStealthTimer or StartHackerTimer, Update drains that role's timer, and the
 * Uncaught methods score the whole seconds spent in jail and reset the timer. When failure is
 * detected during eGameStart, PlayerCaught passes the flags and timers to the player's actions,
 * and LocalPlayerCaught takes such values, scores jail time and raises the mission-ended and
 * game-end events. The gameOver flag stops Update's work for good once it is set.
 */
using System.Collections.Generic;
using dradelin.Core;
using dradelin.Engine.Actors.PC;
using dradelin.Game.Networking;
using dradelin.Engine.Objects;
using dradelin.Game.GUI;
using UnityEngine;
namespace dradelin.Game
{
    [AddComponentMenu("evlaVex/Managers/JailManager")]
    public class JailManager : MonoBehaviour
    {
        /// <summary>
        /// Jail length in seconds; each timer is reset to this value, and scored jail time is this
        /// value minus the remaining timer.
        /// </summary>
        public float timeBeforeGameOver = 10f;
        /// <summary>
        /// Remaining stealth jail seconds; it only counts down while m_stealthCaught is set, and it
        /// starts at 0, which is not below zero, so it cannot trigger failure before a timer is
        /// started.
        /// </summary>
        float stealthJailTimer = 0f;
        float hackerJailTimer = 0f;
        /// <summary>
        /// Each property assignment appends to both the icon list and the matching medal list, so
        /// medal bars stay paired by index with their icons.
        /// </summary>
        List<HudJailIcon> m_hudStealthJailIcon = new List<HudJailIcon>();
        List<HudJailIcon> m_hudHackerJailIcon = new List<HudJailIcon>();
        List<HudMedalProgressBar> m_hudStealthMedalIcons = new List<HudMedalProgressBar>();
        List<HudMedalProgressBar> m_hudHackerMedalIcons = new List<HudMedalProgressBar>();
        bool m_stealthCaught = false;
        bool m_hackerCaught = false;
        /// <summary>
        /// Set by Update when failure is detected or by LocalPlayerCaught; once true, Update
        /// returns at once every frame.
        /// </summary>
        bool gameOver = false;

        /// <summary>
        /// Every assignment appends rather than replaces, so assigning twice registers two icons,
        /// and nothing here removes one.
        /// </summary>
        public HudJailIcon hudStealthJailIcon
        {
            set
            {
                m_hudStealthJailIcon.Add(value);
                if (m_hudStealthJailIcon != null)
                    m_hudStealthMedalIcons.Add(value.GetComponentInChildren<HudMedalProgressBar>());
            }
        }
        public HudJailIcon hudHackerJailIcon
        {
            set
            {
                m_hudHackerJailIcon.Add(value);
                if (m_hudHackerJailIcon != null)
                    m_hudHackerMedalIcons.Add(value.GetComponentInChildren<HudMedalProgressBar>());
            }
        }

        public List<HudJailIcon> HudStealthJailIcons
        {
            get { return m_hudStealthJailIcon; }
        }

        public List<HudJailIcon> HudHackerJailIcons
        {
            get { return m_hudHackerJailIcon;  }
        }

        void Update()
        {
            if (gameOver)
                return;
            // A tutorial character gets its timers hidden every frame, and the return skips both
            // the countdown and the failure check, so jail time can never end a tutorial.
            if(PlayerAccount.GetSelectedCharacterLocal()!=null && PlayerAccount.GetSelectedCharacterLocal().IsTutorial())
            {
                if (m_hudHackerJailIcon != null)
                {
                    foreach (HudJailIcon hackerIcon in m_hudHackerJailIcon)
                    {
                        if (hackerIcon)
                            hackerIcon.HideTimer();
                    }
                }
                if (m_hudStealthJailIcon != null)
                {
                    foreach (HudJailIcon stealthIcon in m_hudStealthJailIcon)
                    {
                        if (stealthIcon)
                            stealthIcon.HideTimer();
                    }
                }

                return;
            }
            // Example: with timeBeforeGameOver 10 at 60 frames per second, each frame takes about
            // 0.0167, so the timer drops below zero about ten seconds after it was started.
            if (m_hackerCaught)
            {
                hackerJailTimer -= Time.deltaTime;
                if( m_hudHackerJailIcon != null )
                {
                    foreach (HudJailIcon hackerIcon in m_hudHackerJailIcon)
                    {
                        if(hackerIcon)
                            hackerIcon.UpdateHackerTimer(hackerJailTimer);
                    }
                }
            }
            
            if (m_stealthCaught)
            {
                stealthJailTimer -= Time.deltaTime;
                if( m_hudStealthJailIcon != null )
                {
                    foreach (HudJailIcon stealthIcon in m_hudStealthJailIcon)
                    {
                        if (stealthIcon)
                            stealthIcon.UpdateStealthTimer(stealthJailTimer);
                    }
                }
            }

            // Failure means both roles are caught at once, or either timer has gone negative; the
            // timers only go negative by counting down, since every reset sets them to
            // timeBeforeGameOver.
            if ((m_hackerCaught && m_stealthCaught) || (hackerJailTimer < 0f || stealthJailTimer < 0f))
            {
                // Outside eGameStart this returns without setting gameOver, so the condition is
                // checked again each frame until the state changes.
                if (Singleton<GameStateManager>.instance.state != GameStateManager.EGameState.eGameStart)
                    return;
                if (gameOver)
                    return;
                gameOver = true;

                PlayerCaught();
            }// check failure
        }

        void PlayerCaught()
        {
            dradelin.Game.PlayerData.player.actions.PlayerCaught(m_stealthCaught, m_hackerCaught, timeBeforeGameOver, stealthJailTimer, hackerJailTimer);
        }

        /// <summary>
        /// Overwrites the local flags and timers with the passed values so the scores below use
        /// them; example: timeBeforeGameOver 10 and stealthJailTimer -0.02 give (int)10.02, so 10
        /// jail seconds are scored for stealth.
        /// </summary>
        public void LocalPlayerCaught(bool stealthCaught, bool hackerCaught, float _timeBeforeGameOver, float _stealthJailTimer, float _hackerJailTimer)
        {
            gameOver = true;
            m_stealthCaught = stealthCaught;
            m_hackerCaught = hackerCaught;
            timeBeforeGameOver = _timeBeforeGameOver;
            stealthJailTimer = _stealthJailTimer;
            hackerJailTimer = _hackerJailTimer;
            if (m_stealthCaught)
            {
                ScoreManager.UpdateScore(ScoreManager.ScoreType.JailTime, Vector3.zero, NetPlayer.PCRole.Stealth, (int) (timeBeforeGameOver - stealthJailTimer));
            }
            if (m_hackerCaught)
            {
                ScoreManager.UpdateScore(ScoreManager.ScoreType.JailTime, Vector3.zero, NetPlayer.PCRole.Hacker, (int) (timeBeforeGameOver - hackerJailTimer));
            }

            // The mission is reported as failed before the game state is switched to eGameEnd.
            GameEvents.TriggerMissionEnded(false);
            GameEvents.TriggerChangeGameState(GameStateManager.EGameState.eGameEnd);
        }

        void Awake()
        {
            // Subscribes to the unload event here and unsubscribes in OnDestroy, so the event does
            // not keep calling a destroyed component.
            GameEvents.GameUnloading += HandleGameUnload;
        }

        protected void OnDestroy()
        {
            GameEvents.GameUnloading -= HandleGameUnload;
        }

        void HandleGameUnload()
        {
            // Removes only this component, not its GameObject; OnDestroy then runs and drops the
            // subscription.
            Destroy(this);
        }

        /// <summary>
        /// Only updates the icons and scores one alert at the player's position; the jail countdown
        /// starts separately, through StartStealthTimer.
        /// </summary>
        public void StealthCaught(Transform player)
        {
            if( m_hudStealthJailIcon != null )
            {
                foreach (HudJailIcon stealthIcon in m_hudStealthJailIcon)
                {
                    stealthIcon.StealthCaught();
                }
            }
            
            ScoreManager.UpdateScore(ScoreManager.ScoreType.AlertTriggered, player.position, NetPlayer.PCRole.Stealth, 1);
        }

        /// <summary>
        /// Calls made while the role is already caught are ignored, so the running countdown is not
        /// reset.
        /// </summary>
        public void StartStealthTimer()
        {
            if (m_stealthCaught)
                return;
            m_stealthCaught = true;
            stealthJailTimer = timeBeforeGameOver;
            
            if( m_hudStealthJailIcon != null )
            {
                foreach (HudJailIcon stealthIcon in m_hudStealthJailIcon)
                {
                    if(stealthIcon)
                        stealthIcon.StartStealthTimer();
                }
            }
        }

        /// <summary>
        /// Example: timeBeforeGameOver 10 and a timer at 7.4 score (int)2.6 = 2 seconds, while a
        /// timer at 9.5 gives 0 and scores nothing.
        /// </summary>
        public void StealthUncaught(Transform player)
        {
            if (m_stealthCaught == true)
            {
                if(((int)(timeBeforeGameOver - stealthJailTimer)) > 0)
                {
                    ScoreManager.UpdateScore(ScoreManager.ScoreType.JailTime, player.position, NetPlayer.PCRole.Stealth, (int)(timeBeforeGameOver - stealthJailTimer));
                }
            }
            
            // The flag and timer are reset even when the role was not caught, so a later
            // StartStealthTimer starts from a full timer.
            m_stealthCaught = false;
            stealthJailTimer = timeBeforeGameOver;
            
            if( m_hudStealthJailIcon != null )
            {
                foreach (HudJailIcon stealthIcon in m_hudStealthJailIcon)
                {
                    if(stealthIcon)
                        stealthIcon.StealthUncaught();
                }
            }
            
        }

        /// <summary>
        /// Like StealthCaught, this does not start the countdown; StartHackerTimer does that.
        /// </summary>
        public void HackerCaught(Transform player)
        {
            
            if( m_hudHackerJailIcon != null )
            {
                foreach (HudJailIcon hackerIcon in m_hudHackerJailIcon)
                {
                    if(hackerIcon)
                        hackerIcon.HackerCaught();
                }
            }
            
            Debug.Log("-------------HackerCaught---------------");
            ScoreManager.UpdateScore(ScoreManager.ScoreType.AlertTriggered, player.position, NetPlayer.PCRole.Hacker, 1);
        }

        /// <summary>
        /// Ignored while the hacker is already caught, so the countdown is not restarted partway
        /// through.
        /// </summary>
        public void StartHackerTimer()
        {
            if (m_hackerCaught)
                return;
            m_hackerCaught = true;
            hackerJailTimer = timeBeforeGameOver;
            
            if( m_hudHackerJailIcon != null )
            {
                foreach (HudJailIcon hackerIcon in m_hudHackerJailIcon)
                {
                    if(hackerIcon)
                        hackerIcon.StartHackerTimer();
                }
            }
        }

        public void HackerUncaught(Transform player)
        {
            // Jail time is scored only for a caught hacker, when at least one whole second has
            // passed since the timer was last set to timeBeforeGameOver.
            if (m_hackerCaught && (int)(timeBeforeGameOver - hackerJailTimer) > 0)
            {
                ScoreManager.UpdateScore(ScoreManager.ScoreType.JailTime, player.position, NetPlayer.PCRole.Hacker, (int)(timeBeforeGameOver - hackerJailTimer));
            }
            // The reset runs whether or not jail time was scored above.
            m_hackerCaught = false;
            hackerJailTimer = timeBeforeGameOver;
            
            if( m_hudHackerJailIcon != null )
            {
                foreach (HudJailIcon hackerIcon in m_hudHackerJailIcon)
                {
                    if(hackerIcon)
                        hackerIcon.HackerUncaught();
                }
            }
        }

        /// <summary>
        /// Sends the actor to every medal bar of both roles, whichever role the actor plays; null
        /// entries are skipped.
        /// </summary>
        public void SetSuspiciousState(PCController actor)
        {
            
            if (m_hudStealthMedalIcons != null)
            {
                foreach (var stealthMedalIcon in m_hudStealthMedalIcons)
                {
                    if (stealthMedalIcon)
                        stealthMedalIcon.SetSuspicious(actor);
                }
            }
            
            if (m_hudHackerMedalIcons != null)
            {
                foreach(var hackerMedalIcon in m_hudHackerMedalIcons) {
                    if (hackerMedalIcon)
                        hackerMedalIcon.SetSuspicious(actor);
                }
            }
        }

        /// <summary>
        /// Same as SetSuspiciousState, but puts every medal bar of both roles into the alert state.
        /// </summary>
        public void SetAlertState(PCController actor)
        {
            if (m_hudStealthMedalIcons != null)
            {
                foreach (var stealthMedalIcon in m_hudStealthMedalIcons)
                {
                    if (stealthMedalIcon)
                        stealthMedalIcon.SetAlert(actor);
                }
            }
            if (m_hudHackerMedalIcons != null)
            {
                foreach (var hackerMedalIcon in m_hudHackerMedalIcons) {
                    if (hackerMedalIcon)
                        hackerMedalIcon.SetAlert(actor);
                }
            }
        }

        /// <summary>
        /// Same as SetSuspiciousState, but returns every medal bar of both roles to the normal
        /// state.
        /// </summary>
        public void SetNormalState(PCController actor)
        {
            if (m_hudStealthMedalIcons != null)
            {
                foreach (var stealthMedalIcon in m_hudStealthMedalIcons)
                {
                    if (stealthMedalIcon)
                        stealthMedalIcon.SetNormalState(actor);
                }
            }
            if (m_hudHackerMedalIcons != null)
            {
                foreach (var hackerMedalIcon in m_hudHackerMedalIcons) {
                    if (hackerMedalIcon)
                        hackerMedalIcon.SetNormalState(actor);
                }
            }
        }
    }	
}
