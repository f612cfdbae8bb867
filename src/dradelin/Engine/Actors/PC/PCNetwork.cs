/*
 * Network component of a player character. It replicates the net id of a parent NetCharacter, tags
 * the object as the local player or a teammate, and moves the character through its start-up
 * states. On game load the local copy announces readiness and waits for the level to load before
 * entering Init, while remote copies switch off audio, path control and movement. On game init the
 * local copy waits for level init before entering Start, and on game start each copy is placed at
 * its spawn point. It also spawns short-lived communication markers on the server and relays
 * interaction messages from a client through the server to all clients, using UNET command and RPC
 * messages whose write and read orders must match.
 */
using UnityEngine;
using UnityEngine.Networking;
using System.Collections;
using dradelin.Core;
using dradelin.Game;
using dradelin.Game.Utility;
using dradelin.Game.Networking;
using dradelin.Game.Actors.PC;

namespace dradelin.Engine.Actors.PC
{
    //subclassing is here to allow to call custom commands on this script !
    //if we use NetCharacter netChar cast, we could only call NetCharacter commands...

    [AddComponentMenu("xlDev/Actors/PC/Network")]
    public class PCNetwork : NetCharacterBase
    {
        /// <summary>
        /// Forced as the y coordinate of every character at game start, whatever the height of the
        /// spawn point.
        /// </summary>
        public const float CHARACTER_START_Y_POS = 0.0f;        // specific for 2.5d

        //network
        public NetCharacter m_netCharacter;
        /// <summary>
        /// Replicated under dirty bit 4 through OnSerialize and OnDeserialize. Set on the server in
        /// OnStartServer and read in Start to find the parent object on this client.
        /// </summary>
        [SyncVar]
        private NetworkInstanceId parentNetId = new NetworkInstanceId();
        private NetworkIdentity networkId;

        //pcnetwork background
        private PCController pcController;



        //instance manager signals
        bool levelIsLoaded;
        /// <summary>
        /// levelIsLoaded and levelIsInit are each set by a level event and polled every frame by
        /// the matching wait coroutine. Nothing here resets them.
        /// </summary>
        bool levelIsInit;


        #region Network
        #region UNET

        [Command]
        void CmdShoutCommPos(int commId, float x, float y, float z)
        {
            GameObject comObj;
            // Maps comm type ids 0 to 4 to marker prefabs, with ids 0 and 4 both selecting
            // comm_ok. Any other id ends the command without spawning anything.
            switch (commId)
            {
                case 0:
                    comObj = this.comm_ok;
                    break;
                case 1:
                    comObj = this.comm_no;
                    break;
                case 2:
                    comObj = this.comm_beware;
                    break;
                case 3:
                    comObj = this.comm_here;
                    break;
                case 4:
                    comObj = this.comm_ok;
                    break;
                default:
                    return;
            }

            GameObject comInst = (GameObject)Instantiate(comObj, new Vector3(x, y, z), Quaternion.identity);

            if (comInst == null) { return; }

            // Destruction of the server instance is scheduled five seconds out, before the marker
            // is spawned to clients.
            Destroy(comInst, 5.0f);
            NetworkServer.Spawn(comInst);
        }

        /// <summary>
        /// The setter goes through SetSyncVar with bit 4, which marks the field dirty so the next
        /// OnSerialize sends it. Writing parentNetId directly on the server would not flag it.
        /// </summary>
        public NetworkInstanceId NetworkparentNetId
        {
            get { return parentNetId; }
            [param: System.Runtime.InteropServices.In]
            set { SetSyncVar(value, ref parentNetId, 4u); }
        }

