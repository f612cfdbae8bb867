/*
 * Runs the character-choice menu. Its 3D scene is shown only while the menu is enabled. The menu
 * remembers the last button passed to SelectButton, and re-enabling replays that button's trigger
 * and gives it focus. The first-player camera stick spins the selected character, and the chosen
 * gender is written into the shared player data.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using dradelin.Core;
using dradelin.Game.Inputs;
using dradelin.Game.ExternalFiles;
using dradelin.Engine.Utility;

namespace dradelin.Game.GUI {
    [AddComponentMenu("xlDev/UI/Menu/CharacterSelectionMenu")]
    [ExecuteInEditMode]
    public class CharacterSelectionMenu : MonoBehaviour {

        [Header("Menu references")]
        public GameObject menu3D;

        public EventTriggerScript defaultSelectedButton;

        public EventTriggerScript[] onSelect;

        public EventTriggerScript[] onUnselect;

        [Header("Character Prefabs")]
        public GameObject stealthMalePrefab;
        public GameObject stealthFemalePrefab;

        private EventTriggerScript m_currentlySelectedButton;

        [Header("Character rotation")]
        public float joystickSensibilityThreshold = 0.4f;

        public float rotationSpeed = 1.0f;

        public Transform selectedCharacter { get; set; }

        public float defaultRotationDuration = 1.0f;

        public Vector3 defaultRotation = Vector3.zero;

        void Start() {
            if(defaultSelectedButton) {
                m_currentlySelectedButton = defaultSelectedButton;
                if(m_currentlySelectedButton.GetComponent<Button>()) {
                    m_currentlySelectedButton.GetComponent<Button>().Select();
                }
            }
        }

        /// <summary>
        /// ExecuteInEditMode makes this toggle menu3D in the editor too. Unity runs Start after the
        /// first OnEnable, so on the first enable m_currentlySelectedButton is still empty unless
        /// SelectButton already set it; only later enables replay it.
        /// </summary>
        void OnEnable() {
            if(menu3D) {
                menu3D.SetActive(true);
            }

            if(m_currentlySelectedButton) {
                m_currentlySelectedButton.InvokeMethods();

                if(m_currentlySelectedButton.GetComponent<Button>()) {
                    m_currentlySelectedButton.GetComponent<Button>().Select();
                }
            }
        }

        void OnDisable() {
            if(menu3D) {
                menu3D.SetActive(false);
            }
        }

        void Update() {
            if(selectedCharacter) {
                float axisY = InputInterface.instance.GetAxis("Camera_Horizontal_P1");
                // Dead zone example: with the 0.4 threshold an axis of 0.3 does nothing, while 0.8
                // at rotationSpeed 1 turns the character 0.8 degrees per second around its up
                // axis, scaled by frame time.
                if(axisY < -joystickSensibilityThreshold || axisY > joystickSensibilityThreshold) {
                    selectedCharacter.Rotate(Vector3.up * axisY * Time.deltaTime * rotationSpeed);
                }
            }
        }

        /// <summary>
        /// Runs every unselect trigger except the one on except itself or on a direct child of
        /// except.
        /// </summary>
        public void UnselectAll(Transform except) {
            for(int i = 0; i < onUnselect.Length; i++) {
                if(onUnselect[i].transform != except && onUnselect[i].transform.parent != except)
                    onUnselect[i].InvokeMethods();
            }
        }

        /// <summary>
        /// Tweens the local rotation back to defaultRotation over defaultRotationDuration seconds
        /// with DOTween.
        /// </summary>
        public void DefaultRotation(Transform tr) {
            tr.DOLocalRotate(defaultRotation, defaultRotationDuration);
        }

        public void SelectButton(EventTriggerScript eventTrigger) {
            // A null trigger keeps the previous remembered button.
            if(!eventTrigger) {
                return;
            }

            m_currentlySelectedButton = eventTrigger;
        }

        /// <summary>
        /// Key 0 is male and 1 female, matching the gender test the slot screen uses to pick its
        /// prefab.
        /// </summary>
        public void SelectMale() {
            if(PlayerData.instance) {
                PlayerData.instance.characterKey = 0;
            }
        }

        public void SelectFemale() {
            if(PlayerData.instance) {
                PlayerData.instance.characterKey = 1;
            }
        }
    }
}
