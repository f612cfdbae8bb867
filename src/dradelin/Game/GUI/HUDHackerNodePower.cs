/*
 * Colors a row of images as a gauge of how full the node stack is. Start paints every image
 * defaultColor, and UpdatePower, called by HUDHackerNodeHandler, paints a share of them
 * poweredColor.
 */
using UnityEngine;
using System.Collections.Generic;

namespace dradelin.Game.GUI
{
    [AddComponentMenu("xlDev/UI/HUD/HUDHackerNodePower")]
    public class HUDHackerNodePower : MonoBehaviour
    {
        public List<UnityEngine.UI.Image> NodePowerImages;
        public Color defaultColor;
        public Color poweredColor;

        public void UpdatePower(int nodeNumber, int maxNodeNumber)
        {
            if (NodePowerImages == null || maxNodeNumber == 0)
                return;

            // Integer share of images to light. 3 of 4 nodes with 8 images lights 6; 1 of 4 with 5
            // images lights 1, since 5 / 4 rounds down.
            int ratio = (nodeNumber * NodePowerImages.Count) / maxNodeNumber;

            for (int i = 0; i < NodePowerImages.Count; ++i)
            {
                if (i < ratio)
                    NodePowerImages[i].color = poweredColor;
                else
                    NodePowerImages[i].color = defaultColor;
            }
        }

        // Use this for initialization
        private void Start()
        {
            SetDefaultColor();
        }

        // Update is called once per frame
        private void Update()
        {
        }

        #region private methods
        private void SetDefaultColor()
        {
            for (int i = 0; i < NodePowerImages.Count; ++i)
            {
                NodePowerImages[i].color = defaultColor;
            }
        }
        #endregion
    }
}
