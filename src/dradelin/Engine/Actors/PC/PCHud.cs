/*
 * Builds a per-character HUD panel when the game initializes and then drives its stealth
 * interaction prompt from physics triggers. HandleGameInit instantiates the panel prefab, parents
 * it under the player 1 or player 2 area of the shared GUI HUD, wires the HudPC widget to the
 * character's controller, and caches the interactive and door layers. For the local player, the
 * three trigger callbacks filter colliders by those layers. They pick the first usable Hackable on
 * the collider, or failing that an AlarmDisabler, and tell the HudStealthAgent to enter, stay in
 * or leave a trigger zone with that object's label.
 */
using UnityEngine;

using dradelin.Core;
using dradelin.Engine;
using dradelin.Engine.Objects;
using dradelin.Game;
using dradelin.Game.Utility;
using dradelin.Game.GUI;

namespace dradelin.Engine.Actors.PC
{
    [AddComponentMenu("xlDev/Actors/PC/Hud")]
    public class PCHud : MonoBehaviour
    {
        // ---- Prefabs -----------------------------------------------------------------
        public GameObject panelPrefab; //  pc's global HUD prefab

        // ---- Objects ----
        public HudPC widget;
        /// <summary>
        /// Looked up in HandleGameInit. When present, the trigger callbacks run only if it reports
        /// the local player; when absent, they always run.
        /// </summary>
        private PCNetwork m_pcNetwork;
        /// <summary>
        /// This and m_doorLayer are copied from the Layers singleton at the very end of
        /// HandleGameInit. A collider must be on one of these two layers for the trigger callbacks
        /// to react.
        /// </summary>
        private int m_interactiveLayer; // for ia detection and hackable trigger
        private int m_doorLayer;        // for door opening
        /// <summary>
        /// Reset to null at the start of every trigger callback, then set to the Hackable chosen by
        /// that callback's search, if any.
        /// </summary>
        private Hackable hackable;
        /// <summary>
        /// In enter and stay it is reassigned only when no Hackable qualified, while exit always
        /// reassigns it. Between calls it may therefore still refer to an earlier collider's
        /// component.
        /// </summary>
        private AlarmDisabler alarmTrigger;
        /// <summary>
        /// Taken from the widget's GameObject. While it is null, every trigger callback returns
        /// before doing anything.
        /// </summary>
        private HudStealthAgent m_hudStealth;
        private bool m_inTriggerZone;
        private PCController m_pcCtrl;

        protected void Awake()
        {
            // Subscribed here and removed in OnDestroy, so the game events never call into a
            // destroyed component.
            GameEvents.GameInitializing += HandleGameInit;
            GameEvents.GameTerminating += HandleGameTerm;
        }

        protected void OnDestroy()
        {
            GameEvents.GameTerminating -= HandleGameTerm;
            GameEvents.GameInitializing -= HandleGameInit;
        }

        // --------------------------------------------------------------------------------------------
        // GameEvent callbacks
        // --------------------------------------------------------------------------------------------
      
        // ----------------------------------------------------------------
        // GameEvents.GameInitializing
        protected virtual void HandleGameInit()
        {
            // Both components are fetched before the enabled check, so they are cached even when
            // no HUD gets built.
            m_pcNetwork = GetComponent<PCNetwork>();
            m_pcCtrl = GetComponent<PCController>();

			if ( ! enabled ) {
				return;
			} // disable deactivated characters

			// widget is a public serialized field, so assigning it in the inspector also skips
			// building a panel.
			if (widget != null) { return; } // already set ? no need to create another hud !

            if (panelPrefab == null) { return; } // no prefabs for HUD ? 

            // Instantiate Hud 
            Transform hud = Transform.Instantiate(panelPrefab).transform;
            if (hud == null) { return; }

            // change hud parent
            if (PlayerData.IsPlayer1(m_pcCtrl))
            {
                if (Singleton<GUIManager>.instance && Singleton<GUIManager>.instance.HUD
                    && Singleton<GUIManager>.instance.HUD.GetComponent<HUD>())
                {
                    hud.transform.SetParent(Singleton<GUIManager>.instance.HUD.GetComponent<HUD>().HudPlayer1Parent);
                }
            }
            else
            {
                if (Singleton<GUIManager>.instance && Singleton<GUIManager>.instance.HUD
                    && Singleton<GUIManager>.instance.HUD.GetComponent<HUD>())
                {
                    hud.transform.SetParent(Singleton<GUIManager>.instance.HUD.GetComponent<HUD>().HudPlayer2Parent);
                }
            }
   
            // SetParent keeps the world transform by default, which alters the local scale under a
            // scaled parent. Resetting it to one makes the panel take on the parent's scale.
            hud.transform.localScale = Vector3.one;

            // set world camera for canvas hud
            if (hud.GetComponent<Canvas>() != null)
            {
                // The canvas is given the controller's HudCamera as its world camera.
                hud.GetComponent<Canvas>().worldCamera = m_pcCtrl.HudCamera;
            }

            // get pc hud widget component
            widget = GameUtils.GetInterfaceComponent<HudPC>(hud.gameObject);
            if (widget == null) { return; }
            m_hudStealth = widget.GetComponent<HudStealthAgent>();
            widget.Resize();

            // set controller
            widget.pcCtrl = m_pcCtrl;

            // notify widget
            widget.DoGameInit();


            // get layers
            m_interactiveLayer = Singleton<Layers>.instance.interactive;
            m_doorLayer = Singleton<Layers>.instance.door;
        }