        /// <summary>
        /// Base state is written first. A full send writes the id and returns true. A delta send
        /// writes the dirty mask, then the id only if bit 4 is set. Example: mask 4 writes packed 4
        /// and then the id and returns true; mask 0 writes only packed 0 and returns the base
        /// result.
        /// </summary>
        public override bool OnSerialize(NetworkWriter writer, bool forceAll)
        {
            bool wroteBase = base.OnSerialize(writer, forceAll);
            if (forceAll)
            {
                writer.Write(this.parentNetId);
                return true;
            }
            bool wroteSyncVar = false;
            if ((base.syncVarDirtyBits & 4u) != 0u)
            {
                if (!wroteSyncVar)
                {
                    writer.WritePackedUInt32(base.syncVarDirtyBits);
                    wroteSyncVar = true;
                }
                writer.Write(this.parentNetId);
            }
            if (!wroteSyncVar)
            {
                writer.WritePackedUInt32(base.syncVarDirtyBits);
            }
            return wroteSyncVar || wroteBase;
        }

        /// <summary>
        /// Reads in exactly the order OnSerialize writes. Base state comes first, then the id alone
        /// on the initial state, otherwise the mask followed by the id when bit 4 is set.
        /// </summary>
        public override void OnDeserialize(NetworkReader reader, bool initialState)
        {
            base.OnDeserialize(reader, initialState);
            if (initialState)
            {
                this.parentNetId = reader.ReadNetworkId();
                return;
            }
            int num = (int)reader.ReadPackedUInt32();
            if ((num & 4) != 0)
            {
                this.parentNetId = reader.ReadNetworkId();
            }
        }
        #endregion
        #endregion

        #region Game Events Callback Handlers
        // ---------------------------------------------------------------
        // OnStartLocalPlayer
        public override void OnStartLocalPlayer()
        {
            base.OnStartLocalPlayer();
        }

        // ---------------------------------------------------------------
        // OnStartServer
        public override void OnStartServer()
        {
            // The parent id is set before base.OnStartServer, and only when a NetCharacter is
            // assigned; otherwise it keeps its default value.
            if (m_netCharacter)
            {
                NetworkparentNetId = m_netCharacter.netId;
            }
            base.OnStartServer();
        }

        // ---------------------------------------------------------------
        // OnNetworkDestroy
        public override void OnNetworkDestroy()
        {
            base.OnNetworkDestroy();

            Debug.Log("Network destroy");
        }
        #endregion


        #region Monobehaviour Callbacks
        /// <summary>
        /// Every handler subscribed here is removed again in OnDestroy.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();

            GameEvents.GameLoading += HandleGameLoad;
            GameEvents.GameInitializing += HandleGameInit;
            GameEvents.GameStarted += HandleGameStart;

            GameEvents.LevelIsLoaded += HandleLevelIsLoaded;
            GameEvents.LevelIsInit += HandleLevelIsInit;
        }

        void OnDestroy()
        {
            GameEvents.LevelIsInit -= HandleLevelIsInit;
            GameEvents.LevelIsLoaded -= HandleLevelIsLoaded;

            GameEvents.GameStarted -= HandleGameStart;
            GameEvents.GameInitializing -= HandleGameInit;
            GameEvents.GameLoading -= HandleGameLoad;
        }

