/*
 * Base component for lobby UI pieces. It holds the owning UILobby and a seed assigned from
 * outside, tracks whether the lobby has started through virtual start and stop calls, and lets
 * subclasses ask whether the local player is the host.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

namespace dradelin.Game.GUI
{
    [AddComponentMenu("xlDev/UI/HUD/LobbyElement")]
    public class LobbyElement : MonoBehaviour
    {
        public UILobby lobbyRoot
        {
            get; set;
        }

        public int lobbySeed
        {
            get; set;
        }

        protected bool m_started;

        public virtual void OnLobbyStart()
        {
            m_started = true;
        }

        public virtual void OnLobbyStop()
        {
            m_started = false;
        }

        /// <summary>
        /// Returns false when no lobby or host is set, and true only when the host is both the
        /// local player and flagged as the lobby host.
        /// </summary>
        protected virtual bool LocalPlayerIsLobbyHost()
        {
            if (!lobbyRoot || !lobbyRoot.lobbyHost)
                return false;

            return lobbyRoot.lobbyHost.isLocalPlayer && lobbyRoot.lobbyHost.isLobbyHost;
        }
    }

}
