using UnityEngine;
using System.Collections;
using dradelin.Game;
using dradelin.Game.Inputs;
using dradelin.Core;
using dradelin.Engine;
using dradelin.Engine.Networking;
using UnityEngine.Networking;

namespace dradelin.Game.Networking{

    [RequireComponent(typeof(NetworkIdentity))]
    [AddComponentMenu("")]
    public class NetCharacterBase : NetBehaviour {

        public enum ECharacterState
        {
            Load,       // initializing game
			
			Init,       // initializing from the lobby
						
			Start,      // ready to start		
			
			End,        // end of the networked game
        }
		
		public byte slot = 255;
		
        [SyncVar(hook="OnChangeCharacterState")]
        public ECharacterState state = ECharacterState.End;
        
        [SyncVar(hook="OnChangeGameState")]
        protected GameStateManager.EGameState m_eGameState = GameStateManager.EGameState.eMainMenu;

        public GameObject comm_ok;
        public GameObject comm_no;
        public GameObject comm_beware;
        public GameObject comm_here;

        public GameObject commOKPrefab;
        public GameObject commNoPrefab;
        public GameObject commBewarePrefab;
        public GameObject commHerePrefab;
        public GameObject commWhatPrefab;

        protected NetManager netmgr;
        protected InstanceManager instanceMgr;
        protected bool isReady = true;

        protected virtual void Awake(){}

        [Command]
        protected void CmdLinkToRoot(GameObject gameObject){
            gameObject.transform.parent = null;
            NetworkServer.SendToAll(48, new SetNullParentMessage(gameObject));
        }

        [Command]
        protected void CmdLinkToParent(GameObject child, GameObject parent){
            child.transform.parent = parent.transform;
            NetworkServer.SendToAll(49, new SetParentMessage(child, parent));
        }

        public void LinkToRoot(GameObject gameObject){
            this.CmdLinkToRoot(gameObject);
        }
        
        public void LinkChild(GameObject child){
            this.CmdLinkToParent(child, this.gameObject);
        }
        
        public static void OnSetNullParent(NetworkMessage netMsg){
            var msg = netMsg.ReadMessage<SetNullParentMessage>();
            ClientScene.objects[msg.netId].transform.parent = null;
        }
        
        public static void OnSetParent(NetworkMessage netMsg){
            var msg = netMsg.ReadMessage<SetParentMessage>();
            ClientScene.objects[msg.netId].transform.parent = ClientScene.objects[msg.parentNetId].transform;
        }

        // netbehaviour implementation
		public override void OnStartLocalPlayer() {
			this.ChangeState(ECharacterState.Load);
		}

		public override void OnStartServer() {
			this.netmgr = NetManager.instance;
		}
		
		public override void OnNetworkDestroy() {
			base.OnNetworkDestroy();
			
			if(!this.netmgr || this.netmgr.characters == null || this.netmgr.characters.Length <= this.slot) return;
			
			if(this.netmgr.characters[this.slot] == this) this.netmgr.characters[this.slot] = null;
		}

        protected void ChangeState(ECharacterState newState)
        {
			if(!this.isLocalPlayer) return;
			
			this.StartCoroutine(this.CoSyncGameState(newState));
		}

		IEnumerator CoSyncGameState(ECharacterState newState){
            if(this.instanceMgr == null)
            {
                this.instanceMgr = this.GetComponent<InstanceManager>();
                if(this.isLocalPlayer){
                    InstanceManager.instance = this.instanceMgr;
                }
            }

            while(this.instanceMgr && !this.instanceMgr.Ready)
                yield return null;

			if(newState == ECharacterState.Start)
            {
				this.isReady = false;
				this.StartCoroutine(this.CoWaitForReady(newState));
				GameEvents.TriggerPlayerReadyToPlay();
			} else {
				this.CallCmdTryToSyncGameState(newState);
			}
		}

        IEnumerator CoWaitForKeyDown(){

            while (!Input.GetMouseButtonDown(0) && !Input.GetKeyDown(KeyCode.Space) && !Input.GetKeyDown(KeyCode.Escape) && !Input.GetKeyDown(KeyCode.KeypadEnter) && !Singleton<InputInterface>.instance.GetButton("Use_P1") )
                yield return null;

            if(!this.isReady) this.isReady = true;
        }

