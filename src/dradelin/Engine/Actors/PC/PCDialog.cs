/*
 * Shows speech bubbles between the two player characters and sends an automatic reply from the
 * partner. Escape, jail and silent-alarm events on the local player pick a random dialog id and
 * send it as a command. The server relays it as an RPC to every client, where RpcSendMessage looks
 * up the line and spawns a bubble. A first message also starts a coroutine that, after answerTime,
 * asks the partner's PCDialog to send the reply line of the same id through the same command and
 * RPC path. The static constructor registers the command and RPC keys so that incoming network
 * messages reach the invoke methods.
 */
using UnityEngine;
using UnityEngine.Networking;
using dradelin.Game;
using dradelin.Game.Networking;
using dradelin.Game.ExternalFiles;
using dradelin.Game.Narrative;
using System.Collections;

namespace dradelin.Engine.Actors.PC
{
    [AddComponentMenu("xlDev/Actors/PC/PCDialog")]
    public class PCDialog : ActorDialog
    {

        /// <summary>
        /// These values travel over the network as ints, so the order of the members fixes the
        /// values both sides must agree on.
        /// </summary>
        public enum MessageType
        {
            LiberateMate,
            InJail,
            SilentAlarm,
        }

        /// <summary>
        /// Seconds each bubble stays up; passed to SpawnBubble.
        /// </summary>
        public float bubbleDuration = 3f;
        /// <summary>
        /// Delay in seconds between a message and the partner's automatic reply.
        /// </summary>
        public float answerTime = 1.5f;

        public string[] communicationDialogs;
        PCController pcCtrl;
        /// <summary>
        /// The partner's dialog component, set at game start and used only to trigger replies.
        /// </summary>
        PCDialog otherPlayerDialog;

        public HudMessageBubble messageBubble { get; set; }
        
        protected override void Start()
        {
            // pcCtrl is looked up in Start, so any handler that runs before Start sees it as null.
            pcCtrl = GetComponent<PCController>();
        }

        void Awake()
        {
            GameEvents.GameStarted += HandleGameStarted;
            GameEvents.PlayerEscaped += HandlePlayerEscaped;
            GameEvents.PlayerInJail += HandlePlayerInJail;
        }

        private void OnDestroy()
        {
            GameEvents.PlayerInJail -= HandlePlayerInJail;
            GameEvents.PlayerEscaped -= HandlePlayerEscaped;
            GameEvents.GameStarted -= HandleGameStarted;
        }
        /// <summary>
        /// Find the other PC script to communicate with.
        /// </summary>
        void HandleGameStarted()
        {
            // A stealth controller fails the first test and links to the hacker, while any other
            // controller links to the stealth one. Without pcCtrl, no partner is set and no
            // replies are sent.
            if (pcCtrl && PlayerData.stealth != pcCtrl)
            {
                otherPlayerDialog = PlayerData.stealth.GetComponent<PCDialog>();
            }
            else if (pcCtrl && PlayerData.hacker != pcCtrl)
            {
                otherPlayerDialog = PlayerData.hacker.GetComponent<PCDialog>();
            }
        }
        void HandlePlayerEscaped(PCController player)
        {
            // Every PCDialog receives these static events, but only the local player's instance
            // reacts.
            if (!isLocalPlayer)
                return;

            // CommunicationManager.CanTalk gates all three event handlers, so none of them sends a
            // line when it returns false.
            if (!CommunicationManager.CanTalk())
                return; // Dialogs have to be selected in account options

            // The liberation line is sent only when the escaped player is not this character,
            // meaning the partner got out.
            if (player && pcCtrl && pcCtrl != player)
            {
                int randomDialogID = CommunicationBubbleFile.GetPlayerLiberateMateRandomID(IsStealth());
                CallCmdSendMessage(IsStealth(), randomDialogID, (int)MessageType.LiberateMate, false);
            }
        }

        void HandlePlayerInJail(PCController player)
        {
            if (!isLocalPlayer)
                return;

            if (!CommunicationManager.CanTalk())
                return; // Dialogs have to be selected in account options

            // Unlike the escape case, the jail line is sent only when this character is the one
            // jailed.
            if (player && pcCtrl && pcCtrl == player)
            {
                int randomDialogID = CommunicationBubbleFile.GetPlayerInJailRandomID(IsStealth());
                CallCmdSendMessage(IsStealth(), randomDialogID, (int)MessageType.InJail, false);
            }
        }

