/*
 * Fills the address input field with the network manager's current address once, at Start, when a
 * field is assigned.
 */
using UnityEngine;
using UnityEngine.UI;
using dradelin.Game.Networking;

namespace dradelin.Game.GUI
{
    [AddComponentMenu("xlDev/UI/GUIAddressIP")]
    public class GUIAddressIP : MonoBehaviour
    {

        public InputField targetIpTxt;
        
        public void Start()
        {
            if (targetIpTxt != null)
                targetIpTxt.text = NetManager.instance.networkAddress;
        }


    }
}