        // ----------------------------------------------------------------
        // GameEvents.GameTerminating
        private void HandleGameTerm()
        {
            // Termination is forwarded only when a widget was built or assigned.
            if (widget != null)
            {
                widget.HandleGameTerm();
            }
        }

        // --------------------------------------------------------------------------------------------
        // MonoBehaviour events callbacks
        // --------------------------------------------------------------------------------------------

        // ----------------------------------------------------------------
        // OnTriggerEnter Callbacks
        private void OnTriggerEnter(Collider other)
        {
            // With no PCNetwork the check passes, so the HUD also reacts offline. With one, only
            // the locally controlled copy shows prompts.
            if (m_pcNetwork != null && !m_pcNetwork.isLocalPlayer) { return; } // check is local player

            if (other == null || m_hudStealth == null) { return; }

            // layer tigger test
            if (other.gameObject.layer != this.m_interactiveLayer && other.gameObject.layer != this.m_doorLayer) { return; }

            // look for hackable
            hackable = null;
            // A Hackable qualifies when it is enabled, not hacked and compatible with the
            // controller's current action dimension, and it can either trigger now or is already
            // triggering. The first qualifying one in component order wins. For example, a
            // collider holding a hacked Hackable followed by a ready one selects the second.
            Hackable[] hackables = other.GetComponents<Hackable>();
            foreach (Hackable hackableItem in hackables)
            {
                if ((hackableItem == null) || (!hackableItem.enabled) || (hackableItem.hacked) 
                    || !hackableItem.HasCompatibleDimension(m_pcCtrl.actions.dimension))
                {
                    continue;
                }
                if (hackableItem.CanTriggerOn(null) || hackableItem.currentyTriggering)
                {
                    hackable = hackableItem;
                    break;
                }
            }

            // notify hud widget
            if (hackable != null)
            {
                // The prompt is placed at the collider's position and labelled with the chosen
                // hackable's label.
                m_hudStealth.EnterInTriggerZone(other.transform.position, other.transform, hackable.triggerOnLabel);
            }
            else
            {
                /// look for Alarm Disabler
                alarmTrigger = other.GetComponent<AlarmDisabler>();
                // Considered only when no Hackable qualified. The disabler must exist, be enabled,
                // be able to trigger, and belong to no dimension or to stealth space.
                if (alarmTrigger && alarmTrigger.CanTriggerOn(null)
                    && (alarmTrigger.dimension == GameTypes.GameSpaceEnum.None
                    || alarmTrigger.dimension == GameTypes.GameSpaceEnum.StealthSpace)
                    && alarmTrigger.enabled)
                {
                    m_hudStealth.EnterInTriggerZone(other.transform.position, other.transform, alarmTrigger.triggerOnLabel);
                }
                else // exit triggering distance
                {
                    // Neither object qualified, so an exit with an empty label clears any prompt
                    // for this collider.
                    m_hudStealth.ExitTriggerZone(other.transform.position, other.transform, string.Empty);
                }
            }
        }

