/*
 * Switches a 3D menu scene between preset layouts: each Menu3DState maps to a StateType that turns
 * listed GameObjects on or off and reparents the two player models under its anchors. Callers hand
 * over models with SetPlayersModels, then ChangeMenuState applies the matching layout. The
 * component destroys the models on return to the main menu, on entering the Disabled state and on
 * its own destruction. ChangeCharacterAnim plays win or lose animations in the end menu, and
 * LevelUp toggles the per-player level-up objects.
 */
using UnityEngine;
using dradelin.Core;


namespace dradelin.Game.GUI
{
    [AddComponentMenu("evlaVex/UI/Menu/Main Menu 3D")]
    public class MainMenu3D : MonoBehaviour
    {
        public enum Menu3DState
        {
            Disabled = 0,
            Lobby,
            EndMenu,
            LobbyTuto,
            EndMenuTuto,
        }

        public enum AnimState
        {
            Idle = 0,
            Win,
            Fail,
            LevelUp,
        }

        /// <summary>
        /// One layout: enabledGO are switched on, disabledGO off, and the models are moved under
        /// the parent anchors.
        /// </summary>
        [System.Serializable]
        public class StateType
        {
            [Header("Enabled / Disabled GameObjects")]
            public GameObject[] enabledGO;
            public GameObject[] disabledGO;

            [Header("Parent GameObjects")]
            public GameObject currentPlayerParent;
            public GameObject otherPlayerParent;
            
            public void OnActivate(GameObject currentPlayerModel = null, GameObject otherPlayerModel = null)
            {
                // Null entries in either array are skipped, so empty inspector slots are allowed.
                foreach (var t_go in enabledGO)
                {
                    if (!t_go)
                        continue;

                    t_go.SetActive(true);
                }

                foreach (var t_go in disabledGO)
                {
                    if (!t_go)
                        continue;

                    t_go.SetActive(false);
                }

                SetParent(currentPlayerModel, currentPlayerParent);
                SetParent(otherPlayerModel, otherPlayerParent);
            }

            /// <summary>
            /// A missing model or anchor leaves that model where it is. Otherwise the model becomes
            /// a child of the anchor with local scale one and zero local position and rotation, so
            /// it sits exactly on the anchor.
            /// </summary>
            private void SetParent(GameObject go, GameObject parent)
            {
                if (!go || !parent)
                    return;

                go.transform.SetParent(parent.transform);
                go.transform.localScale = Vector3.one;
                go.transform.localPosition = Vector3.zero;
                go.transform.localEulerAngles = Vector3.zero;
            }
        }
        /// <summary>
        /// Empty subclasses give each state its own serializable type; they add no behaviour.
        /// </summary>
        [System.Serializable]
        public class DisabledState : StateType { }
        [System.Serializable]
        public class LobbyState : StateType { }
        [System.Serializable]
        public class EndMenuState : StateType { }


        [Header("Menu States")]
        public DisabledState disabledState;
        public LobbyState lobbyState;
        public LobbyState lobbyTutoState;
        public EndMenuState endMenuState;
        public EndMenuState endMenuTutoState;

        /// <summary>
        /// Set to Disabled in Awake; within this component it changes only through ChangeMenuState.
        /// </summary>
        public Menu3DState currentState { get; set; }
        public GameObject currentPlayerGO { get; set; }
        public GameObject otherPlayerGO { get; set; }

        public GameObject P1LvlUp;
        public GameObject P2LvlUp;

        void Awake()
        {
            currentState = Menu3DState.Disabled;
            GameEvents.MainMenu += HandleMainMenu;
            GameEvents.MissionEnded += HandleMissionEnded;
        }

        void HandleMissionEnded(bool win)
        {
        }

        void OnDestroy()
        {
            if (currentPlayerGO)
                Destroy(currentPlayerGO);
            if (otherPlayerGO)
                Destroy(otherPlayerGO);
            GameEvents.MissionEnded -= HandleMissionEnded;
            GameEvents.MainMenu -= HandleMainMenu;
        }

        void HandleMainMenu()
        {
            // The models are destroyed and nulled before switching to Disabled, so ChangeMenuState
            // then has no models to reparent or destroy.
            if (currentPlayerGO)
            {
                Destroy(currentPlayerGO);
                currentPlayerGO = null;
            }
            if (otherPlayerGO)
            {
                Destroy(otherPlayerGO);
                otherPlayerGO = null;
            }
            ChangeMenuState(Menu3DState.Disabled);
        }


        public void SetPlayersModels(GameObject current, GameObject other)
        {
            // Only non-null arguments replace the stored models, so passing null for one keeps the
            // previous model. Call this before ChangeMenuState so the layout can reparent the new
            // models.
            if (current)
                currentPlayerGO = current;
            if (other)
                otherPlayerGO = other;
        }

        public void ChangeMenuState(Menu3DState newState)
        {
            currentState = newState;

            switch (currentState)
            {
                // The disabled layout is applied first and the models are destroyed after it; both
                // level-up objects are then hidden.
                case Menu3DState.Disabled:
                    disabledState.OnActivate(currentPlayerGO, otherPlayerGO);
                    if (currentPlayerGO)
                        Destroy(currentPlayerGO);

                    if (otherPlayerGO)
                        Destroy(otherPlayerGO);
                    LevelUp(true, false);
                    LevelUp(false, false);
                    break;


                case Menu3DState.Lobby:
                    lobbyState.OnActivate(currentPlayerGO, otherPlayerGO);
                    break;
                case Menu3DState.EndMenu:
                    endMenuState.OnActivate(currentPlayerGO, otherPlayerGO);
                    break;
                case Menu3DState.LobbyTuto:
                    lobbyTutoState.OnActivate(currentPlayerGO, otherPlayerGO);
                    break;
                case Menu3DState.EndMenuTuto:
                    endMenuTutoState.OnActivate(currentPlayerGO, otherPlayerGO);
                    break;
                default:
                    break;
            }
        }


        public void ChangeCharacterAnim(bool win)
        {
            // Only the EndMenu state plays these animations; EndMenuTuto and every other state
            // return at once.
            if (currentState != Menu3DState.EndMenu)
                return;

            // Both models get the same outcome, and a model without a MenuCharAnimReady component
            // is skipped.
            if (currentPlayerGO)
            {
                if (win == true)
                {
                    MenuCharAnimReady anim = currentPlayerGO.GetComponent<MenuCharAnimReady>();
                    if (anim)
                    {
                        anim.SetWin();
                    }
                }
                else
                {
                    MenuCharAnimReady anim = currentPlayerGO.GetComponent<MenuCharAnimReady>();
                    if (anim)
                    {
                        anim.SetLose();
                    }
                }
            }
            if (otherPlayerGO)
            {
                if (win == true)
                {
                    MenuCharAnimReady anim = otherPlayerGO.GetComponent<MenuCharAnimReady>();
                    if (anim)
                    {
                        anim.SetWin();
                    }
                }
                else
                {
                    MenuCharAnimReady anim = otherPlayerGO.GetComponent<MenuCharAnimReady>();
                    if (anim)
                    {
                        anim.SetLose();
                    }
                }
            }
        }

        public void LevelUp(bool isP1, bool active)
        {
            // isP1 picks which object is toggled; an unassigned object is left alone.
            if (isP1 && P1LvlUp)
            {
                P1LvlUp.SetActive(active);
            }
            if (!isP1 && P2LvlUp)
            {
                P2LvlUp.SetActive(active);
            }
        }
    }
}
