/*
 * Closes a minigame panel: fires Close on the minigame animator, deactivates this object, then
 * fires Close on the bloc animator; either animator may be unassigned.
 */
using UnityEngine;
using dradelin.Engine.Actors.PC;
using dradelin.Game.Networking;
using dradelin.Game.ExternalFiles;

namespace dradelin.Game.GUI
{
    [AddComponentMenu("xlDev/UI/HUD/HudActionPanelMinigames")]
    public class HudActionPanelMinigames : MonoBehaviour
    {
        public Animator MGAnim;
        public Animator blocAnim;

        public void CloseMGAnim()
        {
            if(MGAnim)
            {
                MGAnim.SetTrigger("Close");
            }

            gameObject.SetActive(false);

            if (blocAnim)
            {
                blocAnim.SetTrigger("Close");
            }
        }
    }
}
