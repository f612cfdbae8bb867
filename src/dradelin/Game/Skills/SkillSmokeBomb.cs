/*
 * Active skill that gives a player a smoke cloud. At game start it makes one hidden cloud from the
 * prefab for the player's role. On network activation it moves that cloud to the player and shows
 * it, and a coroutine hides it after smokeDuration seconds and ends the skill. OnActivate only
 * forwards the skill ID to the actions object.
 */
using UnityEngine;
using System.Collections;

namespace dradelin.Game.Skills{

	 [AddComponentMenu("xlDev/Skills/SkillSmokeBomb")]
	 public class SkillSmokeBomb: ActiveSkill {

		public GameObject stealthSmokeBombPrefab = null;
		public GameObject hackerSmokeBombPrefab = null;

        private GameObject m_stealthsmokeBombGO = null;
        private GameObject m_hackersmokeBombGO = null;


        public float smokeDuration = 3.0f;

        protected override void HandleGameStarted()
        {
            base.HandleGameStarted();

            // Any controller other than the stealth one, including a null one, gets the hacker
            // prefab.
            if (m_pcCtrl == PlayerData.stealth)
            {
                InstantiateSmokeBomb(stealthSmokeBombPrefab, ref m_stealthsmokeBombGO);
                
            }
            else
            {
                InstantiateSmokeBomb(hackerSmokeBombPrefab, ref m_hackersmokeBombGO);
            }
        }

        void InstantiateSmokeBomb(GameObject prefab, ref GameObject instance)
        {
            if (!prefab) return;

            // The instance is written back through ref, so only this role's field is set and the
            // other stays null.
            instance = GameObject.Instantiate<GameObject>(prefab);
            if (instance == null) return;
            instance.SetActive(false);
        }


        public override void OnActivate()
        {
            // When the controller or actions are missing, the base activation is skipped too.
            if (!m_pcCtrl || !m_pcAction)
                return;
            
            base.OnActivate();

            m_pcAction.ActivateSkill(skillID);
            Debug.Log("SkillSmokeBomb");
        }
        public override void OnNetActivation()
        {
            base.OnNetActivation();

            if (m_hackersmokeBombGO)
            {
                ActivateSmokebomb(ref m_hackersmokeBombGO, true);
            }
            if (m_stealthsmokeBombGO)
            {
                ActivateSmokebomb(ref m_stealthsmokeBombGO, true);
            }

            // The coroutine is not stored, so each activation starts its own independent timer.
            StartCoroutine(AutoStopDelay(smokeDuration));
           
        }

        public IEnumerator AutoStopDelay(float delay)
        {
            yield return new WaitForSeconds(delay);

            //Do the action after the delay time has finished.
            StopSmokeScreen();
        }

        void StopSmokeScreen()
        {
            OnSkillEnd();

            if (m_hackersmokeBombGO)
            {
                ActivateSmokebomb(ref m_hackersmokeBombGO, false);
            }

            if (m_stealthsmokeBombGO)
            {
                ActivateSmokebomb(ref m_stealthsmokeBombGO, false);
            }
        }

        void ActivateSmokebomb(ref GameObject smokeBomb, bool active)
        {
            if (!smokeBomb || !m_pcCtrl)
                return;

            // Moves the cloud to the player's current position both when showing and when hiding
            // it.
            smokeBomb.transform.position = m_pcCtrl.transform.position;
            smokeBomb.SetActive(active);
        }
    }

}