        protected override void Start()
        {
            // Cached for the game-start, interaction and dimension lookups in later handlers.
            pcController = GetComponent<PCController>();

            // Find network parent!
            GameObject parentObject = ClientScene.FindLocalObject(this.parentNetId);
            // ClientScene.FindLocalObject returns null when the parent is not present on this
            // client, which makes the parent-based local test false.
            NetworkIdentity parentNetworkedId = parentObject != null ? parentObject.GetComponent<NetworkIdentity>() : null;

            //Set is local , should be the same as isLocalPlayer but ! 
            bool IsLocal = this.isLocalPlayer || (parentNetworkedId != null ? parentNetworkedId.isLocalPlayer : false);
            // The object counts as local if it is the local player itself or its parent is. The
            // local copy is tagged Player and asks the parent NetCharacter to run its replace
            // command with this object; every other copy is tagged Teammate.
            if (IsLocal)
            {
                this.tag = "Player";
                NetCharacter netChar = parentObject != null ? parentObject.GetComponent<NetCharacter>() : null;
                if (netChar)
                {
                    netChar.CallCmdReplaceMe(this.gameObject);
                }
            }
            else
            {
                this.tag = "Teammate";
            }
        }
        #endregion


#region GameFlow
        private void HandleLevelIsLoaded()
        {
            levelIsLoaded = true;
        }
        /// <summary>
        /// The instance manager is looked up once, when the coroutine starts. The loop ends when
        /// the level has loaded, or when a manager existed and reports Ready. Example: with no
        /// manager, only LevelIsLoaded ends the wait; with a manager that is not ready and a level
        /// not loaded, waiting continues until either becomes true, and then Init is entered.
        /// </summary>
        private IEnumerator CoCheckForInit()
        {
            InstanceManager instanceMgr = InstanceManager.HasInstance() ? InstanceManager.instance : null;
            while (instanceMgr == null && !levelIsLoaded || instanceMgr != null && !levelIsLoaded && !instanceMgr.Ready) 
            {
                yield return null;
            }

            ChangeState(ECharacterState.Init);
        }

        private void HandleLevelIsInit()
        {
            levelIsInit = true;
        }
        /// <summary>
        /// Same wait as CoCheckForInit, gated on levelIsInit instead, and it then enters the Start
        /// state.
        /// </summary>
        private IEnumerator CoCheckForStart()
        {
            InstanceManager instanceMgr = InstanceManager.HasInstance() ? InstanceManager.instance : null;
            while (instanceMgr == null && !levelIsInit || instanceMgr != null && !levelIsInit && !instanceMgr.Ready)
            {
                yield return null;
            }

            ChangeState(ECharacterState.Start);
        }

        private void HandleGameLoad()
        {
            if (isLocalPlayer)
            {
                // Fire player ready event
                GameEvents.TriggerPlayerReady();

                // The player-ready event is raised before the wait for level loading begins.
                StartCoroutine(this.CoCheckForInit());
            }
            else
            {
                // Remote copies lose audio, path control and movement so that only their owning
                // client drives them.
                PCAudio audio = GetComponent<PCAudio>();
                if (audio)
                {
                    audio.enabled = false;
                }

                // Disable Actor Control for Network Players
                IActorPath actorCtrl = GetComponent<IActorPath>();
                // IActorPath is fetched as an interface, so it is tested with != null and disabled
                // through the interface's enabled member.
                if (actorCtrl != null)
                {
                    actorCtrl.enabled = false;
                }

                // Disable Movement for Network Players
                PCMovement movesys = GetComponent<PCMovement>();
                if (movesys)
                {
                    movesys.enabled = false;
                }
            }
        }


        private void HandleGameInit()
        {
            if (isLocalPlayer)
            {
                StartCoroutine(this.CoCheckForStart());
            }
        }

        /// <summary>
        /// Runs for every copy, local or remote. Non-hacker roles move to their role's spawn point,
        /// or to the origin on x and z when none is found. The hacker keeps its current x and z.
        /// Example: a spawn point at (3, 1.5, -2) yields (3, 0, -2).
        /// </summary>
        private void HandleGameStart()
        {
            // find spawn position
            Vector3 vPos = Vector3.zero;

            if (this.pcController.actions.role != NetPlayer.PCRole.Hacker)
            {
                SpawnPoint sp = Singleton<SpawnManager>.instance.GetSpawnPoint(this.pcController.actions.role);
                if (sp != null)
                {
                    vPos = sp.GetComponent<Transform>().position;
                }
            }
            else
            {
                vPos = this.transform.position;
            }

            // set y position to character's start position
            transform.position = new Vector3(vPos.x, PCNetwork.CHARACTER_START_Y_POS, vPos.z);

            dradelin.Game.Actors.PC.PCStealthAI stealthAI = GetComponent<dradelin.Game.Actors.PC.PCStealthAI>();
            if (stealthAI != null)
            {
                stealthAI.TargetToCharacter();
            }
        }

        #endregion

