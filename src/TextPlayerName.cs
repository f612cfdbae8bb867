/*
 * Every frame, writes the name of the local or the other player's selected character, picked by
 * playerName, into the Text on the same GameObject.
 */
using UnityEngine;

using UnityEngine.UI;
using Game = dradelin.Game;

public class TextPlayerName : MonoBehaviour
{
    public enum PlayerName { Local, Other }
    public PlayerName playerName;
    private Text label;

    // Use this for initialization
    void Start()
    {
        label = GetComponent<Text>();
    }

    // Update is called once per frame
    void Update()
    {
        // With no selected character, the label keeps its previous text.
        if (playerName == PlayerName.Local && Game.PlayerAccount.GetSelectedCharacterLocal() != null)
        {
            label.text = Game.PlayerAccount.GetSelectedCharacterLocal().name;
        }
        else if (playerName == PlayerName.Other && Game.PlayerAccount.GetSelectedCharacterOther() != null)
        {
            label.text = Game.PlayerAccount.GetSelectedCharacterOther().name;
        }
    }
}
