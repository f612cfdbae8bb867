/*
 * Every frame, writes an Image's fillAmount into a Text as a whole percentage, and does nothing
 * unless both are assigned.
 */
using UnityEngine;
using UnityEngine.UI;

namespace dradelin.Game.Utility
{
    [AddComponentMenu("evlaVex/Utility/PrintFillAmoutPercent")]
    public class PrintFillAmoutPercent : MonoBehaviour
    {
        public Text percentText;
        public Image fillAmount;

        void Update()
        {
            if (!percentText || !fillAmount)
                return;

            // The cast truncates, so a fillAmount of 0.456 becomes 45.6 and is shown as 45%.
            int value = (int)(fillAmount.fillAmount * 100);
            percentText.text = value.ToString() + "%";
        }
    }
}
