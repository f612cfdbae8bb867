/*
 * Checks at Start whether a GameStateManager singleton instance exists. If it does not, it logs a
 * warning and loads the scene at build index 0. On GameUnloading it destroys itself and its
 * GameObject, and OnDestroy then removes the handler.
 */
using UnityEngine;
using dradelin.Core;

namespace dradelin.Game.Utility
{
    [AddComponentMenu("evlaVex/Utility/Check Level")]
    public class CheckLevel : MonoBehaviour
    {
        void Awake()
        {
            GameEvents.GameUnloading += HandleGameUnload;
        }

        void OnDestroy()
        {
            GameEvents.GameUnloading -= HandleGameUnload;
        }

        private void HandleGameUnload()
        {
            Destroy(this);
            Destroy(gameObject);
        }

        void Start()
        {
            if (Singleton<GameStateManager>.instance == null)
            {
                Debug.LogWarning("Managers not found, the scene is not sane. Loading main scene to fix that...");
                UnityEngine.SceneManagement.SceneManager.LoadScene(0);
            }
        }
    }
}
