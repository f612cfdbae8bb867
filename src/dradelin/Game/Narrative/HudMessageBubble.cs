/*
 * Speech bubble on the HUD that, for a set time, follows a world transform or sits beside a
 * player's HUD marker. SpawnBubble picks the target, looks up the text by tag, restarts the timer
 * coroutine and chooses one of four corners from where the target lands on the HUD. SetPosition
 * plays that corner's animation, and CalculateOffset mirrors offsets for the corner. While
 * m_showbubble is set, Update places the bubble each frame. It goes beside the marker when the
 * marker is clamped or snapping is requested; otherwise it goes at the target projected through
 * both cameras, which SetCameras must supply. BubbleDurationCR closes and deactivates it when time
 * runs out.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using dradelin.Engine.GUI;
using dradelin.Engine.Actors.PC;
using UnityEngine.Events;
using DG.Tweening;
using dradelin.Game.ExternalFiles;

namespace dradelin.Game.Narrative
{

    [AddComponentMenu("xlDev/UI/HUD/HudMessageBubble")]
    public class HudMessageBubble : MonoBehaviour
    {
        public Text messageText;
        public RectTransform childRect;

        /// <summary>
        /// Overwritten by every SpawnBubble call with its duration argument.
        /// </summary>
        public float bubbleDuration = 3f;
        public float bubbleWidth = 300f;
        public Vector3 positionOffset = Vector3.zero;
        public Vector3 medalOffset = Vector3.zero;
        /// <summary>
        /// The PCController overload of SpawnBubble resets this from snapMedal. When true, the
        /// bubble sits beside the HUD marker even if the marker is not clamped.
        /// </summary>
        public bool autoSnapMedal = false;


        private RectTransform m_rect;
        private Animator m_bubbleAnim;
        private Transform m_target;
        private dradelin.Game.GUI.HudTarget m_targetPlayer;

        private bool m_showbubble = false;
        private Coroutine m_bubbleCR;
        private Camera m_guiCamera;
        public Camera m_mainCamera;

        /// <summary>
        /// Corner quadrant of the bubble; it decides both the offset mirroring and which start
        /// animation plays.
        /// </summary>
        enum Position
        {
            TopLeft,
            TopRight,
            BotLeft,
            BotRight
        }
        Position m_currentPos;
        #region Unity callbacks
        void Start()
        {
            // The bubble starts hidden. SpawnBubble needs the m_rect cached here, so a call made
            // before this runs returns early.
            gameObject.SetActive(false);
            m_rect = transform as RectTransform;
            m_bubbleAnim = GetComponentInChildren<Animator>();
        }

        /// <summary>
        /// Update needs both cameras to project a world target; until they are set, only marker
        /// snapping moves the bubble.
        /// </summary>
        public void SetCameras(Camera mainCam, Camera hudCam)
        {
            m_mainCamera = mainCam;
            m_guiCamera = hudCam;
        }

        void Update()
        {
            if (m_showbubble == false)
                return;

            if (m_targetPlayer)
            {
                if (m_targetPlayer.isClamped || autoSnapMedal)
                {
                    if (m_targetPlayer.isClamped)
                    {
                        // The corner comes from the bubble's own position, with medalOffset as a
                        // margin. With a positive margin, points within it of an axis pass none of
                        // the tests and keep the current corner.
                        if (m_rect.position.x >= 0 + medalOffset.x && m_rect.position.y >= 0 + medalOffset.y)
                        {
                            SetPosition(m_currentPos, Position.TopRight);
                        }
                        else if (m_rect.position.x < 0 - medalOffset.x && m_rect.position.y > 0 + medalOffset.y)
                        {
                            SetPosition(m_currentPos, Position.TopLeft);
                        }
                        else if (m_rect.position.x > 0 + medalOffset.x && m_rect.position.y < 0 - medalOffset.y)
                        {
                            SetPosition(m_currentPos, Position.BotRight);
                        }
                        else if (m_rect.position.x <= 0 - medalOffset.x && m_rect.position.y <= 0 - medalOffset.y)
                        {
                            SetPosition(m_currentPos, Position.BotLeft);
                        }

                        // Example: with medalOffset (40, 20, 0) and corner TopRight, the bubble
                        // lands at the marker plus (-40, -20, 0).
                        m_rect.position = m_targetPlayer.transform.position + CalculateOffset(medalOffset);
                    }
                    else if (autoSnapMedal)
                    {
                        m_rect.position = m_targetPlayer.transform.position + CalculateOffset(medalOffset);
                    }
                    return;
                }
            }

            // Set GUI world space position to clip space position of target
            if (m_target && m_rect && m_guiCamera && m_mainCamera)
            {
                // The main camera maps the target into viewport space, and the GUI camera maps
                // that viewport point back to a world point on the HUD plane.
                m_rect.position = m_guiCamera.ViewportToWorldPoint(
                    m_mainCamera.WorldToViewportPoint(m_target.position))
                    + CalculateOffset(positionOffset);
            }
        }
        #endregion


        /// <summary>
        /// BotLeft keeps the offset, BotRight flips x, TopLeft flips y and TopRight flips both; for
        /// example, (50, 30, 0) in TopRight gives (-50, -30, 0).
        /// </summary>
        Vector3 CalculateOffset(Vector3 offset)
        {
            Vector3 newOffset = offset;

            switch (m_currentPos)
            {
                case Position.BotLeft:
                    newOffset = new Vector3(offset.x, offset.y, offset.z);
                    break;
                case Position.BotRight:
                    newOffset = new Vector3(-offset.x, offset.y, offset.z);
                    break;
                case Position.TopLeft:
                    newOffset = new Vector3(offset.x, -offset.y, offset.z);
                    break;
                case Position.TopRight:
                    newOffset = new Vector3(-offset.x, -offset.y, offset.z);
                    break;
            }

            return newOffset;
        }


        /// <summary>
        /// Fires the start trigger named for the opposite corner and records the new corner; for
        /// example, moving to BotLeft fires "Start_TopRight". Equal corners do nothing.
        /// </summary>
        void SetPosition(Position currentPos, Position newPos)
        {
            if (currentPos == newPos)
                return;

            switch (newPos)
            {
                case Position.BotLeft:
                    AnimTopRight();
                    break;
                case Position.BotRight:
                    AnimTopLeft();
                    break;
                case Position.TopLeft:
                    AnimBotRight();
                    break;
                case Position.TopRight:
                    AnimBotLeft();
                    break;
            }
            m_currentPos = newPos;
        }

        #region Public methods
        public void SpawnBubble(PCController player, string text, bool isSelf = false, float duration = 1, bool snapMedal = false, Transform charHead = null)
        {
            if (!player)
                return;

            // Player 1 takes the HUD icon whose localCoopSecondIcon differs from isSelf, and any
            // other player takes the one where they are equal. If several icons match, the last
            // one wins.
            if (PlayerData.IsPlayer1(player))
            {
                var pHudIcons = player.GetComponents<dradelin.Game.Objects.PlayerHudIcon>();

                foreach (var i in pHudIcons)
                {
                    if (!i)
                        continue;

                    if (isSelf != i.localCoopSecondIcon)
                    {
                        m_targetPlayer = i.hudTarget;
                    }
                }
            }
            else
            {
                var pHudIcons = player.GetComponents<dradelin.Game.Objects.PlayerHudIcon>();

                foreach (var i in pHudIcons)
                {
                    if (!i)
                        continue;

                    if (isSelf == i.localCoopSecondIcon)
                    {
                        m_targetPlayer = i.hudTarget;
                    }
                }
            }
            autoSnapMedal = snapMedal;

            if (m_targetPlayer == null)
                Debug.LogError("NO HUD TARGET ON PLAYER");

            // A given head transform is followed instead of the player's root transform.
            if (charHead == null)
            {
                SpawnBubble(player.transform, text, isSelf, duration);
            }
            else
            {
                SpawnBubble(charHead, text, isSelf, duration);
            }
        }

        public void SpawnBubble(Transform position, string text, bool isSelf = false, float duration = 1)
        {
            if (!m_rect || !messageText)
                return;

            gameObject.SetActive(true);
            m_showbubble = true;
            // text is passed to ExternalFilesManager.FindTextFromTag, and its result is what the
            // bubble shows.
            messageText.text = ExternalFilesManager.FindTextFromTag(text);
            bubbleDuration = duration;
            AnimOpen();
            // Restarting the timer lets a new message run its full duration instead of ending on
            // the old timer.
            if (m_bubbleCR != null)
                StopCoroutine(m_bubbleCR);
            m_bubbleCR = StartCoroutine(BubbleDurationCR(duration));
            m_target = position;
            m_rect.localScale = Vector3.one;

            if (isSelf)
            {
                // Each call here passes a fixed first corner that differs from the new one, so the
                // corner animation fires on every spawn even if m_currentPos already matched.
                SetPosition(Position.BotRight, Position.BotLeft);
            }
            else
            {

                // These checks use the new target's position on the HUD when the cameras are set,
                // and two of them can match when x or y is exactly 0.
                Vector3 screenPos = m_rect.position;
                if (position && m_guiCamera && m_mainCamera)
                    screenPos = m_guiCamera.ViewportToWorldPoint(m_mainCamera.WorldToViewportPoint(position.position));
                if (screenPos.x >= 0 && screenPos.y >= 0)
                {
                    SetPosition(Position.BotRight, Position.TopRight);
                }
                if (screenPos.x < 0 && screenPos.y > 0)
                {
                    SetPosition(Position.TopRight, Position.TopLeft);
                }
                if (screenPos.x > 0 && screenPos.y < 0)
                {
                    SetPosition(Position.TopRight, Position.BotRight);
                }
                if (screenPos.x < 0 && screenPos.y < 0)
                {
                    SetPosition(Position.TopRight, Position.BotLeft);
                }
            }
        }

        void AnimTopRight()
        {
            if (!m_bubbleAnim)
                return;

            m_bubbleAnim.SetTrigger("Start_TopRight");
        }

        void AnimTopLeft()
        {
            if (!m_bubbleAnim)
                return;

            m_bubbleAnim.SetTrigger("Start_TopLeft");
        }

        void AnimBotRight()
        {
            if (!m_bubbleAnim)
                return;

            m_bubbleAnim.SetTrigger("Start_BotRight");
        }

        void AnimBotLeft()
        {
            if (!m_bubbleAnim)
                return;

            m_bubbleAnim.SetTrigger("Start_BotLeft");
        }

        void AnimOpen()
        {
            if (!m_bubbleAnim)
                return;

            m_bubbleAnim.SetTrigger("Open");
        }

        void AnimClose()
        {
            if (!m_bubbleAnim)
                return;

            m_bubbleAnim.SetTrigger("Close");
        }

        /// <summary>
        /// m_showbubble is set every frame so Update keeps placing the bubble for the whole
        /// duration. Afterwards the target is cleared, the Close trigger is set and the object is
        /// deactivated in the same frame.
        /// </summary>
        IEnumerator BubbleDurationCR(float duration)
        {
            float timer = 0;

            while (timer < duration)
            {
                m_showbubble = true;
                timer += Time.deltaTime;
                yield return null;
            }

            m_target = null;
            AnimClose();
            gameObject.SetActive(false);
            m_showbubble = false;
        }
        #endregion

        public void HandleGameInit()
        {

        }
    }
}
