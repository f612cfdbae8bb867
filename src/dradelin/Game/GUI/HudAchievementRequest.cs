/*
 * Grants two one-off secret achievements. The first call of each method sets its flag, adds one
 * Secret score at the given transform's position and asks the HUD's achievement element to play
 * it; later calls on the same component return early. The HUD is looked up through GUIManager at
 * Start and again when a call finds it missing.
 */
using UnityEngine;
using dradelin.Core;
using dradelin.Game.Networking;

namespace dradelin.Game.GUI
{
    [AddComponentMenu("xlDev/UI/HUD/HudAchievementRequest")]
    public class HudAchievementRequest : MonoBehaviour
    {
        HUD hud;
        bool achPieceOfCake;
        bool ach2Moves1Cup;

        // Use this for initialization
        void Start()
        {
            FindHUD();
        }

        void FindHUD()
        {
            if (GUIManager.instance != null && GUIManager.instance.HUD != null)
                hud = GUIManager.instance.HUD.GetComponent<HUD>();
        }

        public void AchievementPieceOfCake(Transform tr)
        {
            if (achPieceOfCake)
                return;

            achPieceOfCake = true;
            // A missing or destroyed transform tests false, so the score is placed at the origin.
            ScoreManager.UpdateScore(ScoreManager.ScoreType.Secret, tr ? tr.position : Vector3.zero, NetPlayer.PCRole.None, 1);

            if (hud == null)
                FindHUD();

            if (hud.hudAchievement != null)
                hud.hudAchievement.TriggerPieceOfCake();
        }

        public void Achievements2Moves1Cup(Transform tr)
        {
            if (ach2Moves1Cup)
                return;

            ach2Moves1Cup = true;
            ScoreManager.UpdateScore(ScoreManager.ScoreType.Secret, tr ? tr.position : Vector3.zero, NetPlayer.PCRole.None, 1);

            if (hud == null)
                FindHUD();

            if (hud.hudAchievement != null)
                hud.hudAchievement.Trigger2Move1Cup();
        }
    }
}