        public void HandleSilentAlarm(PCController player)
        {
            if (!isLocalPlayer)
                return;

            if (!CommunicationManager.CanTalk())
                return; // Dialogs have to be selected in account options

            // This handler is public so callers can raise it directly, and it sends only when the
            // given player is this character.
            if (player && pcCtrl && pcCtrl == player)
            {
                int randomDialogID = CommunicationBubbleFile.GetPlayerSilentAlarmRandomID(IsStealth());
                CallCmdSendMessage(IsStealth(), randomDialogID, (int)MessageType.SilentAlarm, false);
            }
        }

        bool IsStealth()
        {
            if (pcCtrl && pcCtrl.actions && pcCtrl.actions.role == NetPlayer.PCRole.Stealth)
            {
                return true;            
            }
            return false;
        }

        public void SendDialogMessage(bool isStealth, int id, int messageType, bool isAnswer)
        {
            // Replies pass through here. A copy without authority, or one not owned by the local
            // player, does nothing, so of all the clients running AnswerCoroutine only the
            // partner's owner sends the reply.
            if (!hasAuthority || !isLocalPlayer)
                return;

            CallCmdSendMessage(isStealth, id, messageType, isAnswer);
        }

        [Command]
        void CmdSendMessage(bool isStealth, int id, int messageType, bool isAnswer)
        {
            // Runs on the server and rebroadcasts the same four values to every client.
            CallRpcSendMessage(isStealth, id, messageType, isAnswer);
        }

        [ClientRpc]
        void RpcSendMessage(bool isStealth, int id, int messageType, bool isAnswer)
        {
            string text = string.Empty;
            int messageIndex = 0;
            if (isAnswer)
            {
                // Index 0 of a dialog entry is the opening line and index 1 is the reply; for
                // example, an answer to id 4 shows entry 4's second string.
                messageIndex = 1;
            }
            switch (messageType)
            {
                case (int)MessageType.LiberateMate:
                    string[] tabString = CommunicationBubbleFile.GetPlayerLiberateMate(id, isStealth);
                    // A missing or too short entry leaves text empty, which TellMessage then
                    // ignores.
                    if (tabString != null && tabString.Length>0 && tabString.Length > messageIndex)
                    {
                        text = CommunicationBubbleFile.GetPlayerLiberateMate(id, isStealth)[messageIndex];
                    }
                    break;
                case (int)MessageType.InJail:
                    tabString = CommunicationBubbleFile.GetPlayerInJail(id, isStealth);
                    if (tabString != null && tabString.Length > 0 && tabString.Length > messageIndex)
                    {
                        text = CommunicationBubbleFile.GetPlayerInJail(id, isStealth)[messageIndex];
                    }
                    break;
                case (int)MessageType.SilentAlarm:
                    tabString = CommunicationBubbleFile.GetPlayerSilentAlarm(id, isStealth);
                    if (tabString != null && tabString.Length > 0 && tabString.Length > messageIndex)
                    {
                        text = CommunicationBubbleFile.GetPlayerSilentAlarm(id, isStealth)[messageIndex];
                    }
                    break;
            }
            if (!isAnswer)
            {
                TellMessage(text);
                // Every client starts this coroutine for a first message, and the reply flag stops
                // an answer from triggering another answer.
                StartCoroutine(AnswerCoroutine(isStealth, id, messageType));
            }
            else
            {
                TellMessage(text);
            }
        }

        void TellMessage(string text)
        {
            // Null, empty and single-space lines show no bubble.
            if (text == null || text == string.Empty || text == " ")
                return;

            if (!pcCtrl || !pcCtrl.actions)
                return;

            // The third SpawnBubble argument is true only on the local player's copy.
            if (pcCtrl.actions.isLocalPlayer)
            {
                if (pcCtrl.actions.role == NetPlayer.PCRole.Stealth)
                {
                    // Stealth bubbles anchor to the character's head, or to the actions' transform
                    // when there is no head.
                    messageBubble.SpawnBubble(pcCtrl, text, true, bubbleDuration, false, pcCtrl.actions.charHead != null ? pcCtrl.actions.charHead.transform : pcCtrl.actions.transform);
                }
                else
                {
                    // The hacker's bubble gets no anchor transform and passes true as the fifth
                    // argument instead.
                    messageBubble.SpawnBubble(pcCtrl, text, true, bubbleDuration, true, null);
                }
            }
            else
            {
                if (pcCtrl.actions.role == NetPlayer.PCRole.Stealth)
                {
                    messageBubble.SpawnBubble(pcCtrl, text, false, bubbleDuration, false, pcCtrl.actions.charHead != null ? pcCtrl.actions.charHead.transform : pcCtrl.actions.transform);
                }
                else
                {
                    messageBubble.SpawnBubble(pcCtrl, text, false, bubbleDuration, true, null);
                }
            }            
        }

