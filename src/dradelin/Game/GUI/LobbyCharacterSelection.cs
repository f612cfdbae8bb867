/*
 * Lobby element for character selection whose lobby start and stop only call LobbyElement, which
 * sets m_started; its Start and Update are empty.
 */
using UnityEngine;
using UnityEngine.UI;
using dradelin.Game.Inputs;
using dradelin.Core;
using UnityEngine.SceneManagement;

namespace dradelin.Game.GUI
{
    [AddComponentMenu("xlDev/UI/HUD/LobbyCharacterSelection")]
    public class LobbyCharacterSelection : LobbyElement
    {
        public override void OnLobbyStart()
        {
            base.OnLobbyStart();
        }

        public override void OnLobbyStop()
        {
            base.OnLobbyStop();
        }

        void Start()
        {

        }

        void Update()
        {
        }
    }
}
