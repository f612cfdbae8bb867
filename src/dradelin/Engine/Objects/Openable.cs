/*
 * Networked door-like trigger that opens and closes through the base Trigger's TriggerOn and
 * TriggerOff coroutines. It is driven by physics trigger contacts and by a server-side switch that
 * is replicated to clients. A player capsule opens it only when the component is enabled, the
 * player's inventory dimension overlaps the door's and the matched Lockable, if there is one, is
 * unlocked; an enemy capsule opens it without those checks. While the slammed flag is set, which
 * lasts autoUnslamDelay seconds, those contacts close it instead. SwitchOpen runs on the server,
 * toggles locally on a server that is not also a client, and sends an RPC whose handler is
 * registered under a fixed id.
 */
using UnityEngine;
using UnityEngine.Networking;
using System.Collections;
using GameTypes;
using System.Collections.Generic;
using dradelin.Core;

namespace dradelin.Engine.Objects
{

    [AddComponentMenu("xlDev/Objects/Openable")]
    public class Openable : Trigger
    {
        /// <summary>
        /// Close is 0 and Open is 1; _SwitchOpen compares the inherited triggerState with Close by
        /// integer value.
        /// </summary>
        public enum ETriggerState : int
        {
            Close,
            Open
        }
        
        public bool closed {
          get { return triggerState == Trigger.ETriggerState.TriggerOff; }
        }
        
        public bool opened {
          get { return !closed; }
        }

        protected bool slammed = false;
        public float autoUnslamDelay = 3;
      
        public bool Slammed
        {
            get { return slammed; }
            // Every assignment, false included, starts its own timer, and the first timer to run
            // out clears the flag; with a 3 s delay, slamming at 0 s and again at 2 s still ends
            // the slam at 3 s.
            set { 
              slammed = value; 
              StartCoroutine(AutoUnslam());
            }
        }

        protected IEnumerator AutoUnslam(){
            
            yield return new WaitForSeconds(autoUnslamDelay);
            slammed = false;
        }

        protected override IEnumerator TriggerOn(GameObject user = null)
        {
            yield return StartCoroutine(base.TriggerOn(user));
        } 

        [ClientRpc]
        protected void RpcSwitchOpen(GameObject user){
            _SwitchOpen(user);
        }

        //only called on server to update open, 
        public void SwitchOpen(GameObject user) {
            // Ignored on clients; the change has to start on the server.
            if (!isServer) {return;}

            // A host is also a client and receives the RPC, so only a server without a client
            // applies the toggle directly, which keeps a host from switching twice.
            if (!isClient){
                _SwitchOpen(user);
            }

            CallRpcSwitchOpen(user);
        }


        protected void _SwitchOpen(GameObject user){
            // From Close it opens; from any other state it closes.
            if ((int)triggerState == (int)ETriggerState.Close){
                StartCoroutine(TriggerOn(user));
            } else {
                 StartCoroutine(TriggerOff(user));
            }            
        }

        public void Open(GameObject user){
            // The GameObject is activated first because a coroutine cannot be started on an
            // inactive object.
            gameObject.SetActive(true);
          StartCoroutine(TriggerOn(user));
        }

        public void Close(GameObject user){
            gameObject.SetActive(true);
          StartCoroutine(TriggerOff(user));
        }



        

        private Lockable lockable;
        protected override void Awake()
        {
            base.Awake();

            // Keeps the last Lockable whose dimension holds every bit of this one: a door with
            // 0b0101 matches a lock with 0b0111 but not one with 0b0100, and a zero dimension
            // matches none.
            Lockable[] Lockables = GetComponents<Lockable>();
            foreach (Lockable l in Lockables)
            {
                if (((dimension & l.dimension) == dimension) && dimension != 0) {
                    lockable = l;
                }
            }
        }