        IEnumerator AnswerCoroutine(bool isStealth, int id, int messageType)
        {
            yield return new WaitForSeconds(answerTime);
            if (otherPlayerDialog)
            {
                // The role flag is inverted because the partner speaks the reply; the id and type
                // stay the same and isAnswer is set.
                otherPlayerDialog.SendDialogMessage(!isStealth, id, messageType, true);
            }
        }

        protected static void InvokeCmdCmdSendMessage(NetworkBehaviour obj, NetworkReader reader)
        {
            // Commands run only where a server is active; anywhere else the call is logged and
            // dropped.
            if (!NetworkServer.active)
            {
                Debug.LogError("Command CmdSendMessage called on client.");
                return;
            }
            ((PCDialog)obj).CmdSendMessage(reader.ReadBoolean(), (int)reader.ReadPackedUInt32(), (int)reader.ReadPackedUInt32(), reader.ReadBoolean());
        }

        public void CallCmdSendMessage(bool isStealth, int id, int messageType, bool isAnswer)
        {
            if (!NetworkClient.active)
            {
                Debug.LogError("Command function CmdSendMessage called on server.");
                return;
            }
            // A host is both client and server, so it runs the command directly without
            // serializing it.
            if (isServer)
            {
                CmdSendMessage(isStealth, id, messageType, isAnswer);
                return;
            }
            NetworkWriter networkWriter = new NetworkWriter();
            networkWriter.Write((short)0);
            networkWriter.Write((short)MsgType.Command);
            networkWriter.WritePackedUInt32((uint)kCmdCmdSendMessage);
            networkWriter.Write(GetComponent<NetworkIdentity>().netId);
            // The arguments are written as bool, packed id, packed type, bool, the same order
            // InvokeCmdCmdSendMessage reads them in, so changing one side means changing the
            // other.
            networkWriter.Write(isStealth);
            networkWriter.WritePackedUInt32((uint)id);
            networkWriter.WritePackedUInt32((uint)messageType);
            networkWriter.Write(isAnswer);
            SendCommandInternal(networkWriter, 0, "CmdSendMessage");
        }

        protected static void InvokeRpcRpcSendMessage(NetworkBehaviour obj, NetworkReader reader)
        {
            if (!NetworkClient.active)
            {
                Debug.LogError("RPC RpcSendMessage called on server.");
                return;
            }
            ((PCDialog)obj).RpcSendMessage(reader.ReadBoolean(), (int)reader.ReadPackedUInt32(), (int)reader.ReadPackedUInt32(), reader.ReadBoolean());
        }

        public void CallRpcSendMessage(bool isStealth, int id, int messageType, bool isAnswer)
        {
            if (!NetworkServer.active)
            {
                Debug.LogError("RPC Function RpcSendMessage called on client.");
                return;
            }
            // Uses the same layout as the command message, but is tagged as an RPC, keyed by
            // kRpcRpcSendMessage and read back by InvokeRpcRpcSendMessage.
            NetworkWriter networkWriter = new NetworkWriter();
            networkWriter.Write((short)0);
            networkWriter.Write((short)MsgType.Rpc);
            networkWriter.WritePackedUInt32((uint)kRpcRpcSendMessage);
            networkWriter.Write(GetComponent<NetworkIdentity>().netId);
            networkWriter.Write(isStealth);
            networkWriter.WritePackedUInt32((uint)id);
            networkWriter.WritePackedUInt32((uint)messageType);
            networkWriter.Write(isAnswer);
            SendRPCInternal(networkWriter, 0, "RpcSendMessage");
        }

        /// <summary>
        /// These keys route incoming messages to the invoke methods. The senders write them and the
        /// static constructor registers them, so both must use the same value.
        /// </summary>
        static int kCmdCmdSendMessage = 2029694212;
        static int kRpcRpcSendMessage = 231270254;
        static PCDialog()
        {
            // Registration runs once, when the PCDialog type is first initialized.
            NetworkBehaviour.RegisterCommandDelegate(typeof(PCDialog), kCmdCmdSendMessage, new NetworkBehaviour.CmdDelegate(InvokeCmdCmdSendMessage));
            NetworkBehaviour.RegisterRpcDelegate(typeof(PCDialog), kRpcRpcSendMessage, new NetworkBehaviour.CmdDelegate(InvokeRpcRpcSendMessage));
            NetworkCRC.RegisterBehaviour("PCDialog", 0);
        }
    }
}
