/*
 * Rotates this object each frame, in edit mode too because of ExecuteInEditMode, to face the main
 * camera of the player picked by playerToFollow.
 */
using UnityEngine;
using dradelin.Engine.Actors.PC;
using dradelin.Game;

namespace dradelin.Engine.Utility
{
    [ExecuteInEditMode]
    public class CameraLookAtPlayer : MonoBehaviour
    {
        public enum PlayerToFollow
        {
            Stealth,
            Hacker
        }

        public PlayerToFollow playerToFollow;

        void Update()
        {
            // Any value other than Stealth falls through to the hacker.
            if (playerToFollow == PlayerToFollow.Stealth)
                LookAt(PlayerData.stealth);
            else
                LookAt(PlayerData.hacker);
        }

        private void LookAt(PCController pcctrl)
        {
            // A missing player or camera leaves the rotation as it was.
            if (!pcctrl || !pcctrl.MainCamera)
                return;

            transform.LookAt(pcctrl.MainCamera.transform);
        }
    }
}
