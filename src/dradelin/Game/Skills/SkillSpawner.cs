/*
 * When the game initializes, copies the skills a player has equipped from a shared collection onto
 * this GameObject. It takes the SkillCollection from skillPrefab and finds this character's
 * NetPlayer, first through the parent PCNetwork slot and otherwise by role. It then copies each
 * skill named in that player's skillSlots and keeps the copies in m_skillList.
 */
using UnityEngine;

using dradelin.Core;
using dradelin.Game.Networking;
namespace dradelin.Game.Skills
{
    using Actors.PC;
    using Engine.Actors.PC;
    using Engine;

    using System.Collections.Generic;

    [AddComponentMenu("xlDev/Skills/SkillSpawner")]
    public class SkillSpawner : MonoBehaviour
    {
        public GameObject skillPrefab = null;
        public int[] skillSlots;
        private SkillCollection m_skillCollection = null;


        private List<SkillBase> m_skillList = null;

        void Awake()
        {
            GameEvents.GameInitializing += HandleGameInit;
        }
        void OnDestroy()
        {
            GameEvents.GameInitializing -= HandleGameInit;
        }

        private void HandleGameInit()
        {

            if (!skillPrefab) return;

            m_skillCollection = skillPrefab.GetComponent<SkillCollection>();

            if (!m_skillCollection)
            {
                Debug.LogError("NO SKILL COLLECTION IN SKILL PREFAB");
                return;
            }

            NetPlayer player = null;


            var net = GetComponentInParent<PCNetwork>();

            if (net == null)
            {
                net = GetComponentInParent<PCNetwork>();
            }

            // The slot is used as an index only when NetManager exists, its players array is long
            // enough and that entry is set.
            if (net != null && NetManager.instance && NetManager.instance.players.Length > net.slot && NetManager.instance.players[net.slot] != null)
            {
                player = NetManager.instance.players[net.slot];
            }

            if (player == null)
            {
                // Fallback: compares each NetPlayer's role with the role of the parent PCAction;
                // when several match, the last one found wins.
                var players = (NetPlayer[])FindObjectsOfType(typeof(NetPlayer));

                foreach (var p in players)
                {
                    if (p && p.role == GetComponentInParent<PCAction>().role)
                    {
                        player = p;
                    }
                }
            }



            if (!player)
            {
                Debug.LogWarning("cant find NetPlayer!");
                return;
            }




            m_skillList = new List<SkillBase>();

            foreach (var slot in player.skillSlots)
            {

                // -1 marks an empty slot; any copy that returns nothing is skipped as well, so the
                // list holds only real skills.
                if (slot == -1) continue;
                Debug.Log(slot);
                SkillBase newSkill = GameUtils.CopyComponent<SkillBase>(this.gameObject, m_skillCollection.GetSkillByID(slot));

                if (!newSkill) continue;

                m_skillList.Add(newSkill);
            }



        }

    }
}