        #region Comm Messages

        public void SpawnComMessageOnMouse(NetComm.ENetCommType comType)
        {
            // Only the local player places markers with the mouse. The camera is found by its
            // MainCamera tag on every call.
            if (!isLocalPlayer) { return; }

            GameObject m_cameraObj = GameObject.FindGameObjectWithTag("MainCamera");
            Camera m_pcCamera = m_cameraObj.GetComponent<Camera>();

            RaycastHit hit;
            Ray ray = m_pcCamera.ScreenPointToRay(Input.mousePosition);
            // The ray tests the floor layer alone (mask 1 << floor). When it hits no floor, no
            // command is sent.
            if (Physics.Raycast(ray, out hit, Mathf.Infinity, 1 << Singleton<Layers>.instance.floor))
            {
                CallCmdShoutCommPos((int)comType, hit.point.x, hit.point.y, hit.point.z);
            }
        }

        public void SpawnComMessage(NetComm.ENetCommType comType, Vector3 pos)
        {
            // Unlike the mouse variant, there is no local-player check here, and the position is
            // passed through unchanged.
            CallCmdShoutCommPos((int)comType, pos.x, pos.y, pos.z);
        }
        #endregion
        #region InteractionMessages

        // --------------------------------------------------------
        // InteractionMessage
        public void InteractionMessage(int id)
        {
            // The flag is true only for the Stealth role. The server relays the message by RPC,
            // and each client raises TriggerInteractionMessage.
            CallCmdInteractionMessage(id, pcController.actions.role == NetPlayer.PCRole.Stealth);
        }

        [Command]
        public void CmdInteractionMessage(int id, bool isStealth)
        {
            CallRpcInteractionMessage(id, isStealth);
        }

        [ClientRpc]
        public void RpcInteractionMessage(int id,bool isStealth)
        {
            GameEvents.TriggerInteractionMessage(id, isStealth);
        }

        #endregion


