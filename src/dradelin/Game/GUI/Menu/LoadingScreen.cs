/*
 * Drives the loading screen. On Awake it picks a tip and, if enabled, a random background sprite;
 * neither changes while PlayerData.isRestarting is set. While the screen is enabled it listens for
 * GameEvents.PlayerReadyToPlay. Until that event fires, the loading icon and loading text are
 * shown; after it, the icon is hidden and the text becomes a press-any-key prompt. Translated text
 * comes from the assigned TaggedTextFinder or TaggedTextCollection, otherwise from the plain
 * string fields. PrintNextTips steps through the tips in a loop.
 */
using System;
using dradelin.Game.ExternalFiles;
using dradelin.Game.Inputs;
using dradelin.Core;
using UnityEngine;
using UnityEngine.UI;

namespace dradelin.Game.GUI.Menu
{	
	public class LoadingScreen : MonoBehaviour
	{
        [Header("Background iamge")]
        public bool useRandomBackground;
        public Image backgroundImage;
        public Sprite[] backgroundSprites;

        [Header("Text & Tips")]
        public GameObject loadingIcon;
        public Text loadingText;
        public string loadingContentText = "Loading";
        public TaggedTextFinder loadingTextFinder;

        public TaggedTextFinder pressKeyTextFinder;
        public string pressAnykeyText = "Press any key...";

        public TaggedTextCollection TipsCollection;
        public Text tipsText;
        /// <summary>
        /// Index into TipsCollection.translatedText of the tip on screen; it starts at 0.
        /// </summary>
        private int m_currentTips;

        private const float joystickSensibilityThreshold = 0.5f;

        private void Awake()
        {
            SetTips();
            SetBackgroundImage();
        }

		void OnEnable()
		{
            // Subscribed here and removed in OnDisable, so a disabled screen ignores the event and
            // repeated enabling does not add the handler twice.
            GameEvents.PlayerReadyToPlay += HandlePlayerReadyToPlay;

            if (loadingIcon)
                loadingIcon.SetActive(true);

            if (loadingText)
                loadingText.text = loadingTextFinder != null ? loadingTextFinder.translatedText : loadingContentText;
		}

        void OnDisable()
        {
            GameEvents.PlayerReadyToPlay -= HandlePlayerReadyToPlay;
        }

        void SetTips()
        {
            // During a restart the tip text is left as it is.
            if (!PlayerData.isRestarting)
            {
                if (TipsCollection.translatedText.Count > 0)
                    m_currentTips = UnityEngine.Random.Range(0, TipsCollection.translatedText.Count);

                if (TipsCollection.translatedText.Count > 0)
                    m_currentTips = UnityEngine.Random.Range(0, TipsCollection.translatedText.Count);

                // Shows "NO TIPS" when the index is out of range or the entry is null.
                if (tipsText && TipsCollection.translatedText != null && m_currentTips < TipsCollection.translatedText.Count && TipsCollection.translatedText[m_currentTips] != null)
                    tipsText.text = TipsCollection.translatedText[m_currentTips];
                else if (tipsText)
                    tipsText.text = "NO TIPS";
            }
        }

        void SetBackgroundImage()
        {
            if (!backgroundImage || backgroundSprites == null || backgroundSprites.Length < 1)
                return;

            if (useRandomBackground && !PlayerData.isRestarting)
            {
                // Reseeds the shared UnityEngine.Random state with the current clock ticks cast to
                // int.
                UnityEngine.Random.seed = (int)DateTime.Now.Ticks;
                // Integer Range excludes its upper bound, so with 3 sprites the index is 0, 1 or
                // 2; without the random option the assigned sprite stays.
                this.backgroundImage.sprite = backgroundSprites[UnityEngine.Random.Range(0, backgroundSprites.Length)];
            }
        }
        /// <summary>
        /// Hides the spinner and switches the text to the press-key prompt once the player can
        /// continue.
        /// </summary>
        void HandlePlayerReadyToPlay()
        {
            if (loadingIcon)
                loadingIcon.SetActive(false);

            if (loadingText)
                loadingText.text = pressKeyTextFinder != null ? pressKeyTextFinder.translatedText : pressAnykeyText; ;
        }

        /// <summary>
        /// Starts from the P1 vertical axis. A keyboard Up or Down press in this frame overrides it
        /// with 1 or -1, and Down wins when both are pressed.
        /// </summary>
        float GetVerticalInput()
        {
            float t = 0f;

            t = dradelin.Core.Singleton<InputInterface>.instance.GetAxis("Minigame_Vertical_P1");

            if (InputInterface.instance.GetButtonDown("Minigame_Up_Keyboard"))
                t = 1f;

            if (InputInterface.instance.GetButtonDown("Minigame_Down_Keyboard"))
                t = -1f;

            return t;
        }
        /// <summary>
        /// Same as the vertical case: a Right or Left key press overrides the axis with 1 or -1,
        /// and Left wins when both are pressed.
        /// </summary>
        float GetHorizontalInput()
        {
            float t = 0f;

            t = dradelin.Core.Singleton<InputInterface>.instance.GetAxis("Minigame_Horizontal_P1");

            if (InputInterface.instance.GetButtonDown("Minigame_Right_Keyboard"))
                t = 1f;

            if (InputInterface.instance.GetButtonDown("Minigame_Left_Keyboard"))
                t = -1f;

            return t;
        }

        /// <summary>
        /// Wraps to 0 after the last tip, so with 3 tips index 2 moves to 0. With no tips the index
        /// becomes 0 and the text shows "NO TIPS".
        /// </summary>
        public void PrintNextTips()
        {
            m_currentTips++;
            if (m_currentTips >= TipsCollection.translatedText.Count)
                m_currentTips = 0;

            if (tipsText && TipsCollection.translatedText != null && m_currentTips < TipsCollection.translatedText.Count && TipsCollection.translatedText[m_currentTips] != null)
                tipsText.text = TipsCollection.translatedText[m_currentTips];
            else if (tipsText)
                tipsText.text = "NO TIPS";
        }

	}	

}