        void OnTriggerEnter(Collider other){

            // Only capsule colliders count, so other colliders on a character never move the door.
            bool isCapsule = other is CapsuleCollider;

            bool isPlayer = (stealthPlayer   && // we have a player
                             stealthPlayer.gameObject == other.gameObject && //its the player
                             isCapsule); //its our character col
            bool isEnemy  = (other.gameObject.CompareTag("Enemy") && //its an enemy
                             isCapsule); //its our character col

            // A slammed door closes on any character contact and never opens here.
            if (Slammed == true && (isPlayer || isEnemy) == true)
            {
                Close(other.gameObject);
                return;
            }
            if (opened) {
                return;
            }

            bool correctDimension = enabled &&
                                    isPlayer &&
                                    ((stealthPlayer.inv.Dimension & dimension)!=0);
            bool unlocked = lockable == null ||
                            lockable.unlocked;
            if (correctDimension && unlocked){
                Open(other.gameObject);
            }
            
            // Enemies skip the dimension and lock checks.
            if (isEnemy){
                Open(other.gameObject);
            }
        }
        void OnTriggerStay(Collider other){
            bool isCapsule = other is CapsuleCollider;

            bool isPlayer = (stealthPlayer   && // we have a player
                             stealthPlayer.gameObject == other.gameObject && //its the player
                             isCapsule); //its our character col
            bool isEnemy  = (other.gameObject.CompareTag("Enemy") && //its an enemy
                             isCapsule); //its our character col

            // A caught player who is not being escorted closes the door, and the checks below
            // still run because there is no return.
            if (isPlayer && stealthPlayer.Ai && stealthPlayer.Ai.escortedBy == null &&
                stealthPlayer.actions.caught)
            {
                Close(other.gameObject);
            }

            if (Slammed == true)
            {
                if (isPlayer || isEnemy == true)
                {
                    Close(other.gameObject);
                    return;
                }
            }
            if (opened) {
                return;
            }
            
            bool correctDimension = enabled &&
                                    isPlayer &&
                                    ((stealthPlayer.inv.Dimension & dimension)!=0);
            bool unlocked = lockable == null ||
                            lockable.unlocked;
            if (correctDimension && unlocked && !Slammed){
                Open(other.gameObject);
            }
            
            if (isEnemy && !Slammed){
                Open(other.gameObject);
            }

            //if player is dragging someone, keep the door open
            if (correctDimension && stealthPlayer.Ai.escortedBy != null && !Slammed){
                Open(other.gameObject);
            }
        }

        void OnTriggerExit(Collider other){
            // An already closed door is left alone; any player or enemy capsule that leaves closes
            // an open one, whoever opened it.
            if (closed) {
                return;
            }

            bool isCapsule = other is CapsuleCollider;

            bool isPlayer = (stealthPlayer   && // we have a player
                             stealthPlayer.gameObject == other.gameObject && //its the player
                             isCapsule); //its our character col
            bool isEnemy  = (other.gameObject.CompareTag("Enemy") && //its an enemy
                             isCapsule); //its our character col
            
            if (isPlayer) {
                Close(other.gameObject);
            }
            if (isEnemy){
                Close(other.gameObject);
            }
        }

        #region UNET Commands

        /// <summary>
        /// Id under which the RPC handler is registered; set once in the static constructor.
        /// </summary>
        private static int kRpcRpcSwitchOpen;

        /// <summary>
        /// Runs on the receiving peer: reads the user GameObject that CallRpcSwitchOpen wrote last
        /// and applies the toggle.
        /// </summary>
        protected static void InvokeRpcRpcSwitchOpen(NetworkBehaviour obj, NetworkReader reader)
        {
            if (!NetworkClient.active)
            {
                Debug.LogError("RPC RpcSwitchOpen called on server.");
            }
            else
            {
                ((Openable)obj).RpcSwitchOpen(reader.ReadGameObject());
            }
        }

        public void CallRpcSwitchOpen(GameObject user)
        {
            if (!NetworkServer.active)
            {
                Debug.LogError("RPC Function RpcSwitchOpen called on client.");
            }
            else
            {
                // The order of the writes forms the message the handler reads: two shorts, the
                // packed RPC id, this object's netId, then the user.
                NetworkWriter networkWriter = new NetworkWriter();
                networkWriter.Write((short)0);
                networkWriter.Write((short)2);
                networkWriter.WritePackedUInt32((uint)Openable.kRpcRpcSwitchOpen);
                networkWriter.Write(this.GetComponent<NetworkIdentity>().netId);
                networkWriter.Write(user);
                // Sent on channel 0 under the RPC's name.
                this.SendRPCInternal(networkWriter, 0, "RpcSwitchOpen");
            }
        }

        /// <summary>
        /// Registers the RPC handler under a fixed id, the same on every peer.
        /// </summary>
        static Openable()
        {
            Openable.kRpcRpcSwitchOpen = 1563251417;
            NetworkBehaviour.RegisterRpcDelegate(typeof(Openable), Openable.kRpcRpcSwitchOpen, new NetworkBehaviour.CmdDelegate(Openable.InvokeRpcRpcSwitchOpen));
        }

        #endregion
    }
}
