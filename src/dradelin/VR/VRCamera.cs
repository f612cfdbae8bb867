/*
 * Keeps this camera object only for VR players: Start destroys the GameObject when player data
 * says VR is off, and keeps it when there is no PlayerData instance. When the game starts the
 * object is deactivated, and a disconnect turns it back on. The handlers are subscribed in Awake
 * and removed on destroy, so they still receive events while the object is inactive.
 */
using UnityEngine;
using dradelin.Core;
using dradelin.Game;


namespace dradelin.VR
{
    [AddComponentMenu("evlaVex/VR/VRCamera")]
    public class VRCamera : MonoBehaviour
    {
        private void Awake()
        {
            GameEvents.GameStarted += HandleGameStarted;
            GameEvents.GameDisconnected += HandleGameDisconnected;
        }

        void Start()
        {
            if (Singleton<PlayerData>.instance && !Singleton<PlayerData>.instance.useVR)
            {
                Destroy(this.gameObject);
            }
        }

        void OnDestroy()
        {
            GameEvents.GameDisconnected -= HandleGameDisconnected;
            GameEvents.GameStarted -= HandleGameStarted;
        }

        private void HandleGameStarted()
        {
            this.enabled = false;
            this.gameObject.SetActive(false);
        }

        private void HandleGameDisconnected(bool error)
        {
            this.enabled = true;
            this.gameObject.SetActive(true);
        }
    }
}
