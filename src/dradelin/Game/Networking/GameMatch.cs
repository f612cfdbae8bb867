/*
 * UI row for one game in a server browser, showing the game and player names and passing selection
 * to the parent ServerBrowser.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;


namespace dradelin.Game.Networking
{
    public class GameMatch : MonoBehaviour
    {
        public Text uiGameName;
        public Text uiPlayerName;

        /// <summary>
        /// Write-only; the text goes straight to uiGameName, which must be assigned in the
        /// inspector.
        /// </summary>
        public string GameName
        {
            set
            {
                uiGameName.text = value;
            }
        }

        public string PlayerName
        {
            set
            {
                uiPlayerName.text = value;
            }
        }

        /// <summary>
        /// Set to ulong.MaxValue each time the row is enabled or disabled, and keeps that value
        /// until something else assigns it.
        /// </summary>
        internal ulong networkId;

        ServerBrowser m_serverBrowser;


        protected void Start()
        {
            // Looks up the browser on this object or its parents once; with none found, selecting
            // and unselecting do nothing.
            m_serverBrowser = GetComponentInParent<ServerBrowser>();
        }

        protected void OnEnable()
        {
            networkId = ulong.MaxValue;
        }
        protected void OnDisable()
        {
            networkId = ulong.MaxValue;
        }


        public void SelectMatch()
        {
            if (m_serverBrowser)
                m_serverBrowser.SelectGameMatch(this);
        }


        public void UnselectMatch()
        {
            if (m_serverBrowser)
                m_serverBrowser.UnselectGameMatch(this);
        }
    }
}