        /// <summary>
        /// Server-side dispatch for CmdShoutCommPos. It reads the id and three floats in the order
        /// the call side writes them; C# evaluates arguments left to right, so x, y and z arrive in
        /// order.
        /// </summary>
        protected static void InvokeCmdCmdShoutCommPos(NetworkBehaviour obj, NetworkReader reader)
        {
            if (!NetworkServer.active)
            {
                Debug.LogError("Command CmdShoutCommPos called on client.");
                return;
            }
            ((PCNetwork)obj).CmdShoutCommPos((int)reader.ReadPackedUInt32(), reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
        }

        /// <summary>
        /// Needs an active client. On a host, where isServer is true, the command runs directly
        /// with no message. Otherwise a Command message is written with a leading zero short, the
        /// message type, the command key, this object's netId and the arguments, and sent on
        /// channel 0.
        /// </summary>
        public void CallCmdShoutCommPos(int commId, float x, float y, float z)
        {
            if (!NetworkClient.active)
            {
                Debug.LogError("Command function CmdShoutCommPos called on server.");
                return;
            }
            if (isServer)
            {
                CmdShoutCommPos(commId, x, y, z);
                return;
            }
            NetworkWriter networkWriter = new NetworkWriter();
            networkWriter.Write((short)0);
            networkWriter.Write((short)MsgType.Command);
            networkWriter.WritePackedUInt32((uint)kCmdCmdShoutCommPos);
            networkWriter.Write(GetComponent<NetworkIdentity>().netId);
            networkWriter.WritePackedUInt32((uint)commId);
            networkWriter.Write(x);
            networkWriter.Write(y);
            networkWriter.Write(z);
            SendCommandInternal(networkWriter, 0, "CmdShoutCommPos");
        }

        /// <summary>
        /// Reads a packed id and then a boolean, matching what CallCmdInteractionMessage writes.
        /// </summary>
        protected static void InvokeCmdCmdInteractionMessage(NetworkBehaviour obj, NetworkReader reader)
        {
            if (!NetworkServer.active)
            {
                Debug.LogError("Command CmdInteractionMessage called on client.");
                return;
            }
            ((PCNetwork)obj).CmdInteractionMessage((int)reader.ReadPackedUInt32(), reader.ReadBoolean());
        }

        /// <summary>
        /// Same layout and host shortcut as CallCmdShoutCommPos, carrying the id and stealth flag
        /// as arguments.
        /// </summary>
        public void CallCmdInteractionMessage(int id, bool isStealth)
        {
            if (!NetworkClient.active)
            {
                Debug.LogError("Command function CmdInteractionMessage called on server.");
                return;
            }
            if (isServer)
            {
                CmdInteractionMessage(id, isStealth);
                return;
            }
            NetworkWriter networkWriter = new NetworkWriter();
            networkWriter.Write((short)0);
            networkWriter.Write((short)MsgType.Command);
            networkWriter.WritePackedUInt32((uint)kCmdCmdInteractionMessage);
            networkWriter.Write(GetComponent<NetworkIdentity>().netId);
            networkWriter.WritePackedUInt32((uint)id);
            networkWriter.Write(isStealth);
            SendCommandInternal(networkWriter, 0, "CmdInteractionMessage");
        }

        /// <summary>
        /// Client-side dispatch. It rejects the call when no client is active, then reads the id
        /// and flag in write order.
        /// </summary>
        protected static void InvokeRpcRpcInteractionMessage(NetworkBehaviour obj, NetworkReader reader)
        {
            if (!NetworkClient.active)
            {
                Debug.LogError("RPC RpcInteractionMessage called on server.");
                return;
            }
            ((PCNetwork)obj).RpcInteractionMessage((int)reader.ReadPackedUInt32(), reader.ReadBoolean());
        }

        /// <summary>
        /// Server-only. It writes the same layout as the commands but with the Rpc message type,
        /// and sends through SendRPCInternal.
        /// </summary>
        public void CallRpcInteractionMessage(int id, bool isStealth)
        {
            if (!NetworkServer.active)
            {
                Debug.LogError("RPC Function RpcInteractionMessage called on client.");
                return;
            }
            NetworkWriter networkWriter = new NetworkWriter();
            networkWriter.Write((short)0);
            networkWriter.Write((short)MsgType.Rpc);
            networkWriter.WritePackedUInt32((uint)kRpcRpcInteractionMessage);
            networkWriter.Write(GetComponent<NetworkIdentity>().netId);
            networkWriter.WritePackedUInt32((uint)id);
            networkWriter.Write(isStealth);
            SendRPCInternal(networkWriter, 0, "RpcInteractionMessage");
        }

        /// <summary>
        /// These keys identify each command and RPC inside messages. The Call methods write the
        /// same numbers that the static constructor registers, so they must change together.
        /// </summary>
        static int kCmdCmdShoutCommPos = 1410196266;
        static int kCmdCmdInteractionMessage = -1534183440;
        static int kRpcRpcInteractionMessage = -1285074362;
        /// <summary>
        /// Runs before the type is first used. It registers each key with its Invoke delegate so
        /// that received messages reach these methods, and registers the behaviour name with
        /// NetworkCRC.
        /// </summary>
        static PCNetwork()
        {
            NetworkBehaviour.RegisterCommandDelegate(typeof(PCNetwork), kCmdCmdShoutCommPos, new NetworkBehaviour.CmdDelegate(InvokeCmdCmdShoutCommPos));
            NetworkBehaviour.RegisterCommandDelegate(typeof(PCNetwork), kCmdCmdInteractionMessage, new NetworkBehaviour.CmdDelegate(InvokeCmdCmdInteractionMessage));
            NetworkBehaviour.RegisterRpcDelegate(typeof(PCNetwork), kRpcRpcInteractionMessage, new NetworkBehaviour.CmdDelegate(InvokeRpcRpcInteractionMessage));
            NetworkCRC.RegisterBehaviour("PCNetwork", 0);
        }
    }
}
