/*
 * Gives each game a random start trigger. On game initialization it saves AudioManager's
 * triggerOnStart and replaces it with one of onStartChoices; on mission end it puts the saved
 * trigger back. Events are hooked in Start, so initializations before then go unseen.
 */
using System;
using dradelin.Game;

namespace dradelin.Engine.Audio
{
    using Core;
    using UnityEngine;

    [AddComponentMenu("xlDev/Audio/AudioRandomizer")]
    public class AudioRandomizer : MonoBehaviour
    {
        public TriggerOnStart[] onStartChoices;

        protected TriggerOnStart originalOnStart;
        protected AudioManager mgr;

        private void Start()
        {
            GameEvents.GameInitializing += this.HandleGameInit;
            GameEvents.MissionEnded += HandleMissionEnd;
        }

        private void OnDestroy()
        {
            GameEvents.MissionEnded -= HandleMissionEnd;
            GameEvents.GameInitializing -= this.HandleGameInit;
        }

        private void HandleGameInit()
        {
            mgr = Singleton<AudioManager>.instance;
            if (!mgr)
                return;

            this.originalOnStart = mgr.triggerOnStart;

            if (this.onStartChoices != null && this.onStartChoices.Length > 0)
            {
                // Seeded from the clock's tick count cast to int; Next(0, Length) returns an index
                // from 0 to Length - 1, so with 3 choices any of the three can be picked.
                var rand = new System.Random((int)DateTime.Now.Ticks);
                var index = rand.Next(0, this.onStartChoices.Length);
                mgr.triggerOnStart = this.onStartChoices[index];
            }
        }

        private void HandleMissionEnd(bool win)
        {
            // Nothing is restored if no manager was found or the saved trigger was unassigned.
            if (!mgr || !this.originalOnStart)
                return;

            mgr.triggerOnStart = this.originalOnStart;
        }
    }

}
