using UnityEngine;
using UnityEngine.Networking;

using dradelin.Engine;
using dradelin.Engine.Networking;
using dradelin.Engine.Actors.PC;

namespace dradelin.Game.Networking
{
    /// <summary>
    /// Player Character Network class.
    /// Sub-class of Network Character.
    /// </summary>

    [RequireComponent(typeof(NetworkIdentity))]
    [AddComponentMenu("xlDev/Networking/NetCharacter")]
    public class NetCharacter 
        : NetCharacterBase
    {
        public GameObject stealthPcPrefab;
        public GameObject hackerPcPrefab;
        public PCController characterController;
        PCNetwork pcNetwork;


        /// <summary>
        /// The component starts disabled; per the comment below, this keeps local-player checks
        /// from giving false results.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();

            // Disable the script by default to prevent
            // false results when checking if local.
            base.enabled = false;
        }

        protected void OnDestroy()
        {
        }

        /// <summary>
        /// Runs on the server only. It picks the hacker or stealth prefab from the slot's role,
        /// fills in the PC, then spawns it for every client.
        /// </summary>
        public override void OnStartServer()
        {
            base.OnStartServer();

            // Initialize PC after everyone joined.
            if (slot == byte.MaxValue)
            {
                Debug.LogWarning("slot id has not been set");
            }

            // The lookup runs even after the warning, so an unset slot (byte.MaxValue) indexes
            // players out of range.
            NetPlayer player = netmgr.players[slot];
            GameObject pcPrefab;
            // A missing player or any non-hacker role falls back to the stealth prefab.
            if( player != null && player.role == NetPlayer.PCRole.Hacker )
            {
                pcPrefab = hackerPcPrefab;
            }
            else
            {
                pcPrefab = stealthPcPrefab;
            }
            
            if (pcPrefab == null)
            {
                Debug.LogError("Couldn't instantiate character prefab, have you set it?");
                return;
            }

            // Instantiate PC.
            GameObject go = (GameObject)Instantiate(pcPrefab, Vector3.zero, Quaternion.identity);
            if (go == null)
                return;

            pcNetwork = go.GetComponent<PCNetwork>();
            if (pcNetwork == null)
                return;

            // Pass initial values to the PC
            // before spawning.

            // Character network component reference.
            pcNetwork.m_netCharacter = this;

            // Pass Radio Prefabs to the PCNetwork
            pcNetwork.commOKPrefab      = commOKPrefab;
            // Values must be set before NetworkServer.Spawn so they are part of the initial spawn
            // state.
            pcNetwork.commNoPrefab      = commNoPrefab;
            pcNetwork.commBewarePrefab  = commBewarePrefab;
            pcNetwork.commHerePrefab    = commHerePrefab;
            pcNetwork.commWhatPrefab    = commWhatPrefab;

            // Player slot.
            pcNetwork.slot = slot;

            // Player state.
            pcNetwork.Networkstate = state;

            // Spawn PC for everyone.
            NetworkServer.Spawn(go);
        }

        public override void PreStartClient()
        {
            base.PreStartClient();

        }

        public override void OnStartClient()
        {
            base.OnStartClient();
        }


        /// <summary>
        /// Unique Version for OnSerialize and OnDeserialize.
        /// </summary>
        private void UNetVersion()
        { }


        /// <summary>
        /// Serialize network data to write on the network stream.
        /// </summary>
        public override bool OnSerialize(NetworkWriter writer, bool forceAll)
        {
            // This class adds no sync data of its own; only the base class's result decides
            // whether anything was written.
            bool written = false;
            

            // Call base serialize
            bool baseWritten = base.OnSerialize(writer, forceAll);


            return written || baseWritten;
        }


        /// <summary>
        /// Read data from the network stream.
        /// </summary>
        public override void OnDeserialize(NetworkReader reader, bool initialState)
        {
            // Do normal UNET deserialization.
            base.OnDeserialize(reader, initialState);
        }
    }
}