        // ----------------------------------------------------------------
        // OnTriggerStay Callbacks
        private void OnTriggerStay(Collider other)
        {
            if (m_pcNetwork != null && !m_pcNetwork.isLocalPlayer) { return; } // check is local player

            if (other == null || m_hudStealth == null) { return; }

            // layer tigger test
            if (other.gameObject.layer != this.m_interactiveLayer && other.gameObject.layer != this.m_doorLayer) { return; }

            // look for hackable
            hackable = null;

            // Same search as on enter, except that HasBeenHackedOnce replaces the hacked flag as
            // the exclusion test.
            Hackable[] hackables = other.GetComponents<Hackable>();
            foreach (Hackable hackableItem in hackables)
            {
                if ((hackableItem == null) || (!hackableItem.enabled) 
                    || hackableItem.HasBeenHackedOnce() || !hackableItem.HasCompatibleDimension(m_pcCtrl.actions.dimension))
                {
                    continue;
                }
                if (hackableItem.CanTriggerOn(null) || hackableItem.currentyTriggering)
                {
                    hackable = hackableItem;
                    break;
                }
            }

            // notify hud widget
            if (hackable != null)
            {
                // Sent on every physics step while the collider stays inside, keeping the prompt's
                // position and label current.
                m_hudStealth.StayInTriggerZone(other.transform.position, other.transform, hackable.triggerOnLabel);
            }
            else
            {
                // look for Alarm Disabler
                alarmTrigger = other.GetComponent<AlarmDisabler>();
                if (alarmTrigger && alarmTrigger.CanTriggerOn(null)
                    && (alarmTrigger.dimension == GameTypes.GameSpaceEnum.None
                    || alarmTrigger.dimension == GameTypes.GameSpaceEnum.StealthSpace)
                    && alarmTrigger.enabled)
                {
                    m_hudStealth.StayInTriggerZone(other.transform.position, other.transform, alarmTrigger.triggerOnLabel);
                }
                else
                {
                    // A disabler that cannot trigger now still clears the prompt, but only when
                    // its dimension is none or stealth space. For any other dimension nothing is
                    // sent.
                    if (alarmTrigger)
                    {
                        if (alarmTrigger.dimension == GameTypes.GameSpaceEnum.None
                            || alarmTrigger.dimension == GameTypes.GameSpaceEnum.StealthSpace)
                        {
                            m_hudStealth.ExitTriggerZone(other.transform.position, other.transform, string.Empty);
                        }
                    }
                }
                // clear the trigger name for hackables on dimensions that doesn't match
                // this shouldn't be needed in most cases but is required in some. ( namely -> trigger hackables that are close to each other )
                foreach (Hackable h in hackables)
                {
                    // This loop runs whenever no Hackable qualified, even right after
                    // StayInTriggerZone was sent for an alarm disabler. It sends one exit per
                    // Hackable on the collider whose dimension is none or stealth space.
                    if (h)
                    {
                        if (h.dimension == GameTypes.GameSpaceEnum.None
                            || h.dimension == GameTypes.GameSpaceEnum.StealthSpace)
                        {
                            m_hudStealth.ExitTriggerZone(other.transform.position, other.transform, string.Empty);
                        }
                    }
                }
            }
        }

        // ----------------------------------------------------------------
        // OnTriggerExit Callbacks
        private void OnTriggerExit(Collider other)
        {
            if (m_pcNetwork != null && !m_pcNetwork.isLocalPlayer) { return; } // check is local player

            if (other == null || m_hudStealth == null) { return; }

            // layer tigger test
            if (other.gameObject.layer != this.m_interactiveLayer && other.gameObject.layer != this.m_doorLayer) { return; }

            // look for hackable
            hackable = null;

            Hackable[] hackables = other.GetComponents<Hackable>();
            foreach (Hackable hackableItem in hackables)
            {
                // On exit, any Hackable with a compatible dimension counts, whatever its enabled,
                // hacked or trigger state. A prompt shown earlier is therefore cleared even if its
                // hackable has changed since.
                if ((hackableItem == null) || !hackableItem.HasCompatibleDimension(m_pcCtrl.actions.dimension))
                {
                    continue;
                }
                hackable = hackableItem;
                break;
            }

            // notify hud widget
            if (hackable != null)
            {
                m_hudStealth.ExitTriggerZone(other.transform.position, other.transform, string.Empty);
            }

            // look for Alarm Disabler
            alarmTrigger = other.GetComponent<AlarmDisabler>();
            // Checked independently of the Hackable result, so a collider carrying both kinds of
            // component receives two exit calls.
            if (alarmTrigger)
            {
                if (alarmTrigger.dimension == GameTypes.GameSpaceEnum.None
                    || alarmTrigger.dimension == GameTypes.GameSpaceEnum.StealthSpace)
                {
                    m_hudStealth.ExitTriggerZone(other.transform.position, other.transform, string.Empty);
                }
            }

        }
    }
}
