/*
 * Sets the Text on the same object once, at start, to the player 1 or player 2 label based on
 * PlayerData.isPlayer1; with no Text component it does nothing.
 */
using UnityEngine;
using UnityEngine.UI;
using dradelin.Core;
using dradelin.Game;
using dradelin.Game.GUI;

namespace dradelin.Game.GUI {
    [AddComponentMenu("xlDev/UI/Menu/CharacterSelectionPanel")]
    public class CharacterSelectionPanel : MonoBehaviour {

        public string player1Label = "Player 1";

        public string player2Label = "Player 2";

        // Use this for initialization
        void Start() {
            Text label = GetComponent<Text>();
            if(label != null) {
                if(PlayerData.isPlayer1) {
                    label.text = player1Label;
                } else {
                    label.text = player2Label;
                }
            }
        }

        // Update is called once per frame
        void Update() {

        }
    }
}
