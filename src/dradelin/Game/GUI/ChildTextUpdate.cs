/*
 * Pushes one string to a main Text and to a set of extra Text elements; only the main element also
 * takes the colour, and unassigned entries are skipped.
 */
using UnityEngine;
using UnityEngine.UI;

namespace dradelin.Game.GUI
{
    [AddComponentMenu("xlDev/UI/HUD/ChildTextUpdate")]
    public class ChildTextUpdate : MonoBehaviour
    {
        public Text mainElement;
        public Text[] otherElements;

        public void UpdateText(string s, Color c)
        {
            if (mainElement)
            {
                mainElement.text = s;
                mainElement.color = c;
            }

            foreach (Text t in otherElements)
            {
                if (t)
                {
                    t.text = s;
                }
            }
        }
    }
}
