/*
 * Rate-limits chances for the player to talk with game objects. CanTalk succeeds only while
 * talking is enabled and a random roll falls at or below dialogProbalbility. Each success starts a
 * coroutine that turns talking off for disableTime seconds and then back on. The component
 * destroys itself when the game unloads.
 */
using UnityEngine;
using System.Collections;

using dradelin.Core;

namespace dradelin.Game
{
    /// <summary>
    ///  CommunicationManager
    ///  responsible for events concerning the communication between the player and gameobjects
    /// </summary>
    [AddComponentMenu("xlDev/Managers/CommunicationManager")]
    public class CommunicationManager : Singleton<CommunicationManager>
    {
        [Range(0f, 1f)]
        public float dialogProbalbility = 0.2f;
        public float disableTime = 10;

        public bool enabledTalk { get; set; }

        public static bool CanTalk()
        {
            if (!Singleton<CommunicationManager>.instance.enabledTalk) { return false; }
            // With the default of 0.2, a roll of 0.15 passes and a roll of 0.35 fails, so about
            // one call in five succeeds.
            float rand = UnityEngine.Random.Range(0f, 1f);
            if (rand > Singleton<CommunicationManager>.instance.dialogProbalbility) { return false; }
            Singleton<CommunicationManager>.instance.StartCoroutine(CommunicationCR());
            return true;
        }

        protected override void Awake()
        {
            base.Awake();

            Singleton<CommunicationManager>.instance.enabledTalk = true;

            GameEvents.GameUnloading += HandleGameUnload;
        }

        /// <summary>
        /// Framework destruction.
        /// </summary>
        protected override void OnDestroy()
        {
            GameEvents.GameUnloading -= HandleGameUnload;

            base.OnDestroy();
        }

        private void HandleGameUnload()
        {
            // KILL..
            Destroy(this);
        }

        private static IEnumerator CommunicationCR()
        {
            float timer = 0f;
            // Talking is switched off before the wait, so CanTalk returns false for the whole
            // cooldown; the timer adds scaled frame time, so a time scale of zero stalls it.
            Singleton<CommunicationManager>.instance.enabledTalk = false;
            while (timer < Singleton<CommunicationManager>.instance.disableTime)
            {
                timer += Time.deltaTime;
                yield return null;
            }
            Singleton<CommunicationManager>.instance.enabledTalk = true;
        }
    }
}
