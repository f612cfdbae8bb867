/*
 * Drives three slot buttons (action, special and stop), plus a main button on the same object,
 * from TriggerAction objects: each action's callback becomes the button's click listener and its
 * name becomes the label. Each slot keeps a history list. ChangeActions sets slots and appends to
 * their histories, RemoveActions drops one action and falls back to an earlier one if it was
 * current, and RemoveAllActions unwinds a history back to a given action. After each of these,
 * ChangeButtonsState makes the main button interactable only if some slot holds an action whose
 * button is interactable. Awake creates the history lists, so ChangeActions depends on it having
 * run.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using dradelin.Engine.Objects;

namespace dradelin.Game.GUI
{
    [AddComponentMenu("xlDev/UI/GUINetNodeActions")]
    public class GUINetNodeActions : MonoBehaviour
    {
        public Button actionButton;
        public Button specialButton;
        public Button stopButton;
        public Image enabledImage;
        public Image disabledImage;

        /// <summary>
        /// Set to the first Text under each slot button in Awake; BindAction and ChangeAction write
        /// action names into them.
        /// </summary>
        private Text actionLabel;
        private Text specialLabel;
        private Text stopLabel;
        private TriggerAction m_SimpleAction;
        private TriggerAction m_SpecialAction;
        private TriggerAction m_StopAction;

        /// <summary>
        /// The Button on this same GameObject, whose interactable flag ChangeButtonsState sets.
        /// </summary>
        private Button m_MainButton;

        /// <summary>
        /// Appended to only by ChangeActions; when nullOverride is true, null entries are recorded
        /// too, and the same action can appear more than once.
        /// </summary>
        private List<TriggerAction> prevSimpleAction;
        private List<TriggerAction> prevSpecialAction;
        private List<TriggerAction> prevStopAction;

        #region Mono Methods

        protected void Awake()
        {
            m_MainButton = this.GetComponent<Button>();

            if (actionButton != null)
            {
                actionLabel = actionButton.GetComponentInChildren<Text>();
                // Each slot starts disabled and is enabled only when a callback gets bound.
                actionButton.interactable = false;
                if (m_SimpleAction != null)
                {
                    if (m_SimpleAction.action != null)
                    {                        
                        actionButton.onClick.AddListener(m_SimpleAction.action);
                        actionButton.interactable = true;
                    }
                    if (actionLabel != null)
                    {
                        actionLabel.text = m_SimpleAction.name;
                    }
                }
            }

            if (specialButton != null)
            {
                specialLabel = specialButton.GetComponentInChildren<Text>();
                specialButton.interactable = false;
                if (m_SpecialAction != null)
                {
                    if (m_SpecialAction.action != null)
                    {
                        specialButton.onClick.AddListener(m_SpecialAction.action);
                        specialButton.interactable = true;
                    }
                    if (specialLabel != null)
                    {
                        specialLabel.text = m_SpecialAction.name;
                    }
                }
            }

            if (stopButton != null)
            {
                stopLabel = stopButton.GetComponentInChildren<Text>();
                stopButton.interactable = false;
                if (m_StopAction != null)
                {
                    if (m_StopAction.action != null)
                    {
                        stopButton.onClick.AddListener(m_StopAction.action);
                        stopButton.interactable = true;
                    }
                    if (stopLabel != null)
                    {
                        stopLabel.text = m_StopAction.name;
                    }
                }
            }

            ChangeButtonsState();

            prevSimpleAction = new List<TriggerAction>();
            prevSpecialAction = new List<TriggerAction>();
            prevStopAction = new List<TriggerAction>();
        }

        /// <summary>
        /// RemoveAllListeners clears every listener added from script on these buttons, not only
        /// the ones this component added.
        /// </summary>
        protected void OnDestroy()
        {
            if (actionButton != null)
            {
                actionButton.onClick.RemoveAllListeners();
            }
            if (specialButton != null)
            {
                specialButton.onClick.RemoveAllListeners();
            }
            if (stopButton != null)
            {
                stopButton.onClick.RemoveAllListeners();
            }

            if (prevSimpleAction != null)
            {
                prevSimpleAction.Clear();
            }
            if (prevSpecialAction != null)
            {
                prevSpecialAction.Clear();
            }
            if (prevStopAction != null)
            {
                prevStopAction.Clear();
            }

            prevSimpleAction = null;
            prevSpecialAction = null;
            prevStopAction = null;
        }

        #endregion

        /// <summary>
        /// The setters go through ChangeAction and leave the history lists untouched; only
        /// ChangeActions records history.
        /// </summary>
        public TriggerAction SimpleAction
        {
            get { return this.m_SimpleAction; }
            set { ChangeAction(ref actionButton, ref actionLabel, ref this.m_SimpleAction, value); }
        }

        public TriggerAction SpecialAction
        {
            get { return this.m_SpecialAction; }
            set { ChangeAction(ref specialButton, ref specialLabel, ref this.m_SpecialAction, value); }
        }

        public TriggerAction StopAction
        {
            get { return this.m_StopAction; }
            set { ChangeAction(ref stopButton, ref stopLabel, ref this.m_StopAction, value); }
        }

        /// <summary>
        /// When the removed action is the current one, the slot falls back to the second-to-last
        /// history entry, assuming the last entry is the current action; another action is only
        /// dropped from the history.
        /// </summary>
        private void RemoveAction(ref Button button,ref Text label, TriggerAction oldAction, ref TriggerAction memberAction, ref List<TriggerAction> actionHistory)
        {
            // Example with history [A, B] and B current: removing B picks A (Count - 2), removes B
            // so the history becomes [A], and binds A. Removing A instead, while B is current,
            // only takes A out of the list. With history [A] and A current, removing A leaves the
            // slot empty and disabled.
            if (button == null)
                return;

            if (oldAction != null)
            {
                if (oldAction != memberAction)
                {
                    actionHistory.Remove(oldAction);
                    return;
                }

                if (oldAction.action != null)
                {
                    button.onClick.RemoveListener(oldAction.action);
                }

                button.interactable = false;

                TriggerAction previous = null;
                if (oldAction ==memberAction)
                {
                    if (actionHistory.Count > 1)
                    {
                        previous = actionHistory[actionHistory.Count - 2];
                    }

                    // The label is cleared here; BindAction writes the fallback action's name back
                    // if there is one.
                    label.text = string.Empty;
                }

                if (oldAction != null)
                {
                    // List.Remove deletes the first match, so with [B, A, B] and B current, the
                    // earlier B is removed and the result is [A, B].
                    actionHistory.Remove(memberAction);
                }
                memberAction = previous;
                BindAction(ref button, ref label, ref memberAction);
            }
        }


        /// <summary>
        /// On change action button set new state and bind new action.
        /// </summary>
        private void ChangeAction(ref Button button,ref Text label, ref TriggerAction action, TriggerAction newAction)
        {
            // Setting the action that is already current does nothing, so its listener is never
            // added twice.
            if (button == null)
                return;

            if (action != newAction)
            {
                if (action != null)
                {
                    if (action.action != null)
                    {
                        button.onClick.RemoveListener(action.action);
                    }

                    label.text = string.Empty;
                }

                // Disabled here, and BindAction re-enables the button only if the new action has a
                // callback; a null newAction leaves the slot empty and disabled.
                button.interactable = false;

                action = newAction;

                BindAction(ref button, ref label, ref action);
            }
        }
        /// <summary>
        /// An action without a callback still shows its name, but its button stays
        /// non-interactable.
        /// </summary>
        private static void BindAction(ref Button button, ref Text label, ref TriggerAction action)
        {
            if (action != null)
            {
                if (action.action != null)
                {
                    button.onClick.AddListener(action.action);
                    button.interactable = true;
                }
                if (label != null)
                {
                    label.text = action.name;
                }
            }
        }

        /// <summary>
        /// Example: a simple action bound to an interactable button makes the main button
        /// interactable, even if the special and stop slots are empty.
        /// </summary>
        private void ChangeButtonsState()
        {
            bool actionValid = this.m_SimpleAction != null && actionButton != null && actionButton.IsInteractable();
            bool specialValid = this.m_SpecialAction != null && specialButton != null && specialButton.IsInteractable();
            bool stopValid = this.m_StopAction != null && stopButton != null && stopButton.IsInteractable();

            if (m_MainButton != null)
            {
                m_MainButton.interactable = actionValid || specialValid || stopValid;
            }
        }

        /// <summary>
        /// When nullOverride is false, null arguments leave their slot and history untouched; when
        /// it is true, a null argument clears the slot and appends null to the history. An action
        /// equal to the current one is still appended, even though the binding does not change.
        /// </summary>
        public void ChangeActions(TriggerAction simpleAction, TriggerAction specialAction, TriggerAction stopAction,bool nullOverride=true)
        {
            if (nullOverride || simpleAction != null)
            {
                this.SimpleAction = simpleAction;
                prevSimpleAction.Add(simpleAction);
            }
            if (nullOverride || specialAction != null)
            {
                this.SpecialAction = specialAction;
                prevSpecialAction.Add(specialAction);
            }
            if (nullOverride || stopAction != null)
            {
                this.StopAction = stopAction;
                prevStopAction.Add(stopAction);
            }

            ChangeButtonsState();
        }

        /// <summary>
        /// A null argument, or one whose slot button is missing, leaves that slot unchanged.
        /// </summary>
        public void RemoveActions(TriggerAction simpleAction, TriggerAction specialAction, TriggerAction stopAction)
        {
            RemoveAction(ref actionButton,ref actionLabel ,simpleAction, ref m_SimpleAction, ref prevSimpleAction);
            RemoveAction(ref specialButton, ref specialLabel, specialAction, ref m_SpecialAction, ref prevSpecialAction);
            RemoveAction(ref stopButton,ref stopLabel, stopAction, ref m_StopAction, ref prevStopAction);

            ChangeButtonsState();
        }

        /// <summary>
        /// For each slot whose history holds the given action, entries are removed from the end
        /// back to its last occurrence, which itself stays. Example: with [A, B, C] and C current,
        /// passing A removes C, which falls back to B, then removes B, which falls back to A,
        /// leaving [A] with A bound.
        /// </summary>
        public void RemoveAllActions(TriggerAction simpleAction,TriggerAction specialAction,TriggerAction stopAction)
        {
            if (prevSimpleAction != null && prevSimpleAction.Contains(simpleAction))
            {
                for (int i = prevSimpleAction.Count-1;i >= 0 ;i--)
                {
                    if (prevSimpleAction[i] == simpleAction)
                        break;

                    RemoveAction(ref actionButton, ref actionLabel, prevSimpleAction[i], ref m_SimpleAction, ref prevSimpleAction);
                }
            }
            if (prevSpecialAction != null && prevSpecialAction.Contains(specialAction))
            {
                for (int i = prevSpecialAction.Count - 1; i >= 0; i--)
                {
                    if (prevSpecialAction[i] == specialAction)
                        break;

                    RemoveAction(ref specialButton, ref specialLabel, prevSpecialAction[i], ref m_SpecialAction, ref prevSpecialAction);
                }
            }
            if (prevStopAction != null && prevStopAction.Contains(stopAction))
            {
                for (int i = prevStopAction.Count - 1; i >= 0; i--)
                {
                    if (prevStopAction[i] == stopAction)
                        break;

                    RemoveAction(ref stopButton, ref stopLabel, prevStopAction[i], ref m_StopAction, ref prevStopAction);
                }
            }

            ChangeButtonsState();
        }
    }
}
