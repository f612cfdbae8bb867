/*
 * Drives the animated line shader on one renderer. Enabling the object gives each of its materials
 * random flow speeds and line counts. SetCutout switches between a small look and a big look: it
 * fades the "_Cutout" float and swaps the "_Color" tint over cutOutTime seconds, with one
 * coroutine per material. The current look is kept in m_isSmall, so a repeated call with the same
 * value does nothing.
 */
using UnityEngine;
using System.Collections;

namespace dradelin.Game.GUI 
{
    [AddComponentMenu("xlDev/UI/HUD/CoopAlarmLines")]
    public class CoopAlarmLines : MonoBehaviour
    {
        public Renderer rend;

        [Header("_SpeedFlow")]
        public float minSpeedFlow;
        public float maxSpeedFlow;

        [Header("_SpeedFlow2")]
        [Space(10)]
        public float minSpeedFlow2;
        public float maxSpeedFlow2;
        
        [Space(10)]
        [Header("_LinesNumber")]
        public float minLineNumber;
        public float maxLineNumber;

        [Space(10)]
        [Header("_LinesNumber2")]
        public float minLineNumber2;
        public float maxLineNumber2;

        [Space(10)]
        [Header("_Cutout")]
        public float smallCutOut = 1.5f;
        public float bigCutOut = 1f;
        public float cutOutTime = 0.2f;

        public Color defaultlineColor = Color.white;
        public Color bigLineColor = Color.green;

        Coroutine cutOutCR = null;
        /// <summary>
        /// Starts false, so a first SetCutout(false) returns without touching the materials.
        /// </summary>
        bool m_isSmall = false;

        void OnEnable()
        {
            // With no renderer or material nothing is randomized; the loop below skips any
            // property a material lacks.
            if (!rend || !rend.material)
                return;

            foreach (var mat in rend.materials)
            {
                if (!mat)
                    continue;

                if (mat.HasProperty("_SpeedFlow"))
                    mat.SetFloat("_SpeedFlow", RandomSign(Random.Range(minSpeedFlow, maxSpeedFlow)));

                if (mat.HasProperty("_SpeedFlow2"))
                    mat.SetFloat("_SpeedFlow2", RandomSign(Random.Range(minSpeedFlow2, maxSpeedFlow2)));

                if (mat.HasProperty("_LinesNumber"))
                    mat.SetFloat("_LinesNumber", Random.Range(minLineNumber, maxLineNumber));

                if (mat.HasProperty("_LinesNumber2"))
                    mat.SetFloat("_LinesNumber2", Random.Range(minLineNumber2, maxLineNumber2));
            }
        }

        public void SetCutout(bool isSmall)
        {
            if (isSmall == m_isSmall)
                return;

            m_isSmall = isSmall;
            // Earlier fades are stopped once here, so each material below runs its own fade to
            // the end; only the last one is kept in cutOutCR.
            if (gameObject.activeInHierarchy)
            {
                StopAllCoroutines();
                cutOutCR = null;
            }

            // This loop has no null check for rend, so rend must be assigned before SetCutout is
            // called.
            foreach (var mat in rend.materials)
            {
                if (!mat)
                    continue;

                // Going small sets the default tint at once. Going big keeps the current tint
                // until SmoothCutout ends and applies bigLineColor.
                if (isSmall && mat.HasProperty("_Color"))
                    mat.SetColor("_Color", defaultlineColor);

                // StartCoroutine needs an active object, so while the object is inactive m_isSmall
                // and the tint still change but "_Cutout" keeps its old value.
                if (gameObject.activeInHierarchy)
                    cutOutCR = StartCoroutine(SmoothCutout(mat, isSmall));
            }
        }

        IEnumerator SmoothCutout(Material mat, bool isSmall)
        {
            float timer = 0f;
            while (timer < cutOutTime)
            {
                timer += Time.deltaTime;
                if (mat.HasProperty("_Cutout"))
                    mat.SetFloat("_Cutout", Mathf.Lerp(mat.GetFloat("_Cutout"), (isSmall ? smallCutOut : bigCutOut), (timer / cutOutTime)));
                yield return null;
            }

            // Runs after the loop, or at once when cutOutTime is zero or less, and writes the
            // exact end values.
            if (mat.HasProperty("_Color"))
                mat.SetColor("_Color", isSmall ? defaultlineColor : bigLineColor);

            if (mat.HasProperty("_Cutout"))
                mat.SetFloat("_Cutout", (isSmall ? smallCutOut : bigCutOut));
        }

        float RandomSign(float number)
        {
            // The int overload of Random.Range excludes its upper bound, so this yields 0 or 1
            // with equal odds.
            if (Random.Range(0, 2) == 0)
                return number;
            else
                return -number;
        }
    }
}
