/*
 * Makes a scene object hackable by the stealth and hacker players in a networked game, built on
 * the Trigger base class. A hack request starts locally, from a click action for the hacker or
 * from the stealth player's capsule staying in the trigger volume. It is then sent to the server
 * as a TriggerHack, TriggerForceHack or TriggerUnhack message, or run directly when no network is
 * active or in debug. The server handler finds the matching component by object netId and
 * triggerId, and Hack, ForceHack or Unhack broadcasts the result to every client. Each client then
 * runs _Hack, _ForceHack or _Unhack, which starts the base trigger coroutine. Success and failure
 * callbacks notify the acting player and the score system, and silhouette material keywords follow
 * the component's enabled state.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;

using System;
using System.Linq;
using System.Collections.Generic;

using dradelin.Core;
using dradelin.Game;
using dradelin.Game.GUI;
using dradelin.Game.Audio;
using dradelin.Game.Actors.PC;
using dradelin.Game.Networking;
using dradelin.Engine.Actors.PC;

namespace dradelin.Engine.Objects
{
    [AddComponentMenu("xlDev/Objects/Hackable")]
    public class Hackable : Trigger
    {
        /// <summary>
        /// Effect object activated by _ForceHack when assigned; nothing here deactivates it again.
        /// </summary>
        public GameObject forceHackFX;
        /// <summary>
        /// Player object that most recently passed BeginTriggerOn; TriggerOnSuccess resets it to
        /// null.
        /// </summary>
        public GameObject userGO { get; set; }

        //! netId from the controlled device.
        protected NetNode       netNode = null;

        public enum ETriggerState
        {
            Unhack = 0,
            Hack = 1
        };

        /// <summary>
        /// Hack state is read from the base Trigger state, not from the nested ETriggerState above:
        /// every base state other than TriggerOff counts as hacked.
        /// </summary>
        public bool unhacked { get { return triggerState == Trigger.ETriggerState.TriggerOff; } }
        public bool hacked { get { return !unhacked; } }

        //! Objects start enable or not?
        public bool startEnabled = true;

        //! Requires that the trigger be active for hacking to be successful?
        public bool triggerRequireEnabled = true;

        /// <summary>
        /// Starts empty so EnableBackInteractive and OnDisable loop over nothing until
        /// HandleGameInit fills it for objects in the Hack dimension.
        /// </summary>
        protected Material[]    interactiveMaterials = new Material[0];

        protected override void Awake()
        {
            base.Awake();

            userGO = null;
            netNode = GetComponent<NetNode>();

            // Click action for hacking: it runs only when CanTriggerOn() passes and then asks for
            // a hack on behalf of the Hacker-role player.
            clickTriggerOn = new TriggerAction(triggerOnLabel, // Hack 
                delegate
                {
                    SendTriggerHackMessage(NetPlayer.PCRole.Hacker);
                }
                ,
                delegate
                {
                    return CanTriggerOn();
                }
                );

            clickForceTriggerOn = null;

            clickTriggerOff = null;

            // Unsubscribed in OnDestroy, so the event does not keep calling HandleGameStart on a
            // destroyed component.
            GameEvents.GameStarted += HandleGameStart;
        }

        protected override void OnDestroy()
        {
            GameEvents.GameStarted -= HandleGameStart;

            base.OnDestroy();
        }

        /// <summary>
        /// Turns the silhouette keyword back on for the materials collected in HandleGameInit;
        /// OnDisable turns it off.
        /// </summary>
        public void EnableBackInteractive()
        {
            foreach (var mat in interactiveMaterials)
            {
                if (mat)
                {
                    mat.EnableKeyword("SILHOUETTE_ON");
                }
            }
        }

        protected virtual void OnDisable()
        {
            foreach (var mat in interactiveMaterials)
            {
                if (mat)
                {
                    mat.DisableKeyword("SILHOUETTE_ON");
                }
            }
        }

        /// <summary>
        /// BeginTriggerOn called on the host and then sends a TriggerHack message to all clients.
        /// </summary>
        protected override bool BeginTriggerOn(GameObject user)
        {
            // Nothing further happens if the base class refuses to start triggering.
            if(!base.BeginTriggerOn(user))
                return false;

            if (netNode != null)
            {
                // Only a client-side instance acting for a Hacker-role PCController starts the
                // hacker's net-node hack, passing the trigger delay as modified for that
                // controller.
                if(isClient && user && user.GetComponent<PCController>())
                {
                    if(user.GetComponent<PCController>().actions.role == NetPlayer.PCRole.Hacker) //only hackers trigger net events
                    {
                        PCHackerAction action = user.GetComponent<PCController>().actions as PCHackerAction;
                        action.StartHackNetNode(netNode, GetModifiedTriggerOnDelay(user.GetComponent<PCController>()));
                    }
                }
            }

            userGO = user;

            return true;
        }

        protected override void TriggerOnFail()
        {
            base.TriggerOnFail();

            if (netNode != null)
            {
                // A failed hack is scored as OpenDoorFail only for door and firewall nodes,
                // counted once for the current actor's role at this object's position.
                if (netNode.deviceType == NetDeviceType.Door || netNode.deviceType == NetDeviceType.Firewall)
                {
                    ScoreManager.UpdateScore(ScoreManager.ScoreType.OpenDoorFail, transform.position, currentActor.actions.role, 1);
                }
            }
        }

        protected override void HandleGameInit()
        {
            base.HandleGameInit();

            // Only objects whose dimension flags include the Hack space collect silhouette
            // materials.
            if ((dimension & GameTypes.GameSpaceEnum.Hack) != 0)
            {

                Renderer[] rends = this.GetComponentsInChildren<Renderer>();
                List<Material> toEnable = new List<Material>();

                foreach (Renderer rend in rends)
                {
                    // Renderer.materials yields this renderer's own material instances, so keyword
                    // changes made later affect only this object.
                    foreach (var mat in rend.materials)
                    {
                        if (mat && (mat.shaderKeywords.Contains("SILHOUETTE_ON")))
                        {
                            toEnable.Add(mat);
                        }
                    }
                }

                interactiveMaterials = toEnable.ToArray();
            }
        }

        private void HandleGameStart()
        {
            // Enabled only when startEnabled is set and the local player is either the stealth
            // player or the hacker; in every other case the trigger starts disabled.
            if (((stealthPlayer && stealthPlayer.net) && stealthPlayer.net.isLocalPlayer) && startEnabled ||
                ((hackerPlayer && hackerPlayer.net) && hackerPlayer.net.isLocalPlayer) && startEnabled)
            {
                Enable();
            }
            else
            {
                Disable();
            }
        }

        /// When the Stealth player is touching a trigger, Send a "TriggerHack"
        /// message from the client to the server.
        /// When the server receives a "TriggerHack" message, trigger the object.
        public void StartForceHack(NetPlayer.PCRole role)
        {
            SendTriggerForceHackMessage(role);
        }

        public void Hack(GameObject user)
        {
            // Only the server may decide a hack; a client must go through SendTriggerHackMessage
            // instead.
            if (!isServer)
                return;

            // A dedicated server has no client handler to apply the hack, so it applies it here; a
            // host applies it once, when it receives its own broadcast.
            if (!isClient) // server only.
                _Hack(user);

            NetworkServer.SendToAll((short)EventMsgType.TriggerHack, new TriggerMessage(gameObject, user, this.triggerId));
        }

        public void ForceHack(GameObject user)
        {
            if (!isServer)
                return;

            if (!isClient) // server only.
                _ForceHack(user);

            NetworkServer.SendToAll((short)EventMsgType.TriggerForceHack,
                new TriggerMessage(gameObject, user, this.triggerId));
        }

        public void Unhack(GameObject user)
        {
            if (!isServer)
                return;

            if (!isClient) // server only.
                _Unhack(user);

            NetworkServer.SendToAll((short)EventMsgType.TriggerUnhack,
                new TriggerMessage(gameObject, user, this.triggerId));
        }

        protected void _Hack(GameObject user)
        {
            // Re-enables the component so that checks depending on enabled, such as CanTriggerOn
            // and OnTriggerStay, treat the object as active again.
            enabled = true;

            // Reactivate the gameObject since some Trigger Objects will be deactivated during the Idle State
            gameObject.SetActive(true);

            StartCoroutine(TriggerOn(user));
        }

        protected void _ForceHack(GameObject user)
        {
            // Unlike _Hack, the component's enabled flag is left unchanged here.
            gameObject.SetActive(true);
            StartCoroutine(ForceTriggerOn(user));
            if(forceHackFX)
                forceHackFX.gameObject.SetActive(true);
        }

        protected void _Unhack(GameObject user)
        {
            // Reactivate the gameObject since some Trigger Objects will be deactivated during the Idle State
            gameObject.SetActive(true);

            StartCoroutine(TriggerOff(user));
        }

        //! this function determines if an object that can only be hacked once is still hackable, will also catch the network calls before they continue
        public bool HasBeenHackedOnce()
        {
            // True only for an object marked changeOnce that is already hacked; OnTriggerStay uses
            // it to ignore all further contact.
            if (hacked && changeOnce)
                return true;

            return false;
        }

        #region Overrides.

        //! first checks base CanTriggerOn, second checks if hackable, third checks for any idsIds
        public override bool CanTriggerOn(GameObject user = null)
        {
            // Is there a trigger id?  Is this action valid?
            if(!base.CanTriggerOn(user))
                return false;

            // If the local player is not in the trigger area then
            // don't sent the hack request, or the client plays a little
            // trigger effect warning that the player can not hack it.
            if (!enabled && triggerRequireEnabled)
                return false;

            // If it is an IDS, make sure that it isn't the AI hacker.
            // That means that the AI hacker can never pass thru the IDS.
            if (IDSBlockingConditions())
                return false;

            // Checks run in order: base validity, enabled state (skipped when
            // triggerRequireEnabled is false), then the IDS rule.
            return true;
        }

        /// <summary>
        /// Returns true, which blocks hacking, only when the controlled node is an IDS and the
        /// hacker player's AI is in the Escorted state, or the hacker's actions exist and caught is
        /// false. For example, an IDS with a hacker whose actions report caught and whose AI is not
        /// escorted is not blocked.
        /// </summary>
        private bool IDSBlockingConditions()
        {
            if (!netNode)
                return false;

            if (netNode.deviceType != NetDeviceType.IDS)
                return false;

            if(hackerPlayer && (hackerPlayer.Ai as PCHackerAI) && (hackerPlayer.Ai as PCHackerAI).ActionState == PCHackerAI.AIState.Escorted)
                return true;

            if(hackerPlayer && hackerPlayer.actions && !hackerPlayer.actions.caught)
                return true;

            return false;
        }

        protected override void TriggerOnSuccess()
        {
            // The base success handling runs first; then only the player who is the current actor
            // is notified.
            base.TriggerOnSuccess();

            PCStealthAction sPlayerAction = stealthPlayer ? stealthPlayer.actions as PCStealthAction : null;
            PCHackerAction hPlayerAction = hackerPlayer ? hackerPlayer.actions as PCHackerAction : null;

            if (sPlayerAction && stealthPlayer && currentActor == stealthPlayer)
            {
                // The stealth player is given the NetNode on this object, or the first one found
                // up the parent chain when this object has none.
                sPlayerAction.OnHackSuccess(GetComponent<NetNode>() != null ? GetComponent<NetNode>() : GetComponentInParent<NetNode>());
            }
            else if(hPlayerAction && hackerPlayer && currentActor == hackerPlayer)
            {
                hPlayerAction.OnHackSuccess();
            }
            userGO = null;
        }

        #endregion //< Overrides.

        #region Collisions

        private void OnTriggerStay(Collider other)
        {
            // Objects that can change only once stop reacting as soon as they are hacked.
            if (HasBeenHackedOnce())
            {
                return;
            }

            // Disable Trigger on other objects like particles. Only enable trigger on the capsule.
            bool collidedColliderType = (other is CapsuleCollider);

            // Reacts only to the capsule collider of the stealth player controlled on this
            // machine, so other colliders and remote players never start a local hack.
            bool collidedBySPlayerNetLocal = ((stealthPlayer && stealthPlayer.net) && stealthPlayer.net.isLocalPlayer &&
                other.gameObject == stealthPlayer.gameObject && collidedColliderType);

            // The stealth player's dimension flags must share at least one bit with this object's
            // flags, and the trigger must be enabled unless triggerRequireEnabled is false.
            bool onHackTrigger =
                ((enabled || !triggerRequireEnabled) && collidedBySPlayerNetLocal &&
                // Stealth in the same dimension as the trigger object. Two way trigger.
                (stealthPlayer.inv.Dimension & dimension) != 0);

            if (!stealthPlayer)
                return;

            PCStealthAction sPlayerAction = stealthPlayer.actions as PCStealthAction;

            if (onHackTrigger)
            {
                if (!sPlayerAction)
                    return;

                if (!sPlayerAction.isLocalPlayer)
                    return;

                // If local player triggered the event &&
                // This trigger is triggered not by minigame && (this trigger is the first one to start triggerOn || is sync minigame trigger)
                if (sPlayerAction && !sPlayerAction.isUsing && sPlayerAction.wasUsing &&
                        (currentActor == null || (minigame && minigame.syncMinigame))
                        )
                {
                    // Begin trigger on request.
                    if (!CanTriggerOn(sPlayerAction.gameObject))
                        return;

                    // The stealth player's own hack start is informed before the request goes out,
                    // using the modified delay and this triggerId.
                    sPlayerAction.OnStartHack(netNode, GetModifiedTriggerOnDelay(sPlayerAction.m_pcCtrl), triggerId);
                    SendTriggerHackMessage(NetPlayer.PCRole.Stealth);
                }
                
                // If local player finish using this object, canceled it before the animation stops (usePressed()) and it's not case by another hack trigger object already.
                if (sPlayerAction && !sPlayerAction.usePressed &&
                    !StopTrigger &&
                    (currentyTriggering) &&
                    currentActor != null && currentActor == stealthPlayer)
                {
                    sPlayerAction.OnStopHack(netNode, triggerId);
                    StopTriggerActivation(sPlayerAction.m_pcCtrl);
                }
            }
        }

        /// <summary>
        /// Fires the OnTriggerExit regardless if it's enabled or not
        /// </summary>
        private void OnTriggerExit(Collider other)
        {
            bool collidedBySPlayer = (stealthPlayer && other.gameObject == stealthPlayer.gameObject);

            if (!collidedBySPlayer)
                return;

            PCStealthAction sPlayerAction = stealthPlayer.actions as PCStealthAction;
            if (!sPlayerAction)
                return;

             NetNode nd = GetComponent<NetNode>();

            // Leaving the volume cancels the hack only when the stealth player is the actor
            // currently triggering this object.
            if (currentyTriggering &&
                currentActor != null && currentActor == stealthPlayer)
            {
                sPlayerAction.OnStopHack(nd, triggerId);
                StopTriggerActivation(sPlayerAction.m_pcCtrl);
            }
        }
        #endregion

        #region Message Senders

        /// <summary>
        /// Resolves the player object for the role; an unresolved role sends a null user.
        /// </summary>
        protected void SendTriggerHackMessage(NetPlayer.PCRole role) {
            PCController playerCtrl = PlayerData.GetPlayerControllerByRole(role);
            GameObject playerGO = playerCtrl ? playerCtrl.gameObject : null;

            /// If not a server or client, simulate message on yourself.
            if (!NetworkClient.active && !NetworkServer.active || isDebug) {
                Hack(playerGO);
            }
            else if (isClient)
            { 
                NetworkManager.singleton.client.Send((short)EventMsgType. TriggerHack,
                    new TriggerMessage(this.gameObject, playerGO, this.triggerId));
            }
        }

        /// <summary>
        /// Same routing as SendTriggerHackMessage, for the force-hack path.
        /// </summary>
        protected void SendTriggerForceHackMessage(NetPlayer.PCRole role)
        {
            PCController playerCtrl = PlayerData.GetPlayerControllerByRole(role);
            GameObject playerGO = playerCtrl ? playerCtrl.gameObject : null;

            /// If not a server or client, simulate message on yourself.
            if (!NetworkClient.active && !NetworkServer.active || isDebug)
            {
                ForceHack(playerGO);
            }
            else if (isClient)
            {
                NetworkManager.singleton.client.Send((short)EventMsgType.TriggerForceHack,
                    new TriggerMessage(this.gameObject, playerGO, this.triggerId));
            }
        }

        /// <summary>
        /// Same routing as SendTriggerHackMessage, for the unhack path.
        /// </summary>
        protected void SendTriggerUnhackMessage(NetPlayer.PCRole role)
        {
            PCController playerCtrl = PlayerData.GetPlayerControllerByRole(role);
            GameObject playerGO = playerCtrl ? playerCtrl.gameObject : null;

            /// If not a server or client, simulate message on yourself.
            if (!NetworkClient.active && !NetworkServer.active || isDebug) {
                Unhack(playerGO);
            }
            else if (isClient)
            { 
                NetworkManager.singleton.client.Send((short)EventMsgType.TriggerUnhack,
                    new TriggerMessage(this.gameObject, playerGO, this.triggerId));
            }
        }

        #endregion

        #region Message Handlers

        [Client]
        public static void OnTriggerClientHackMessage(NetworkMessage netMsg)
        {
            if (!NetworkClient.active)
            {
                Debug.LogWarning("[Client] function 'System.Void dradelin.Engine.Objects.Hackable::OnTriggerClientHackMessage(UnityEngine.Networking.NetworkMessage)' called on server");
                return;
            }

            // The message carries the trigger object's netId, the user's netId and the triggerId
            // that picks one Hackable when an object has several.
            TriggerMessage triggerMessage = netMsg.ReadMessage<TriggerMessage>();

            GameObject triggerObject = ClientScene.FindLocalObject(triggerMessage.netId);
            if (triggerObject == null)
                return;

            // Every Hackable on the object whose triggerId matches is applied, not only the first
            // one.
            Hackable[] hackables = triggerObject.GetComponents<Hackable>();
            foreach (Hackable h in hackables)
            {
                if (h != null && h.triggerId == triggerMessage.triggerId)
                {
                    GameObject otherObj = null;
                    // An empty or invalid user id leaves the user as null, and the hack is still
                    // applied.
                    if (!triggerMessage.userNetId.IsEmpty() && triggerMessage.userNetId != NetworkInstanceId.Invalid)
                        otherObj = ClientScene.FindLocalObject(triggerMessage.userNetId);
                    h._Hack(otherObj);
                }
            }
        }

        [Client]
        public static void OnTriggerClientUnhackMessage(NetworkMessage netMsg)
        {
            if (!NetworkClient.active)
            {
                Debug.LogWarning("[Client] function 'System.Void dradelin.Engine.Objects.Hackable::OnTriggerClientUnhackMessage(UnityEngine.Networking.NetworkMessage)' called on server");
                return;
            }

            TriggerMessage triggerMessage = netMsg.ReadMessage<TriggerMessage>();

            GameObject triggerObject = ClientScene.FindLocalObject(triggerMessage.netId);
            if (triggerObject == null)
                return;

            Hackable[] hackables = triggerObject.GetComponents<Hackable>();
            foreach (Hackable h in hackables)
            {
                if (h != null && h.triggerId == triggerMessage.triggerId)
                {
                    GameObject otherObj = null;
                    if (!triggerMessage.userNetId.IsEmpty() && triggerMessage.userNetId != NetworkInstanceId.Invalid)
                        otherObj = ClientScene.FindLocalObject(triggerMessage.userNetId);
                    h._Unhack(otherObj);
                }
            }
        }

        [Client]
        public static void OnTriggerClientForceHackMessage(NetworkMessage netMsg)
        {
            if (!NetworkClient.active)
            {
                Debug.LogWarning("[Client] function 'System.Void dradelin.Engine.Objects.Hackable::OnTriggerClientForceHackMessage(UnityEngine.Networking.NetworkMessage)' called on server");
                return;
            }

            TriggerMessage triggerMessage = netMsg.ReadMessage<TriggerMessage>();

            GameObject triggerObject = ClientScene.FindLocalObject(triggerMessage.netId);
            if (triggerObject == null)
                return;

            Hackable[] hackables = triggerObject.GetComponents<Hackable>();
            foreach (Hackable h in hackables)
            {
                if (h != null && h.triggerId == triggerMessage.triggerId)
                {
                    GameObject otherObj = null;
                    if (!triggerMessage.userNetId.IsEmpty() && triggerMessage.userNetId != NetworkInstanceId.Invalid)
                        otherObj = ClientScene.FindLocalObject(triggerMessage.userNetId);
                    h._ForceHack(otherObj);
                }
            }
        }

        [Server]
        public static void OnTriggerHackMessage(NetworkMessage netMsg)
        {
            if (!NetworkServer.active)
            {
                Debug.LogWarning("[Server] function 'System.Void dradelin.Engine.Objects.Hackable::OnTriggerHackMessage(UnityEngine.Networking.NetworkMessage)' called on client");
                return;
            }

            TriggerMessage triggerMessage = netMsg.ReadMessage<TriggerMessage>();

            // The server resolves the object from its own spawned objects, not through
            // ClientScene.
            GameObject triggerObject = NetworkServer.FindLocalObject(triggerMessage.netId);
            if (triggerObject == null)
                return;

            Hackable[] hackables = triggerObject.GetComponents<Hackable>();
            foreach (Hackable h in hackables)
            {
                if (h != null && h.triggerId == triggerMessage.triggerId)
                {
                    NetworkIdentity player = null;
                    // A user id that is not among the server's spawned objects leaves the user
                    // null instead of failing.
                    NetworkServer.objects.TryGetValue(triggerMessage.userNetId, out player);
                    GameObject playerObj = player ? player.gameObject : null;
                    // Hack re-validates on the server and broadcasts the result to all clients.
                    h.Hack(playerObj);
                }
            }
        }

        [Server]
        public static void OnTriggerForceHackMessage(NetworkMessage netMsg)
        {
            if (!NetworkServer.active)
            {
                Debug.LogWarning("[Server] function 'System.Void dradelin.Engine.Objects.Hackable::OnTriggerForceHackMessage(UnityEngine.Networking.NetworkMessage)' called on client");
                return;
            }

            TriggerMessage triggerMessage = netMsg.ReadMessage<TriggerMessage>();

            GameObject triggerObject = NetworkServer.FindLocalObject(triggerMessage.netId);
            if (triggerObject == null)
                return;

            Hackable[] hackables = triggerObject.GetComponents<Hackable>();
            foreach (Hackable h in hackables)
            {
                if (h != null && h.triggerId == triggerMessage.triggerId)
                {
                    NetworkIdentity player = null;
                    NetworkServer.objects.TryGetValue(triggerMessage.userNetId, out player);
                    GameObject playerObj = player ? player.gameObject : null;
                    h.ForceHack(playerObj);
                }
            }
        }

        [Server]
        public static void OnTriggerUnhackMessage(NetworkMessage netMsg)
        {
            if (!NetworkServer.active)
            {
                Debug.LogWarning("[Server] function 'System.Void dradelin.Engine.Objects.Hackable::OnTriggerUnhackMessage(UnityEngine.Networking.NetworkMessage)' called on client");
                return;
            }

            TriggerMessage triggerMessage = netMsg.ReadMessage<TriggerMessage>();

            GameObject triggerObject = NetworkServer.FindLocalObject(triggerMessage.netId);
            if (triggerObject == null)
                return;

            Hackable[] hackables = triggerObject.GetComponents<Hackable>();
            foreach (Hackable h in hackables)
            {
                if (h != null && h.triggerId == triggerMessage.triggerId)
                {
                    NetworkIdentity player = null;
                    NetworkServer.objects.TryGetValue(triggerMessage.userNetId, out player);
                    GameObject playerObj = player ? player.gameObject : null;
                    h.Unhack(playerObj);
                }
            }
        }

        #endregion

        #region UNET Serialization.
        private void UNetVersion()
        {
        }
        /// <summary>
        /// Adds no state of its own: it writes only what the base class writes and reports the
        /// base's changed flag.
        /// </summary>
        public override bool OnSerialize(NetworkWriter writer, bool forceAll)
        {
            bool changed = false;
            
            changed = base.OnSerialize(writer, forceAll) || changed;
            return changed;
        }
        public override void OnDeserialize(NetworkReader reader, bool initialState)
        {
            base.OnDeserialize(reader, initialState);
        }
        #endregion
    }
}
