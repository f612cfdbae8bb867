/*
 * Pulls a RectTransform back to a fixed local y once it has stayed still for a set time.
 * SetYPosition also snaps it there on demand.
 */
using UnityEngine;

namespace dradelin.Game.GUI
{
    [AddComponentMenu("evlaVex/UI/HudEndDialogScroll")]
    public class HudEndDialogScroll : MonoBehaviour
    {
        public float timeBeforeElasticity = 3f;
        public float elasticityTimer;
        public RectTransform rect;
        public float forcedYposition;
        private float previousYposition;

        void Update()
        {
            if (rect == null)
                return;

            // Any change in y restarts the idle timer. After timeBeforeElasticity unchanged
            // seconds (3 by default), the content is snapped every frame.
            if(previousYposition != rect.localPosition.y)
            {
                elasticityTimer = 0f;
                previousYposition = rect.localPosition.y;
            }
            else
            {
                elasticityTimer += Time.deltaTime;
            }

            if(elasticityTimer > timeBeforeElasticity)
            {
                SetYPosition();
            }
        }
        public void SetYPosition()
        {
            if (rect == null)
                return;

            // Only y is forced; x and z are kept.
            rect.localPosition = new Vector3(rect.localPosition.x, forcedYposition, rect.localPosition.z);   
        }
    }
}
