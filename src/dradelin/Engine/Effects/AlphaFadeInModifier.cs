/*
 * Fades the inherited renderers toward targetAlphaValue over m_time seconds in a coroutine,
 * enabling them first so a hidden object can appear. Apply restarts the fade from each material's
 * current alpha. Stop halts it and leaves the alpha wherever it was.
 */
using UnityEngine;
using System.Collections;

namespace dradelin.Engine.Effects
{
  [AddComponentMenu("evlaVex/Effects/AlphaFadeInModifier")]
  public class AlphaFadeInModifier : MaterialAlphaModifier
  {
    IEnumerator m_coTimedFadeIn;
    public float m_time = 1.0f;

    public override void Apply() {
      if(m_coTimedFadeIn != null)
        StopCoroutine(m_coTimedFadeIn);
      m_coTimedFadeIn = TimedFadeIn(m_time);
      StartCoroutine(m_coTimedFadeIn);
    }

    public void Stop() {
      if(m_coTimedFadeIn != null)
        StopCoroutine(m_coTimedFadeIn);
    }

    IEnumerator TimedFadeIn(float time){
      float endTime = time;
      float currentTime = 0.0f;

      //enable renderers before we attempt to translate them.
      foreach(Renderer rdr in renderers) {
        rdr.enabled = true;
      }

      // Time is advanced before the test, and each step lerps from the current alpha rather than
      // the start value, so the curve is faster than linear: from 0 toward 1, frames at fractions
      // 0.5 and 0.75 give 0.5 and then 0.875.
      while((currentTime += Time.deltaTime) < endTime)
      {
        foreach(Renderer rdr in renderers) {
          Color currentColor = rdr.material.GetColor("_Color");
          rdr.material.SetColor("_Color", new Color(currentColor.r, currentColor.g, currentColor.b, Mathf.Lerp(currentColor.a, targetAlphaValue, currentTime / endTime)));
        }
        yield return null;
      }

      // The final pass snaps every renderer to the exact target, because the loop exits before the
      // fraction reaches 1.
      foreach(Renderer rdr in renderers) {
        Color currentColor = rdr.material.GetColor("_Color");
        rdr.material.SetColor("_Color", new Color(currentColor.r, currentColor.g, currentColor.b, targetAlphaValue));
      }
      m_coTimedFadeIn = null;
    }
  }
}
