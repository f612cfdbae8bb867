/*
 * Runs a two-player alarm puzzle in which each role moves a selector over its own set of lines,
 * and both must confirm the right line together. InitMinigame picks each role's line count from
 * difficulty and skill, plus a random target line. PlayerJoin and PlayerLeft mark a role in or out
 * and refresh both HUDs. Update polls every local Stealth or Hacker player each frame and passes
 * edge-triggered moves and confirm or cancel presses to that player's MinigameHandler. HandleInput
 * applies an input to a role's state and mirrors it to the partner's HUD; on confirm,
 * CheckMinigameEnd judges both roles once both have confirmed. The two CoopAlarmInteraction slots,
 * indexed by role 0 and 1, are the shared state all of these read and write.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

using dradelin.Core;
using dradelin.Engine.Networking;
using dradelin.Engine.Actors.PC;
using dradelin.Game.Networking;
using dradelin.Game.GUI;
using dradelin.Game.ExternalFiles;
using dradelin.Game.Inputs;
using dradelin.Game.Utility;

namespace dradelin.Game.Objects
{
    /// <summary>
    /// Alarm variant of the co-op puzzle; it fills the base interaction slots with
    /// CoopAlarmInteraction so that per-role accesses can cast them to that type.
    /// </summary>
    [AddComponentMenu("xlDev/Objects/CoopAlarm")]
    public class CoopAlarm : CoopMinigame
    {
        #region CoopAlarmInformation
        /// <summary>
        /// Per-role state of the alarm puzzle, one instance for role 0 and one for role 1; the
        /// ready and left flags come from the base class.
        /// </summary>
        [System.Serializable]
        public class CoopAlarmInteraction : CoopMinigame.CoopGameInteraction
        {
            /// <summary>
            /// Set by InitMinigame from this role's controller; PlayerJoin reads its m_pcCtrl when
            /// a HUD is bound, so InitMinigame has to run before a join.
            /// </summary>
            [System.NonSerialized]
            public MinigameHandler minigameHandler;   // mono-spécifique, handler du minigame de l'objet

            /// <summary>
            /// Index of the line this role points at, kept in 0..lineNumber-1 by SelectNext and
            /// SelectPrevious and reset to 0 by InitMinigame, PlayerJoin and PlayerLeft.
            /// </summary>
            [UnityEngine.SerializeField]
            public int selection;                     // Selection de l'utilisateur

            [UnityEngine.SerializeField]
            public int lineNumber = 4;                // Nombre de lignes disponible pour ce joueur

            /// <summary>
            /// Set by the confirm input and cleared by Up or Down moves, by cancel, by PlayerLeft
            /// and by InitMinigame; CheckMinigameEnd only judges once both roles have it set.
            /// </summary>
            [UnityEngine.SerializeField]
            public bool validation;                   // Le joueur à validé une fois pour la correction

            /// <summary>
            /// Target line drawn by InitMinigame in 0..lineNumber-1; the puzzle succeeds only when
            /// each role's selection equals its own target.
            /// </summary>
            [UnityEngine.SerializeField]
            public int valueToFind = 4;               // position à trouver pour la ligne

            /* HUD */
            [System.NonSerialized]
            public HudCoopAlarmV2 hud;                // HUD propre au minigame CoopAlarm

            /// <summary>
            /// valueToFind is not reset here and keeps its field initializer until InitMinigame
            /// draws it.
            /// </summary>
            public CoopAlarmInteraction():base()
            {
                minigameHandler = null;
                selection = 0;
                lineNumber = 4;
                validation = false;
                hud = null;
            }
        }
        #endregion

        #region CoopAlarmVar
        /// <summary>
        /// Direction values below are only ever +1, -1 or 0, so this threshold just separates a
        /// press from no press.
        /// </summary>
        private const float joystickSensibilityThreshold = 0.5f;
        public UnityEngine.LineRenderer[] lines;
        /// <summary>
        /// Per-role latches: a move is sent only when the previous polled frame had no direction,
        /// and a latch clears on any frame with no direction press, so the two roles never block
        /// each other.
        /// </summary>
        private bool axisWasUsedP1 = false;
        private bool axisWasUsedP2 = false;
        /// <summary>
        /// Line counts per difficulty, chosen by SetLineNumber; with the skill upgrade each
        /// difficulty uses the count of the level below it.
        /// </summary>
        public int veryEasyLineNumber = 3;
        public int EasyLineNumber = 3;
        public int normalLineNumber = 4;
        public int hardLineNumber = 5;
        public int veryHardLineNumber = 6;
        #endregion

        #region CoopAlarmFunctionEvent
        /// <summary>
        /// base.Awake runs first because it assigns the door instruction text, which the assignment
        /// below overwrites; the base also subscribes HandleGameInit, which builds the alarm slots.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            GameEvents.GameStarted += HandleGameStarted;
            GameEvents.AlertTriggerEvent += HandleAlertTrigger;

            instruction = ExternalFilesManager.FindTextFromTagInFile("IngameActions", "IG_INSTRUCTION_COOPALARM");
        }

        /// <summary>
        /// Removes the same handlers Awake added, so the static events no longer call into a
        /// destroyed component.
        /// </summary>
        protected override void OnDestroy()
        {
            GameEvents.AlertTriggerEvent -= HandleAlertTrigger;
            GameEvents.GameStarted -= HandleGameStarted;
            base.OnDestroy();
        }

        /// <summary>
        /// Called on GameInitializing through the base class; filling the slots with
        /// CoopAlarmInteraction lets GetCoopAlarmInteraction cast them, since a plain base slot
        /// would make that cast throw InvalidCastException.
        /// </summary>
        protected override void InitCoopGameInteractions()
        {
            for (int roleIdx = 0; roleIdx < 2; roleIdx++)
            {
                interactions[roleIdx] = new CoopAlarmInteraction();
            }
        }

        /// <summary>
        /// Returns null for a role outside 0 and 1, because the base lookup returns null there and
        /// casting null yields null.
        /// </summary>
        protected CoopAlarmInteraction GetCoopAlarmInteraction(int role)
        {
            return (CoopAlarmInteraction)GetCoopGameInteraction(role);
        }

        /// <summary>
        /// An alert turning off (activated false) fails the puzzle; OnMinigameFail exits at once
        /// when no puzzle is running, so this has no effect between games.
        /// </summary>
        private void HandleAlertTrigger(bool activated)
        {
            if (!activated)
            {
                StartCoroutine(OnMinigameFail());
            }
        }

        /// <summary>
        /// Binds each role's slot to the HudCoopAlarmV2 under its player's HUD parent. The true
        /// argument includes inactive children, so a currently hidden HUD is still found. Players
        /// whose role is neither Stealth nor Hacker get no binding.
        /// </summary>
        private void HandleGameStarted()
        {
            // On récupère les deux hud des joueurs pour le montrer ou le cacher
            if (Singleton<GUIManager>.instance && Singleton<GUIManager>.instance.HUD)
            {
                HUD hud = Singleton<GUIManager>.instance.HUD.GetComponent<HUD>();
                if (hud == null)
                {
                    return;
                }

                int localPlayerCount = PlayerData.GetLocalPlayerCount();
                for (int i = 0; i < localPlayerCount; i++)
                {
                    PCController pcCtrl = PlayerData.GetPlayerControllerById((PCController.PlayerId)i);
                    {
                        if (pcCtrl == null || pcCtrl.actions == null) continue;

                        if (pcCtrl.actions.role != NetPlayer.PCRole.Stealth && pcCtrl.actions.role != NetPlayer.PCRole.Hacker)
                            continue;

                        // The role enum value is used directly as the slot index, 0 or 1.
                        int role = (int)pcCtrl.actions.role;

                        if (PlayerData.IsPlayer1(pcCtrl) && hud.HudPlayer1Parent != null)
                            GetCoopAlarmInteraction(role).hud = hud.HudPlayer1Parent.GetComponentInChildren<HudCoopAlarmV2>(true);
                        else if (hud.HudPlayer2Parent != null)
                            GetCoopAlarmInteraction(role).hud = hud.HudPlayer2Parent.GetComponentInChildren<HudCoopAlarmV2>(true);
                    }
                }
            }
        }

        /// <summary>
        /// Runs only while a puzzle is running and player 1 exists. For each local Stealth or
        /// Hacker player that has joined and has a handler, it handles cancel first, then refreshes
        /// the HUD, then turns this frame's direction presses into at most one move, then checks
        /// confirm.
        /// </summary>
        private void Update()
        {
            if (!m_minigameRunnning || PlayerData.GetPlayer1() == null)
                return;

            string buttonCtrl = string.Empty;

            // Testé si le player1 (pilent) à une action à faire pour sont mini game ... il faut tester son joystick directionnel
            int localPlayerCount = PlayerData.GetLocalPlayerCount();
            for (int i = 0; i < localPlayerCount; i++)
            {
                PCController pcCurrentCtl = PlayerData.GetPlayerControllerById((PCController.PlayerId)i);
                {
                    if (pcCurrentCtl == null || pcCurrentCtl.actions == null) continue;

                    if (pcCurrentCtl.actions.role != NetPlayer.PCRole.Stealth && pcCurrentCtl.actions.role != NetPlayer.PCRole.Hacker)
                        continue;

                    int role = (int)pcCurrentCtl.actions.role;
                    // Roles are 0 and 1, so 1 - role is the partner's slot.
                    int otherRole = 1 - role;

                    InputHandler inputHandler = pcCurrentCtl.inputHandler;
                    if (inputHandler == null)
                        continue;

                    CoopAlarmInteraction currentInteraction = GetCoopAlarmInteraction(role);
                    CoopAlarmInteraction otherInteraction = GetCoopAlarmInteraction(otherRole);

                    // Only a role that PlayerJoin marked ready is polled; PlayerLeft clears that
                    // flag again.
                    if (!currentInteraction.ready)// Smth goes wrong, no coInteraction actived
                        continue;

                    if (currentInteraction.minigameHandler == null)
                        continue;

                    buttonCtrl = inputHandler.cancel;
                    // Cancel is sent alone: the continue skips the HUD refresh, moves and confirm
                    // for this player in this frame.
                    if (!string.IsNullOrEmpty(buttonCtrl) && Singleton<InputInterface>.instance.GetButtonDown(buttonCtrl))
                    {
                        currentInteraction.minigameHandler.CoopInput(MinigameType.CoopAlarm, MinigameInput.B);
                        continue;
                    }

                    // HUD 
                    if (currentInteraction.hud)
                    {
                        // The HUD is redrawn before this frame's moves are applied, so it shows
                        // the selections as they stood after the previous frame.
                        currentInteraction.hud.UpdateCutLine(currentInteraction.validation, otherInteraction.validation, currentInteraction.selection, otherInteraction.selection);
                        currentInteraction.hud.UpdateSelectors(currentInteraction.selection, otherInteraction.selection);
                    }

                    // TEST STATUT JOYSTICK
                    float joystickVerticalP1 = 0.0f;
                    // Each direction has two bindings. Down is read after Up, so it wins if both
                    // are pressed in the same frame; Left likewise wins over Right. Where a pad
                    // gives both directions one axis name, its sign decides.
                    buttonCtrl = inputHandler.MinigameUp;
                    if (!string.IsNullOrEmpty(buttonCtrl) && Singleton<InputInterface>.instance.GetButtonDown(buttonCtrl))
                        joystickVerticalP1 = 1.0f;
                    buttonCtrl = inputHandler.MinigameUp2;
                    if (!string.IsNullOrEmpty(buttonCtrl) && Singleton<InputInterface>.instance.GetButtonDown(buttonCtrl))
                        joystickVerticalP1 = 1.0f;

                    buttonCtrl = inputHandler.MinigameDown;
                    if (!string.IsNullOrEmpty(buttonCtrl) && Singleton<InputInterface>.instance.GetButtonDown(buttonCtrl))
                        joystickVerticalP1 = buttonCtrl == inputHandler.MinigameUp ? Mathf.Sign(Singleton<InputInterface>.instance.GetAxisRaw(buttonCtrl)) : -1.0f;
                    buttonCtrl = inputHandler.MinigameDown2;
                    if (!string.IsNullOrEmpty(buttonCtrl) && Singleton<InputInterface>.instance.GetButtonDown(buttonCtrl))
                        joystickVerticalP1 = -1.0f;

                    float joystickHorizontalP1 = 0.0f;
                    buttonCtrl = inputHandler.MinigameRight;
                    if (!string.IsNullOrEmpty(buttonCtrl) && Singleton<InputInterface>.instance.GetButtonDown(buttonCtrl))
                        joystickHorizontalP1 = 1.0f;
                    buttonCtrl = inputHandler.MinigameRight2;
                    if (!string.IsNullOrEmpty(buttonCtrl) && Singleton<InputInterface>.instance.GetButtonDown(buttonCtrl))
                        joystickHorizontalP1 = 1.0f;

                    buttonCtrl = inputHandler.MinigameLeft;
                    if (!string.IsNullOrEmpty(buttonCtrl) && Singleton<InputInterface>.instance.GetButtonDown(buttonCtrl))
                        joystickHorizontalP1 = buttonCtrl == inputHandler.MinigameRight ? Mathf.Sign(Singleton<InputInterface>.instance.GetAxisRaw(buttonCtrl)) : -1.0f;
                    buttonCtrl = inputHandler.MinigameLeft2;
                    if (!string.IsNullOrEmpty(buttonCtrl) && Singleton<InputInterface>.instance.GetButtonDown(buttonCtrl))
                        joystickHorizontalP1 = -1.0f;

                    // Player 1
                    if (role == 0)
                    {
                        // Vertical is tested before horizontal, so if both axes were pressed in
                        // one frame only the vertical move is sent. Up and Down also drop this
                        // role's confirmation, while Left and Right only ping and keep it.
                        if (joystickVerticalP1 > joystickSensibilityThreshold)
                        {
                            if (!axisWasUsedP1)
                            {
                                currentInteraction.minigameHandler.CoopInput(MinigameType.CoopAlarm, MinigameInput.Up);
                                currentInteraction.validation = false;
                            }
                            axisWasUsedP1 = true;
                        }
                        else if (joystickVerticalP1 < -joystickSensibilityThreshold)
                        {
                            if (!axisWasUsedP1)
                            {
                                currentInteraction.minigameHandler.CoopInput(MinigameType.CoopAlarm, MinigameInput.Down);
                                currentInteraction.validation = false;
                            }
                            axisWasUsedP1 = true;
                        }
                        else if (joystickHorizontalP1 > joystickSensibilityThreshold)
                        {
                            if (!axisWasUsedP1)
                            {
                                currentInteraction.minigameHandler.CoopInput(MinigameType.CoopAlarm, MinigameInput.Right);
                            }
                            axisWasUsedP1 = true;
                        }
                        else if (joystickHorizontalP1 < -joystickSensibilityThreshold)
                        {
                            if (!axisWasUsedP1)
                            {
                                currentInteraction.minigameHandler.CoopInput(MinigameType.CoopAlarm, MinigameInput.Left);
                            }
                            axisWasUsedP1 = true;
                        }
                        else
                        {
                            axisWasUsedP1 = false;
                        }
                    }

                    // Player 2
                    else if (role == 1)
                    {
                        // Same logic as the role 0 branch, but with the role 1 latch, so two
                        // players on one machine keep separate edge detection.
                        if (joystickVerticalP1 > joystickSensibilityThreshold)
                        {
                            if (!axisWasUsedP2)
                            {
                                currentInteraction.minigameHandler.CoopInput(MinigameType.CoopAlarm, MinigameInput.Up);
                                currentInteraction.validation = false;
                            }
                            axisWasUsedP2 = true;
                        }
                        else if (joystickVerticalP1 < -joystickSensibilityThreshold)
                        {
                            if (!axisWasUsedP2)
                            {
                                currentInteraction.minigameHandler.CoopInput(MinigameType.CoopAlarm, MinigameInput.Down);
                                currentInteraction.validation = false;
                            }
                            axisWasUsedP2 = true;
                        }
                        else if (joystickHorizontalP1 > joystickSensibilityThreshold)
                        {
                            if (!axisWasUsedP2)
                            {
                                currentInteraction.minigameHandler.CoopInput(MinigameType.CoopAlarm, MinigameInput.Right);
                            }
                            axisWasUsedP2 = true;
                        }
                        else if (joystickHorizontalP1 < -joystickSensibilityThreshold)
                        {
                            if (!axisWasUsedP2)
                            {
                                currentInteraction.minigameHandler.CoopInput(MinigameType.CoopAlarm, MinigameInput.Left);
                            }
                            axisWasUsedP2 = true;
                        }
                        else
                        {
                            axisWasUsedP2 = false;
                        }
                    }

                    // Validation du bouton
                    buttonCtrl = inputHandler.forceUse;

                    // Confirm is checked after the move, so a move and a confirm pressed in the
                    // same frame are sent in that order.
                    if (!string.IsNullOrEmpty(buttonCtrl) && Singleton<InputInterface>.instance.GetButtonDown(buttonCtrl))
                    {
                        currentInteraction.minigameHandler.CoopInput(MinigameType.CoopAlarm, MinigameInput.X);
                    }
                }
            }
        }
        #endregion CoopMinigameVar

        #region CoopAlarmFunction
        #region CommandFunction
        /// <summary>
        /// Applies one input for a role, given as the integer value of MinigameInput. Down steps to
        /// the next line and Up to the previous one, both clearing confirmation. Left and Right
        /// ping the selected line on both HUDs. X confirms and tries to end the puzzle. B first
        /// withdraws a confirmation and, pressed again while unconfirmed, makes the role leave.
        /// </summary>
        public void HandleInput(int role, int input)
        {
            int otherPlayer = 1 - role;
            CoopAlarmInteraction currentInteraction = GetCoopAlarmInteraction(role);
            CoopAlarmInteraction otherInteraction = GetCoopAlarmInteraction(otherPlayer);

            switch ((MinigameInput)input)
            {
                case MinigameInput.Down:
                    SelectNext(role);
                    currentInteraction.validation = false;
                    break;
                case MinigameInput.Up:
                    SelectPrevious(role);
                    currentInteraction.validation = false;
                    break;
                case MinigameInput.Right:
                    PingSelected(role, true);
                    break;
                case MinigameInput.Left:
                    PingSelected(role, false);
                    break;
                case MinigameInput.X:
                    currentInteraction.validation = true;
                    // The own HUD is told true and the partner's false, so each HUD knows whose
                    // confirmation it shows.
                    if (currentInteraction.hud)
                        currentInteraction.hud.OnSelect(true);
                    if (otherInteraction.hud)
                        otherInteraction.hud.OnSelect(false);
                    CheckMinigameEnd(role);
                    break;
                case MinigameInput.B:
                    // The first cancel only withdraws a confirmation; the role stays in the
                    // puzzle.
                    if (currentInteraction.validation)
                    {
                        currentInteraction.validation = false;
                    }
                    else
                    {
                        currentInteraction.validation = false;
                        PlayerLeft(role);
                    }
                    break;
            }
        }

        /// <summary>
        /// Does nothing until both roles have confirmed. Then both handlers receive the same
        /// result: success only if each selection equals that role's own target. With targets 2 and
        /// 0 and selections 2 and 1, the second role misses, so both get a failure.
        /// </summary>
        private void CheckMinigameEnd(int role)
        {
            int otherPlayer = 1 - role;
            CoopAlarmInteraction currentInteraction = GetCoopAlarmInteraction(role);
            CoopAlarmInteraction otherInteraction = GetCoopAlarmInteraction(otherPlayer);

            if (!currentInteraction.validation || !otherInteraction.validation)
                return;

            if (currentInteraction.valueToFind == currentInteraction.selection && otherInteraction.valueToFind == otherInteraction.selection)
            {
                if (currentInteraction.minigameHandler)
                    currentInteraction.minigameHandler.CoopMinigameEnd(MinigameType.CoopAlarm, true);
                if (otherInteraction.minigameHandler)
                    otherInteraction.minigameHandler.CoopMinigameEnd(MinigameType.CoopAlarm, true);
            }
            else
            {
                if (currentInteraction.minigameHandler)
                    currentInteraction.minigameHandler.CoopMinigameEnd(MinigameType.CoopAlarm, false);
                if (otherInteraction.minigameHandler)
                    otherInteraction.minigameHandler.CoopMinigameEnd(MinigameType.CoopAlarm, false);
            }
        }

        /// <summary>
        /// Moves down one line with wrap-around: with lineNumber 4, selection 3 becomes (3 + 1) % 4
        /// = 0. The partner's HUD is then told this role's new position.
        /// </summary>
        private void SelectNext(int role)
        {
            int otherPlayer = 1 - role;
            CoopAlarmInteraction currentInteraction = GetCoopAlarmInteraction(role);
            CoopAlarmInteraction otherInteraction = GetCoopAlarmInteraction(otherPlayer);

            currentInteraction.selection = (currentInteraction.selection + 1) % currentInteraction.lineNumber;

            if (currentInteraction.hud)
                currentInteraction.hud.SetCurrentPlayerPosition(currentInteraction.selection);
            if (otherInteraction.hud)
                otherInteraction.hud.SetOtherPlayerPosition(currentInteraction.selection);
        }

        /// <summary>
        /// Moves up one line, wrapping by adding lineNumber because % would keep a negative result:
        /// with lineNumber 4, selection 0 becomes -1 and then 3.
        /// </summary>
        private void SelectPrevious(int role)
        {
            int otherPlayer = 1 - role;
            CoopAlarmInteraction currentInteraction = GetCoopAlarmInteraction(role);
            CoopAlarmInteraction otherInteraction = GetCoopAlarmInteraction(otherPlayer);

            currentInteraction.selection = currentInteraction.selection - 1;
            if (currentInteraction.selection < 0)
                currentInteraction.selection += currentInteraction.lineNumber;

            if (currentInteraction.hud)
                currentInteraction.hud.SetCurrentPlayerPosition(currentInteraction.selection);
            if (otherInteraction.hud)
                otherInteraction.hud.SetOtherPlayerPosition(currentInteraction.selection);
        }

        /// <summary>
        /// Changes no state; both HUDs show a positive or negative ping on this role's selected
        /// line, with the own HUD flagged true and the partner's false.
        /// </summary>
        private void PingSelected(int role, bool positivePing)
        {
            int otherPlayer = 1 - role;
            CoopAlarmInteraction currentInteraction = GetCoopAlarmInteraction(role);
            CoopAlarmInteraction otherInteraction = GetCoopAlarmInteraction(otherPlayer);

            if (currentInteraction.hud)
                currentInteraction.hud.PingSelected(true, currentInteraction.selection, positivePing);
            if (otherInteraction.hud)
                otherInteraction.hud.PingSelected(false, currentInteraction.selection, positivePing);
        }
        #endregion CommandFunction

        /// <summary>
        /// Marks the role ready through the base, restarts its selection at 0 and initializes both
        /// HUDs with line counts, the partner's selection, both targets and the seed. Each HUD gets
        /// its own values first and the partner's second. InitMinigame must have run first, since
        /// HUD setup reads minigameHandler.m_pcCtrl.
        /// </summary>
        public override void PlayerJoin(int role)
        {
            base.PlayerJoin(role);

            // A missing seed is only logged; the join still goes ahead.
            if (m_seed == -1)
            {
                Debug.LogError("SEED NOT INIT !!! ");
            }

            int otherPlayer = 1 - role;
            CoopAlarmInteraction currentInteraction = GetCoopAlarmInteraction(role);
            CoopAlarmInteraction otherInteraction = GetCoopAlarmInteraction(otherPlayer);

            currentInteraction.selection = 0;

            if (currentInteraction.hud)
            {
                currentInteraction.hud.InitMinigameHud(currentInteraction.minigameHandler.m_pcCtrl, currentInteraction.lineNumber, otherInteraction.lineNumber, otherInteraction.selection, currentInteraction.valueToFind, otherInteraction.valueToFind,m_seed);
                currentInteraction.hud.CurrentPlayerJoin();
            }
            if (otherInteraction.hud)
            {
                otherInteraction.hud.InitMinigameHud(otherInteraction.minigameHandler.m_pcCtrl, otherInteraction.lineNumber, currentInteraction.lineNumber, currentInteraction.selection, otherInteraction.valueToFind, currentInteraction.valueToFind,m_seed);
                otherInteraction.hud.OtherPlayerJoin();
            }
        }

        /// <summary>
        /// Marks the role left through the base and resets its confirmation and selection. Its own
        /// HUD ends as a failure, while the partner's HUD only shows that the other player left.
        /// </summary>
        public override void PlayerLeft(int role)
        {
            base.PlayerLeft(role);

            int otherPlayer = 1 - role;
            CoopAlarmInteraction currentInteraction = GetCoopAlarmInteraction(role);
            CoopAlarmInteraction otherInteraction = GetCoopAlarmInteraction(otherPlayer);

            currentInteraction.validation = false;
            currentInteraction.selection = 0;

            if (currentInteraction.hud)
                currentInteraction.hud.MinigameEnd(false);
            if (otherInteraction.hud)
                otherInteraction.hud.OtherPlayerLeft();
        }

        /// <summary>
        /// A second call stops at the running check, because the base clears the running flag
        /// before waiting timeBeforeEnd. After the wait, the HUD of every local Stealth or Hacker
        /// player is closed as a success.
        /// </summary>
        public override IEnumerator OnMinigameSuccess()
        {
            if (!m_minigameRunnning)
                yield break;

            yield return StartCoroutine(base.OnMinigameSuccess());


            int localPlayerCount = PlayerData.GetLocalPlayerCount();
            for (int i = 0; i < localPlayerCount; i++)
            {
                PCController pcCurrentCtl = PlayerData.GetPlayerControllerById((PCController.PlayerId)i);
                {
                    if (pcCurrentCtl == null || pcCurrentCtl.actions == null) continue;

                    if (pcCurrentCtl.actions.role != NetPlayer.PCRole.Stealth && pcCurrentCtl.actions.role != NetPlayer.PCRole.Hacker)
                        continue;

                    int role = (int)pcCurrentCtl.actions.role;
                    CoopAlarmInteraction currentInteraction = GetCoopAlarmInteraction(role);

                    if (currentInteraction.hud)
                    {
                        currentInteraction.hud.OtherPlayerLeft();
                        currentInteraction.hud.MinigameEnd(true);
                    }
                }
            }
        }

        /// <summary>
        /// Same flow as OnMinigameSuccess but with a failure result; the base also starts a
        /// one-frame reset of the success and failure flags.
        /// </summary>
        public override IEnumerator OnMinigameFail()
        {
            if (!m_minigameRunnning)
                yield break;

            yield return StartCoroutine(base.OnMinigameFail());

            int localPlayerCount = PlayerData.GetLocalPlayerCount();
            for (int i = 0; i < localPlayerCount; i++)
            {
                PCController pcCurrentCtl = PlayerData.GetPlayerControllerById((PCController.PlayerId)i);
                {
                    if (pcCurrentCtl == null || pcCurrentCtl.actions == null) continue;

                    if (pcCurrentCtl.actions.role != NetPlayer.PCRole.Stealth && pcCurrentCtl.actions.role != NetPlayer.PCRole.Hacker)
                        continue;

                    int role = (int)pcCurrentCtl.actions.role;
                    CoopAlarmInteraction currentInteraction = GetCoopAlarmInteraction(role);

                    if (currentInteraction.hud)
                    {
                        currentInteraction.hud.OtherPlayerLeft();
                        currentInteraction.hud.MinigameEnd(false);
                    }
                }
            }
        }

        /// <summary>
        /// Ignored while a puzzle runs. When a seed is given, the base reseeds Unity's global
        /// Random, so the line counts and targets drawn below follow from that seed; with seed -1
        /// only an error is logged. Each role gets a fresh selection, its controller's
        /// MinigameHandler, a line count and a target in 0..lineNumber-1; for example, Range(0, 4)
        /// yields 0 to 3.
        /// </summary>
        public override void InitMinigame(int minigameDifficulty, int seed = -1)
        {
            if (m_minigameRunnning)
                return;

            base.InitMinigame(minigameDifficulty, seed);
            if (m_seed == -1)
            {
                Debug.LogError("SEED NOT INIT !!! ");
            }

            int nbRole = 2;
            for (int roleIdx = 0; roleIdx < nbRole; roleIdx++)
            {
                CoopAlarmInteraction currentInteraction = GetCoopAlarmInteraction(roleIdx);
                currentInteraction.selection = 0;
                currentInteraction.validation = false;
                // Needs a controller for both roles; the handler is looked up among that
                // controller's children.
                currentInteraction.minigameHandler = PlayerData.GetPlayerControllerByRole((NetPlayer.PCRole)roleIdx).GetComponentInChildren<MinigameHandler>();
                currentInteraction.lineNumber = SetLineNumber((MinigameSelection.MinigameDifficulty)minigameDifficulty, roleIdx);
                currentInteraction.valueToFind = UnityEngine.Random.Range(0, currentInteraction.lineNumber);
            }

            // Runs after both targets are drawn, since it compares them.
            CheckSpecialCondition();
        }

        private void CheckSpecialCondition()
        {
            CoopAlarmInteraction player1 = GetCoopAlarmInteraction(0);
            CoopAlarmInteraction player2 = GetCoopAlarmInteraction(1);

            if (player1 == null || player2 == null)
                return;

            while (player1.valueToFind == 0 && player2.valueToFind == 0)
            {
                player1.valueToFind = UnityEngine.Random.Range(0, player1.lineNumber);
                player2.valueToFind = UnityEngine.Random.Range(0, player2.lineNumber);
            }
        }

        /// <summary>
        /// Maps difficulty to a line count for one role. Without the upgrade each level uses its
        /// own field; with it each level uses the next easier one. So Hard gives normalLineNumber
        /// (4 by default) instead of hardLineNumber (5), and VeryEasy and Easy both give
        /// veryEasyLineNumber. A value outside the five cases returns 4.
        /// </summary>
        private int SetLineNumber(MinigameSelection.MinigameDifficulty minigameDifficulty, int role)
        {
            if (SkillUpgraded(role))
            {
                switch (minigameDifficulty)
                {
                    case MinigameSelection.MinigameDifficulty.VeryEasy:
                        return veryEasyLineNumber;
                    case MinigameSelection.MinigameDifficulty.Easy:
                        return veryEasyLineNumber;
                    case MinigameSelection.MinigameDifficulty.Normal:
                        return EasyLineNumber;
                    case MinigameSelection.MinigameDifficulty.Hard:
                        return normalLineNumber;
                    case MinigameSelection.MinigameDifficulty.VeryHard:
                        return hardLineNumber;
                }
            }
            else
            {
                switch (minigameDifficulty)
                {
                    case MinigameSelection.MinigameDifficulty.VeryEasy:
                        return veryEasyLineNumber;
                    case MinigameSelection.MinigameDifficulty.Easy:
                        return EasyLineNumber;
                    case MinigameSelection.MinigameDifficulty.Normal:
                        return normalLineNumber;
                    case MinigameSelection.MinigameDifficulty.Hard:
                        return hardLineNumber;
                    case MinigameSelection.MinigameDifficulty.VeryHard:
                        return veryHardLineNumber;
                }
            }
            return 4;
        }

        /// <summary>
        /// Role 0 reads the upgrade from PlayerData.stealth and role 1 from PlayerData.hacker; a
        /// missing player, actions or upgrade record counts as not upgraded.
        /// </summary>
        private bool SkillUpgraded(int role)
        {
            bool skillUpgraded = false;
            if (role == 0 && PlayerData.stealth && PlayerData.stealth.actions && PlayerData.stealth.actions.passiveSkillUpgrade != null && PlayerData.stealth.actions.passiveSkillUpgrade.alarmMaster)
                skillUpgraded = true;
            if (role == 1 && PlayerData.hacker && PlayerData.hacker.actions && PlayerData.hacker.actions.passiveSkillUpgrade != null && PlayerData.hacker.actions.passiveSkillUpgrade.alarmMaster)
                skillUpgraded = true;
            return skillUpgraded;
        }
        #endregion CoopMinigameFunction

        #region Utils
        /// <summary>
        /// Shuffles in place by swapping from the back: each step picks k in 0..n-1, shrinks n and
        /// swaps positions k and n. Lists of zero or one items are left unchanged.
        /// </summary>
        private void Shuffle<T>(List<T> list)
        {
            int n = list.Count;
            while (n > 1)
            {
                int k = UnityEngine.Random.Range(0, n) % n;
                n--;
                T value = list[k];
                list[k] = list[n];
                list[n] = value;
            }
        }
        #endregion
    }
}
