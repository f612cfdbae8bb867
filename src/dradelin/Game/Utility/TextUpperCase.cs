/*
 * Keeps a UI Text's contents upper-case: OnEnable converts once, and Update converts again
 * whenever the text differs from the last value it wrote. If no Text is assigned, the one on this
 * GameObject is used.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using dradelin.Game;


namespace dradelin.Game.Utility
{
    public class TextUpperCase : MonoBehaviour
    {
        public Text text;
        private string previousText = "-";

        void Update()
        {
            GetTextComponent();

            if (text && !string.IsNullOrEmpty(text.text) && text.text != previousText)
            {
                text.text = text.text.ToUpper();
                previousText = text.text;
            }
        }

        void OnEnable()
        {
            GetTextComponent();

            if (text && !string.IsNullOrEmpty(text.text))
            {
                text.text = text.text.ToUpper();
            }
        }

        private void GetTextComponent()
        {
            if (!text) text = GetComponent<Text>();
        }
    }
}
