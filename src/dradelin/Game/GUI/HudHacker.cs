/*
 * HUD for the hacker player that shows its inventory's remaining capacity as text. It subscribes
 * to the inventory's item-count event at game init and unsubscribes at game term. Outside local
 * multiplayer, it hides itself when PlayerData.IsPlayer1 holds for playerStealth.
 */
using UnityEngine;
using dradelin.Core;
using dradelin.Engine.Objects;
using dradelin.Game.Inputs;
using UnityEngine.UI;

namespace dradelin.Game.GUI
{
    [AddComponentMenu("evlaVex/UI/HudHacker")]
    // UI that display the player status
    public class HudHacker : HudPC
    {
        public Transform remainingNodesLabel;
        private Text remainingNodesUILabel;

        protected override void Awake()
        {
            base.Awake();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
        }

        /// <summary>
        /// called when the game is ready
        /// </summary>
        protected override void HandleGameInit()
        {
            base.HandleGameInit();
            if (pcCtrl.inv != null)
            {
                // remainingNodesLabel must be assigned here whenever the controller has an
                // inventory.
                remainingNodesUILabel = remainingNodesLabel.GetComponent<Text>();

                if (remainingNodesUILabel != null)
                {
                    // The handler is subscribed only when the Text was found. HandleGameTerm uses
                    // the same check, so it unsubscribes only when it subscribed.
                    pcCtrl.inv.ThisInventory.OnChangeItemCount += OnChangeItemCount;
                }
            }

            if (!PlayerData.IsLocalMultiplayer() && PlayerData.IsPlayer1(playerStealth))
            {
                gameObject.SetActive(false);
            }
        }

        public override void HandleGameStarted()
        {
            base.HandleGameStarted();

            // The hide check is repeated at game start, not only at init.
            if (!PlayerData.IsLocalMultiplayer() && PlayerData.IsPlayer1(playerStealth))
            {
                gameObject.SetActive(false);
            }
        }

        public override void HandleGameTerm()
        {
            base.HandleGameTerm();
            if (remainingNodesUILabel != null)
            {
                pcCtrl.inv.ThisInventory.OnChangeItemCount -= OnChangeItemCount;
            }
        }

        private void OnChangeItemCount(int itemCount, int capacityLeft, int itemMax)
        {
            if (remainingNodesUILabel != null)
            {
                // With capacityLeft 3, itemCount 2 and itemMax 5, the label reads "3 (2/5)".
                remainingNodesUILabel.text = string.Format("{0} ({1}/{2})", capacityLeft, itemCount, itemMax);
            }
        }

        protected void Update()
        {
        }
    }
}
