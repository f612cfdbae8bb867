/*
 * A networked trigger that, while an alarm is raised, takes a device over from its Hackable and
 * Grabbable components and lets one player switch the alarm off through a minigame. Raising the
 * alarm goes from a client Command to the server and then to an RPC on every client. That RPC
 * picks the game dimension and the allowed player from the stealth flag, disables the other two
 * components and enables this one. Stopping starts from the hacker's click or the local stealth
 * player's collider, which send a TriggerMessage to the server. The server handler resolves both
 * network ids and broadcasts RpcAlarmDisable, whose TriggerOn coroutine runs the minigame, and
 * every outcome releases the user through EndTriggerOn.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using dradelin.Engine.Actors.PC;
using dradelin.Engine.Networking;
using dradelin.Game;
using dradelin.Game.Actors.PC;
using dradelin.Game.Networking;
using dradelin.Game.Objects;

namespace dradelin.Engine.Objects
{
    [AddComponentMenu("evlaVex/Objects/AlarmDisabler")]
    public class AlarmDisabler : Trigger
    {
        public AlarmHandler alarmHandler
        {
            get;
            set;
        }

        /// <summary>
        /// Replaces the click actions so that only trigger-on remains. It sends a stop request for
        /// the hacker role only when the hacker's inventory dimension exactly equals this device's
        /// dimension, and its availability comes from CanTriggerOn(null). Nulling the force-on and
        /// off actions leaves no other click path.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            clickTriggerOn = new TriggerAction(triggerOnLabel,
                          ()=> 
                              {
                                  if(hackerPlayer.inv.Dimension == dimension)
                                  {
                                      SendTriggerStopAlarmMessage(NetPlayer.PCRole.Hacker);
                                  }
                              },
                          ()=> CanTriggerOn(null));
            clickForceTriggerOn = null;
            clickTriggerOff = null;

            // The handler is removed again in OnDestroy; without that, the static event would keep
            // calling into a destroyed component.
            GameEvents.GameStarted += HandleGameStart;
        }

        protected override void OnDestroy()
        {
            GameEvents.GameStarted -= HandleGameStart;

            base.OnDestroy();
        }

        private Hackable m_hackable;
        private Grabbable m_grabbable;
        /// <summary>
        /// Whether Hackable was enabled before the alarm disabled it. ReenableTriggers turns
        /// Hackable back on only when this is true.
        /// </summary>
        private bool m_hackableActivated;
        private bool m_grabbableActivated;
        /// <summary>
        /// Set from the alarm's stealth flag. BeginTriggerOn uses it to admit only the stealth
        /// player on a stealth alarm and only the hacker otherwise.
        /// </summary>
        private bool m_isStealth;
        /// <summary>
        /// User of the current TriggerOn run, kept so the minigame outcome methods can remove and
        /// end that same user; each outcome resets it to null.
        /// </summary>
        private GameObject userGo;

        /// <summary>
        /// Components are looked up at game start, and the device starts disabled until an alarm
        /// enables it.
        /// </summary>
        protected void HandleGameStart()
        {
            m_hackable = GetComponent<Hackable>();
            m_grabbable = GetComponent<Grabbable>();
            Disable();
        }

        /// <summary>
        /// Only the stealth flag travels through the Command and the RPC to _EnableAlarm on every
        /// client.
        /// </summary>
        public void EnableAlarm(bool isStealth,AlarmDisabler otherDevice)
        {
            CallCmdEnableAlarm(isStealth);
        }

        /// <summary>
        /// Example: isStealth true gives Dimension1 and m_isStealth true, so only the stealth
        /// player passes BeginTriggerOn; false gives Dimension2 for the hacker.
        /// </summary>
        public void _EnableAlarm(bool isStealth)
        {
            m_isStealth = isStealth;

            if(isStealth){
                dimension = GameTypes.GameSpace.Dimension1;
            }else{
                dimension = GameTypes.GameSpace.Dimension2;
            }

            //Warning for multiple enable
            if(enabled)
            {
                // A second enable updates the dimension and flag above but returns before touching
                // the components. This keeps the enabled states saved on the first call from being
                // overwritten by the already-disabled states.
                return;
            }

            //Disable Hackable component
            if(m_hackable)
            {
                // Saving the state before Disable lets ReenableTriggers restore Hackable only if
                // it was on.
                m_hackableActivated = m_hackable.enabled;
                m_hackable.Disable();
            }

            if(m_grabbable)
            {
                m_grabbableActivated = m_grabbable.enabled;
                m_grabbable.Disable();
            }

            //Enable itself
            Enable();
        }

        /// <summary>
        /// Disables the device if needed, forces TriggerOff, and after TIMER_AFTER_STOP seconds
        /// hands control back to the Grabbable and Hackable components.
        /// </summary>
        public void DisableAlarm()
        {
            if(enabled)
            {
                Disable();
            }

            triggerState = ETriggerState.TriggerOff;
            StartCoroutine(ReenableTriggers());
        }

        /// <summary>
        /// Grabbable is re-enabled whenever it exists. Hackable is re-enabled and made interactive
        /// again only if it had been enabled when the alarm began, and both saved flags are
        /// cleared.
        /// </summary>
        public IEnumerator ReenableTriggers()
        {
            yield return new WaitForSeconds(TIMER_AFTER_STOP);
            //Enable Grabbable component
            if(m_grabbable)
            {
                m_grabbable.Enable();
                m_grabbableActivated = false;
            }

            //Enable Hackable component
            if(m_hackableActivated && m_hackable != null)
            {
                m_hackable.Enable();
                m_hackable.EnableBackInteractive();
                m_hackableActivated = false;
            }
        }

        /// <summary>
        /// Server only. A dedicated server is not a client, so it runs _AlarmDisable itself because
        /// a ClientRpc does not execute there, while a host gets it through the RPC. The user must
        /// carry a NetworkIdentity, since its netId is what the RPC sends.
        /// </summary>
        public void AlarmDisable(GameObject user)
        {
            if (!isServer) return;

            if (!isClient)
                _AlarmDisable(user);

            CallRpcAlarmDisable(user.GetComponent<NetworkIdentity>().netId);
        }

        public void SetAlarmState(bool isOnAlarm){

        }

        #region Networking

        /// <summary>
        /// Delay in seconds between DisableAlarm and the components being re-enabled.
        /// </summary>
        private const float TIMER_AFTER_STOP = 1.0f;

        /// <summary>
        /// Last value received by RpcotifyCancel.
        /// </summary>
        private bool syncCancel;

        /// <summary>
        /// Runs on the server and only forwards the flag as an RPC, so every client, host included,
        /// applies _EnableAlarm.
        /// </summary>
        [Command]
        public void CmdEnableAlarm(bool isStealth)
        {
            CallRpcEnableAlarm(isStealth);
        }

        [ClientRpc]
        public void RpcEnableAlarm(bool isStealth)
        {
            _EnableAlarm(isStealth);
        }

        [Command]
        void CmdNotifyCancel(bool b)
        {
            CallRpcotifyCancel(b);
        }

        /// <summary>
        /// Runs on each client. When cancelling, the current actor gets a stop-waiting message and
        /// its actions are re-enabled. With no current actor, Player1's actions are re-enabled
        /// instead, whatever the flag.
        /// </summary>
        [ClientRpc]
        public void RpcotifyCancel(bool b)
        {
            Debug.Log("RPCCANCEL");
            syncCancel = b;
            if(syncCancel && currentActor)
            {
                currentActor.SendMessage("DoTriggerStopMinigameWaiting", false, SendMessageOptions.DontRequireReceiver);
                if(currentActor && currentActor.actions)
                {
                    currentActor.actions.disabled = false;
                }
            }

            if(!currentActor)
            {
                PCController pcController = PlayerData.GetPlayerControllerById(PCController.PlayerId.Player1);
                if(pcController && pcController.actions)
                {
                    pcController.actions.disabled = false;
                }
            }
        }

        /// <summary>
        /// Server handler for the stop-alarm TriggerMessage. Both the device's and the user's net
        /// ids must resolve to live objects in NetworkServer.objects, and the device must carry an
        /// AlarmDisabler; otherwise the message is dropped silently.
        /// </summary>
        [Server]
        public static void OnTriggerStopAlarmMessage(NetworkMessage netMsg)
        {
            TriggerMessage msg = netMsg.ReadMessage<TriggerMessage>();

            NetworkIdentity adIdentity;
            NetworkIdentity id;
            if (!NetworkServer.objects.TryGetValue(msg.netId, out adIdentity) || !adIdentity ||
                !NetworkServer.objects.TryGetValue(msg.userNetId, out id) || !id)
                return;

            AlarmDisabler _adObject = adIdentity.GetComponent<AlarmDisabler>();
            if (!_adObject)
                return;
            GameObject triggerGo = id.gameObject;
            GameObject userGo = id.gameObject;

            _adObject.AlarmDisable(userGo);
        }

        /// <summary>
        /// Uses the same lookup as the stop-alarm handler, but broadcasts a cancel to all clients
        /// instead of starting the trigger.
        /// </summary>
        [Server]
        public static void OnTriggerStopMinigameMessage(NetworkMessage netMsg)
        {
            TriggerMessage msg = netMsg.ReadMessage<TriggerMessage>();

            NetworkIdentity adIdentity;
            NetworkIdentity userIdentity;
            if (!NetworkServer.objects.TryGetValue(msg.netId, out adIdentity) || !adIdentity ||
                !NetworkServer.objects.TryGetValue(msg.userNetId, out userIdentity) || !userIdentity)
                return;

            AlarmDisabler _adObject = adIdentity.GetComponent<AlarmDisabler>();
            if (!_adObject)
                return;
            GameObject triggerGo = userIdentity.gameObject;

            _adObject.CallRpcotifyCancel(true);
        }

        /// <summary>
        /// Resolves the user from its netId in this client's local scene before starting the
        /// trigger.
        /// </summary>
        [ClientRpc]
        protected void RpcAlarmDisable(NetworkInstanceId netId )
        {
            _AlarmDisable(ClientScene.FindLocalObject(netId));
        }
        #endregion

        /// <summary>
        /// The GameObject is activated first because Unity cannot start a coroutine on an inactive
        /// object.
        /// </summary>
        protected void _AlarmDisable(GameObject user)
        {
            gameObject.SetActive(true);
            StartCoroutine(TriggerOn(user));
        }


        #region overrides of Trigger

        /// <summary>
        /// Rejects the user when the base reports the trigger busy, when the stealth player meets a
        /// hacker alarm, when the hacker meets a stealth alarm, or when the device is disabled. The
        /// role checks read currentActor after the base call.
        /// </summary>
        protected override bool BeginTriggerOn(GameObject user)
        {
            if (!base.BeginTriggerOn(user)) // trigger already on
                return false;
            
            if(currentActor == stealthPlayer && !m_isStealth)
                return false;

            if(currentActor == hackerPlayer && m_isStealth)
                return false;

            if(!enabled)
                return false;
            
            return true;
        }

        /// <summary>
        /// Only the stealth player or the hacker enters the minigame; any other actor only receives
        /// the waiting message.
        /// </summary>
        protected override IEnumerator TriggerOn(GameObject user)
        {
            if (!BeginTriggerOn(user)) yield break;

            if (triggerOnStartAudio)
                triggerOnStartAudio.Play(null);

            AddTriggerUser(user);
            userGo = user;
            
            //hide indicator;
            if(currentActor != null && currentActor == stealthPlayer)
            {
                // The stealth player is sent this device's position through UpdateAwarness.
                currentActor.SendMessage("UpdateAwarness", transform.position, SendMessageOptions.DontRequireReceiver);
            }
            
            if(currentActor)
                currentActor.SendMessage("DoTriggerMinigameWaiting", false, SendMessageOptions.DontRequireReceiver); 

            if(currentActor == stealthPlayer || currentActor == hackerPlayer)
            {
                if(minigame != null)
                    yield return StartCoroutine(HandleMinigame(user));
            }

        }//TriggerOn

        /// <summary>
        /// Polls once per frame until the minigame stops running or reports completion, then picks
        /// one outcome. Success leads to MinigameSuccess, completion without success to
        /// MinigameFail, and running cleared before completion, as OnMinigameLeft does, to
        /// LeftMinigame. Example: completed true and success false gives MinigameFail.
        /// </summary>
        protected override IEnumerator HandleMinigame(GameObject user)
        {
            if (!minigame) yield break;

            OnMinigameStart();

            minigame.minigameRunning = true;
            if(currentActor)
                currentActor.SendMessage("DoTriggerMinigame", minigame, SendMessageOptions.DontRequireReceiver);

            coProcessMinigame = true;
            while (minigame.minigameRunning)
            {
                if (minigame.minigameCompleted)
                    break;

                yield return null;
            }
            coProcessMinigame = false;
            // Running is also cleared here, so an exit through completion leaves the minigame
            // marked stopped.
            minigame.minigameRunning = false;
            
            if (minigame.minigameSuccess)
            {
                MinigameSuccess();
                yield break;
            }

            if(minigame.minigameCompleted)
            {
                MinigameFail();
                yield break;
            }

            LeftMinigame();
        }//HandleMimigame

        /// <summary>
        /// currentyTriggering is cleared on every call, but the state drops to TriggerOff only when
        /// the base end succeeds, so the device cannot be activated again.
        /// </summary>
        protected override bool EndTriggerOn(GameObject user)
        {
            bool b = base.EndTriggerOn(user);

            currentyTriggering = false;
            if (b)
                triggerState = ETriggerState.TriggerOff; //trigger can't be activated anymore next time

            return b;
        }

        /// <summary>
        /// Nothing is sent when neither client nor server is active, or in debug. Otherwise a
        /// client sends a TriggerMessage holding this object, the role's player (null when no
        /// controller has that role) and triggerId.
        /// </summary>
        protected void SendTriggerStopAlarmMessage(NetPlayer.PCRole role)
        {
            PCController pc = PlayerData.GetPlayerControllerByRole(role);
            GameObject u = pc ? pc.gameObject : null;

            if ((!NetworkClient.active && !NetworkServer.active) || isDebug)
            {
            }
            else if (isClient)
            {
                NetworkManager.singleton.client.Send(61, new TriggerMessage(this.gameObject, u, triggerId));
            }
        }//SendTriggerMessage

        /// <summary>
        /// Uses the same checks and payload as SendTriggerStopAlarmMessage, sent under a different
        /// message type.
        /// </summary>
        protected void SendTriggerStopMinigameMessage(NetPlayer.PCRole role)
        {
            PCController pc = PlayerData.GetPlayerControllerByRole(role);
            GameObject u = pc ? pc.gameObject : null;

            if ((!NetworkClient.active && !NetworkServer.active) || isDebug)
            {
            }
            else if (isClient)
            {
                NetworkManager.singleton.client.Send(63, new TriggerMessage(this.gameObject, u, triggerId));
            }
        }//SendTriggerMessage

        #endregion

        #region MinigameOverride

        public override void OnMinigameEnd(bool success)
        {
            base.OnMinigameEnd(success);
        }

        /// <summary>
        /// Leaving only clears minigameRunning. HandleMinigame sees this on its next frame and,
        /// with no completion, runs LeftMinigame.
        /// </summary>
        public override void OnMinigameLeft()
        {
            if(minigame)
                minigame.minigameRunning = false;
        }

        /// <summary>
        /// Stops the actor's waiting state and releases the user; the trigger state changes only
        /// through EndTriggerOn.
        /// </summary>
        private void LeftMinigame()
        {
            if(currentActor)
                currentActor.SendMessage("DoTriggerStopMinigameWaiting", false, SendMessageOptions.DontRequireReceiver);
            currentyTriggering = false;
            RemoveTriggerUser(userGo);
            EndTriggerOn(userGo);
            userGo = null;
        }

        /// <summary>
        /// TriggerOn is set before EndTriggerOn, which then switches the state to TriggerOff if the
        /// base end succeeds. The user is re-added when currentActor is null, before the success
        /// events and TriggerOnSuccess run.
        /// </summary>
        private void MinigameSuccess()
        {
            triggerState = ETriggerState.TriggerOn; //trigger is self activating only once
            changedOnceAlready = true;

            if(currentActor == null)
                AddTriggerUser(userGo);

            if ( onTriggerOnEvent != null && onTriggerOnEvent.List != null && onTriggerOnEvent.List.Count > 0)
                UIEventDelegate.EventDelegate.Execute(onTriggerOnEvent.List);

            currentyTriggering = false;

            TriggerOnSuccess();

            RemoveTriggerUser(userGo);
            EndTriggerOn(userGo);
            userGo = null;
            
        }

        /// <summary>
        /// A failed minigame scores FailedHack at the device position for the actor's role, then
        /// fires the fail events and releases the user like the other outcomes.
        /// </summary>
        private void MinigameFail()
        {
            if(currentActor)
                currentActor.SendMessage("DoTriggerStopMinigameWaiting", false, SendMessageOptions.DontRequireReceiver);

            if(currentActor && currentActor.actions)
            {
                ScoreManager.UpdateScore(ScoreManager.ScoreType.FailedHack, transform.position,
                                    currentActor.actions.role);
            }

            if ( onMinigameFail != null && onMinigameFail.List != null && onMinigameFail.List.Count > 0)
                UIEventDelegate.EventDelegate.Execute(onMinigameFail.List);
  
            currentyTriggering = false;
            RemoveTriggerUser(userGo);
            EndTriggerOn(userGo);
            userGo = null;
        }


        #endregion



        #region Collisions

        /// <summary>
        /// Client side: only the local stealth player's capsule collider counts, and its inventory
        /// dimension must share a flag with the device's. Example: a Dimension1 alarm and a player
        /// whose Dimension includes Dimension1 give a non-None AND, so the check passes. The
        /// message goes out only when the stealth action is no longer in use but was in use before.
        /// </summary>
        private void OnTriggerEnter(Collider other)
        {
            if (!isClient) return;
            if (!enabled)
                return;

            CapsuleCollider col = other as CapsuleCollider;
            bool isCollisionOk = (stealthPlayer && stealthPlayer.net && stealthPlayer.net.isLocalPlayer && other.gameObject == stealthPlayer.gameObject && col);
         
            bool doSend = enabled &&
                isCollisionOk &&
                 ((stealthPlayer.inv.Dimension & dimension) != GameTypes.GameSpace.None);

                if (doSend)
                {
                    PCStealthAction posStealth = stealthPlayer.actions as PCStealthAction;
                    if (posStealth && !posStealth.isUsing && posStealth.wasUsing)
                    {
                        SendTriggerStopAlarmMessage(NetPlayer.PCRole.Stealth);
                    }
                }
        }

        /// <summary>
        /// Repeats the enter check on every physics step inside the collider, so releasing the
        /// action while standing in the zone also sends the stop request.
        /// </summary>
        private void OnTriggerStay(Collider other)
        {
            if (!isClient) return;
            if (!enabled)
                return;

            CapsuleCollider col = other as CapsuleCollider;
            bool isCollisionOk = (stealthPlayer && stealthPlayer.net && stealthPlayer.net.isLocalPlayer && other.gameObject == stealthPlayer.gameObject && col);

            bool doSend = enabled &&
                isCollisionOk &&
                 ((stealthPlayer.inv.Dimension & dimension) != GameTypes.GameSpace.None);

            if (doSend)
            {
                PCStealthAction posStealth = stealthPlayer.actions as PCStealthAction;
                if (posStealth && !posStealth.isUsing && posStealth.wasUsing)
                {
                    SendTriggerStopAlarmMessage(NetPlayer.PCRole.Stealth);
                }
            }
        }

        #endregion

        /// <summary>
        /// Server-side receiver for CmdEnableAlarm: it refuses when no server is active, otherwise
        /// reads the bool and runs the command.
        /// </summary>
        protected static void InvokeCmdCmdEnableAlarm(NetworkBehaviour obj, NetworkReader reader)
        {
            if (!NetworkServer.active)
            {
                Debug.LogError("Command CmdEnableAlarm called on client.");
                return;
            }
            ((AlarmDisabler)obj).CmdEnableAlarm(reader.ReadBoolean());
        }

        /// <summary>
        /// On a host the command runs directly. A pure client writes a short 0, the Command message
        /// type, the kCmdCmdEnableAlarm key, this object's netId and the flag, then sends them on
        /// channel 0.
        /// </summary>
        public void CallCmdEnableAlarm(bool isStealth)
        {
            if (!NetworkClient.active)
            {
                Debug.LogError("Command function CmdEnableAlarm called on server.");
                return;
            }
            if (isServer)
            {
                CmdEnableAlarm(isStealth);
                return;
            }
            NetworkWriter networkWriter = new NetworkWriter();
            networkWriter.Write((short)0);
            networkWriter.Write((short)MsgType.Command);
            networkWriter.WritePackedUInt32((uint)kCmdCmdEnableAlarm);
            networkWriter.Write(GetComponent<NetworkIdentity>().netId);
            networkWriter.Write(isStealth);
            SendCommandInternal(networkWriter, 0, "CmdEnableAlarm");
        }

        /// <summary>
        /// Client-side receiver that reads the single bool written by CallRpcEnableAlarm.
        /// </summary>
        protected static void InvokeRpcRpcEnableAlarm(NetworkBehaviour obj, NetworkReader reader)
        {
            if (!NetworkClient.active)
            {
                Debug.LogError("RPC RpcEnableAlarm called on server.");
                return;
            }
            ((AlarmDisabler)obj).RpcEnableAlarm(reader.ReadBoolean());
        }

        /// <summary>
        /// Server only: writes the same layout as the command, with the Rpc type and key, so each
        /// client's InvokeRpcRpcEnableAlarm receives it.
        /// </summary>
        public void CallRpcEnableAlarm(bool isStealth)
        {
            if (!NetworkServer.active)
            {
                Debug.LogError("RPC Function RpcEnableAlarm called on client.");
                return;
            }
            NetworkWriter networkWriter = new NetworkWriter();
            networkWriter.Write((short)0);
            networkWriter.Write((short)MsgType.Rpc);
            networkWriter.WritePackedUInt32((uint)kRpcRpcEnableAlarm);
            networkWriter.Write(GetComponent<NetworkIdentity>().netId);
            networkWriter.Write(isStealth);
            SendRPCInternal(networkWriter, 0, "RpcEnableAlarm");
        }

        protected static void InvokeCmdCmdNotifyCancel(NetworkBehaviour obj, NetworkReader reader)
        {
            if (!NetworkServer.active)
            {
                Debug.LogError("Command CmdNotifyCancel called on client.");
                return;
            }
            ((AlarmDisabler)obj).CmdNotifyCancel(reader.ReadBoolean());
        }

        /// <summary>
        /// Uses the same host shortcut and message layout as CallCmdEnableAlarm, carrying the
        /// cancel flag.
        /// </summary>
        public void CallCmdNotifyCancel(bool b)
        {
            if (!NetworkClient.active)
            {
                Debug.LogError("Command function CmdNotifyCancel called on server.");
                return;
            }
            if (isServer)
            {
                CmdNotifyCancel(b);
                return;
            }
            NetworkWriter networkWriter = new NetworkWriter();
            networkWriter.Write((short)0);
            networkWriter.Write((short)MsgType.Command);
            networkWriter.WritePackedUInt32((uint)kCmdCmdNotifyCancel);
            networkWriter.Write(GetComponent<NetworkIdentity>().netId);
            networkWriter.Write(b);
            SendCommandInternal(networkWriter, 0, "CmdNotifyCancel");
        }

        protected static void InvokeRpcRpcotifyCancel(NetworkBehaviour obj, NetworkReader reader)
        {
            if (!NetworkClient.active)
            {
                Debug.LogError("RPC RpcotifyCancel called on server.");
                return;
            }
            ((AlarmDisabler)obj).RpcotifyCancel(reader.ReadBoolean());
        }

        /// <summary>
        /// Server-only broadcast of the cancel flag to every client.
        /// </summary>
        public void CallRpcotifyCancel(bool b)
        {
            if (!NetworkServer.active)
            {
                Debug.LogError("RPC Function RpcotifyCancel called on client.");
                return;
            }
            NetworkWriter networkWriter = new NetworkWriter();
            networkWriter.Write((short)0);
            networkWriter.Write((short)MsgType.Rpc);
            networkWriter.WritePackedUInt32((uint)kRpcRpcotifyCancel);
            networkWriter.Write(GetComponent<NetworkIdentity>().netId);
            networkWriter.Write(b);
            SendRPCInternal(networkWriter, 0, "RpcotifyCancel");
        }

        protected static void InvokeRpcRpcAlarmDisable(NetworkBehaviour obj, NetworkReader reader)
        {
            if (!NetworkClient.active)
            {
                Debug.LogError("RPC RpcAlarmDisable called on server.");
                return;
            }
            ((AlarmDisabler)obj).RpcAlarmDisable(reader.ReadNetworkId());
        }

        /// <summary>
        /// Writes the user's NetworkInstanceId as the argument, which InvokeRpcRpcAlarmDisable
        /// reads back with ReadNetworkId.
        /// </summary>
        public void CallRpcAlarmDisable(NetworkInstanceId netId)
        {
            if (!NetworkServer.active)
            {
                Debug.LogError("RPC Function RpcAlarmDisable called on client.");
                return;
            }
            NetworkWriter networkWriter = new NetworkWriter();
            networkWriter.Write((short)0);
            networkWriter.Write((short)MsgType.Rpc);
            networkWriter.WritePackedUInt32((uint)kRpcRpcAlarmDisable);
            networkWriter.Write(GetComponent<NetworkIdentity>().netId);
            networkWriter.Write(netId);
            SendRPCInternal(networkWriter, 0, "RpcAlarmDisable");
        }

        /// <summary>
        /// These keys are written into outgoing messages and registered below; the sent and
        /// registered values must match for a message to reach its Invoke method.
        /// </summary>
        static int kCmdCmdEnableAlarm = 1255693683;
        static int kRpcRpcEnableAlarm = -542730275;
        static int kCmdCmdNotifyCancel = -818727714;
        static int kRpcRpcotifyCancel = -1073948224;
        static int kRpcRpcAlarmDisable = -340057112;
        /// <summary>
        /// Runs once for the type before first use and registers each Invoke method under its key,
        /// so incoming commands and RPCs for AlarmDisabler are dispatched to them.
        /// </summary>
        static AlarmDisabler()
        {
            NetworkBehaviour.RegisterCommandDelegate(typeof(AlarmDisabler), kCmdCmdEnableAlarm, new NetworkBehaviour.CmdDelegate(InvokeCmdCmdEnableAlarm));
            NetworkBehaviour.RegisterRpcDelegate(typeof(AlarmDisabler), kRpcRpcEnableAlarm, new NetworkBehaviour.CmdDelegate(InvokeRpcRpcEnableAlarm));
            NetworkBehaviour.RegisterCommandDelegate(typeof(AlarmDisabler), kCmdCmdNotifyCancel, new NetworkBehaviour.CmdDelegate(InvokeCmdCmdNotifyCancel));
            NetworkBehaviour.RegisterRpcDelegate(typeof(AlarmDisabler), kRpcRpcotifyCancel, new NetworkBehaviour.CmdDelegate(InvokeRpcRpcotifyCancel));
            NetworkBehaviour.RegisterRpcDelegate(typeof(AlarmDisabler), kRpcRpcAlarmDisable, new NetworkBehaviour.CmdDelegate(InvokeRpcRpcAlarmDisable));
            NetworkCRC.RegisterBehaviour("AlarmDisabler", 0);
        }
    }
}
