/*
 * Forwards its own enable and disable to a linked UILobby, so toggling this object starts or tears
 * down the lobby sequence.
 */
using UnityEngine;
using dradelin.Core;

namespace dradelin.Game.GUI
{
    [AddComponentMenu("evlaVex/UI/HUD/UILobbyProxy")]
    public class UILobbyProxy : MonoBehaviour
    {
        public UILobby uiLobby;

        void OnEnable()
        {
            if (uiLobby)
                uiLobby.OnEnableLobby();
        }

        void OnDisable()
        {
            if (uiLobby)
                uiLobby.OnDisableLobby();
        }


    }
}