        IEnumerator CoWaitForReadyTime(){
            yield return new WaitForSeconds(NetManager.instance.startGameWaitTime);
            if(!this.isReady) this.isReady = true;
        }

        protected IEnumerator CoWaitForReady(ECharacterState newState){
			this.StartCoroutine(this.CoWaitForKeyDown());
            this.StartCoroutine(this.CoWaitForReadyTime());
			
			while(!this.isReady){
				
				yield return null;
			}
			
			this.CallCmdTryToSyncGameState(newState);
		}
		
		// player will wait untill all players are ready
		[Command]
		// called by client to server to try to sync game state for all players
		protected void CmdTryToSyncGameState(ECharacterState newState){
            this.Networkstate = newState;
			
            Debug.Log("<color=green>state changed for " + this.name + "(" + this.slot + ") to " + System.Enum.GetName(typeof(ECharacterState), this.state) + "</color>");
			if(this.netmgr != null){
                this.netmgr.TryToSyncGameState();
            }
		}
		
		[Command]
		// called by client to server to replace player object with another (for example when the networked game starts on the map)
		public void CmdReplaceMe(GameObject newPlayerObject){
			NetworkConnection conn = this.connectionToClient;
			short playerControllerId = this.playerControllerId;
			
			// refer to this new player object in the netmanager
			NetCharacterBase netChar = newPlayerObject.GetComponent<NetCharacterBase>();
			if(netChar != null){
                this.netmgr.characters[netChar.slot] = netChar;
			}
			
			bool ok = NetworkServer.ReplacePlayerForConnection(conn, newPlayerObject, playerControllerId);
			if(!ok){
				Debug.LogError("Cannot ReplacePlayerForConnection");
				return;
			}

			this.RpcNetCharReplaced();
		}
		
		[ClientRpc]
		protected void RpcNetCharReplaced(){
		}

        void OnChangeCharacterState(ECharacterState newState){
            this.Networkstate = newState;
			
			Debug.Log("<color=green>state changed for " + this.name + "(" + this.slot + ") to " + System.Enum.GetName(typeof(ECharacterState), this.state) + "</color>");
        }

        void OnChangeGameState(GameStateManager.EGameState newState){
            this.Networkm_eGameState = newState;
            
			Debug.Log("<color=green>game state changed for " + this.name + "(" + this.slot + ") to " + System.Enum.GetName(typeof(GameStateManager.EGameState), this.m_eGameState) + "</color>");

            if(this.isLocalPlayer){
                this.ChangeGameState(newState);
            }
        }

        [Server]
        public void SetGameState(GameStateManager.EGameState newState)
        {
            this.Networkm_eGameState = newState;
            
			Debug.Log("<color=green>game state changed for " + this.name + "(" + this.slot + ") to " + System.Enum.GetName(typeof(GameStateManager.EGameState), this.m_eGameState) + "</color>");
        }

        public void ChangeGameState(GameStateManager.EGameState newState)
        {
            Debug.Log("ChangeGameState of " + this.gameObject.name + " to " + System.Enum.GetName(typeof(GameStateManager.EGameState), newState) + " for player " + this.slot);
            
            GameEvents.TriggerChangeGameState(newState);
        }

        public ECharacterState Networkstate
        {
            get { return state; }
            [param: System.Runtime.InteropServices.In]
            set
            {
                if (NetworkServer.localClientActive && !syncVarHookGuard)
                {
                    syncVarHookGuard = true;
                    OnChangeCharacterState(value);
                    syncVarHookGuard = false;
                }
                SetSyncVar(value, ref state, 1u);
            }
        }

        public GameStateManager.EGameState Networkm_eGameState
        {
            get { return m_eGameState; }
            [param: System.Runtime.InteropServices.In]
            set
            {
                if (NetworkServer.localClientActive && !syncVarHookGuard)
                {
                    syncVarHookGuard = true;
                    OnChangeGameState(value);
                    syncVarHookGuard = false;
                }
                SetSyncVar(value, ref m_eGameState, 2u);
            }
        }

        public override bool OnSerialize(NetworkWriter writer, bool forceAll)
        {
            bool wroteBase = base.OnSerialize(writer, forceAll);
            if (forceAll)
            {
                writer.Write((int)this.state);
                writer.Write((int)this.m_eGameState);
                return true;
            }
            bool wroteSyncVar = false;
            if ((base.syncVarDirtyBits & 1u) != 0u)
            {
                if (!wroteSyncVar)
                {
                    writer.WritePackedUInt32(base.syncVarDirtyBits);
                    wroteSyncVar = true;
                }
                writer.Write((int)this.state);
            }
            if ((base.syncVarDirtyBits & 2u) != 0u)
            {
                if (!wroteSyncVar)
                {
                    writer.WritePackedUInt32(base.syncVarDirtyBits);
                    wroteSyncVar = true;
                }
                writer.Write((int)this.m_eGameState);
            }
            if (!wroteSyncVar)
            {
                writer.WritePackedUInt32(base.syncVarDirtyBits);
            }
            return wroteSyncVar || wroteBase;
        }

        public override void OnDeserialize(NetworkReader reader, bool initialState)
        {
            base.OnDeserialize(reader, initialState);
            if (initialState)
            {
                this.state = (ECharacterState)reader.ReadInt32();
                this.m_eGameState = (GameStateManager.EGameState)reader.ReadInt32();
                return;
            }
            int num = (int)reader.ReadPackedUInt32();
            if ((num & 1) != 0)
            {
                this.OnChangeCharacterState((ECharacterState)reader.ReadInt32());
            }
            if ((num & 2) != 0)
            {
                this.OnChangeGameState((GameStateManager.EGameState)reader.ReadInt32());
            }
        }

        protected static void InvokeCmdCmdReplaceMe(NetworkBehaviour obj, NetworkReader reader)
        {
            if (!NetworkServer.active)
            {
                Debug.LogError("Command CmdReplaceMe called on client.");
                return;
            }
            ((NetCharacterBase)obj).CmdReplaceMe(reader.ReadGameObject());
        }

        public void CallCmdReplaceMe(GameObject newPlayerObject)
        {
            if (!NetworkClient.active)
            {
                Debug.LogError("Command function CmdReplaceMe called on server.");
                return;
            }
            if (isServer)
            {
                CmdReplaceMe(newPlayerObject);
                return;
            }
            NetworkWriter networkWriter = new NetworkWriter();
            networkWriter.Write((short)0);
            networkWriter.Write((short)MsgType.Command);
            networkWriter.WritePackedUInt32((uint)kCmdCmdReplaceMe);
            networkWriter.Write(GetComponent<NetworkIdentity>().netId);
            networkWriter.Write(newPlayerObject);
            SendCommandInternal(networkWriter, 0, "CmdReplaceMe");
        }

        protected static void InvokeCmdCmdTryToSyncGameState(NetworkBehaviour obj, NetworkReader reader)
        {
            if (!NetworkServer.active)
            {
                Debug.LogError("Command CmdTryToSyncGameState called on client.");
                return;
            }
            ((NetCharacterBase)obj).CmdTryToSyncGameState((ECharacterState)reader.ReadInt32());
        }

        public void CallCmdTryToSyncGameState(ECharacterState newState)
        {
            if (!NetworkClient.active)
            {
                Debug.LogError("Command function CmdTryToSyncGameState called on server.");
                return;
            }
            if (isServer)
            {
                CmdTryToSyncGameState(newState);
                return;
            }
            NetworkWriter networkWriter = new NetworkWriter();
            networkWriter.Write((short)0);
            networkWriter.Write((short)MsgType.Command);
            networkWriter.WritePackedUInt32((uint)kCmdCmdTryToSyncGameState);
            networkWriter.Write(GetComponent<NetworkIdentity>().netId);
            networkWriter.Write((int)newState);
            SendCommandInternal(networkWriter, 0, "CmdTryToSyncGameState");
        }

        static int kCmdCmdReplaceMe = -1012436491;
        static int kCmdCmdTryToSyncGameState = 1893604315;
        static NetCharacterBase()
        {
            NetworkBehaviour.RegisterCommandDelegate(typeof(NetCharacterBase), kCmdCmdReplaceMe, new NetworkBehaviour.CmdDelegate(InvokeCmdCmdReplaceMe));
            NetworkBehaviour.RegisterCommandDelegate(typeof(NetCharacterBase), kCmdCmdTryToSyncGameState, new NetworkBehaviour.CmdDelegate(InvokeCmdCmdTryToSyncGameState));
            NetworkCRC.RegisterBehaviour("NetCharacterBase", 0);
        }
    }
}
