/*
 * Fades the inherited renderers toward targetAlphaValue over m_time seconds in a coroutine, then
 * disables them. Apply restarts the fade from each material's current alpha. Stop halts it without
 * hiding anything.
 */
using UnityEngine;
using System.Collections;

namespace dradelin.Engine.Effects
{
  [AddComponentMenu("evlaVex/Effects/AlphaFadeOutModifier")]
  public class AlphaFadeOutModifier : MaterialAlphaModifier
  {
    IEnumerator m_coTimedFadeOut;
    public float m_time = 1.0f;

    public override void Apply() {
      if(m_coTimedFadeOut != null)
        StopCoroutine(m_coTimedFadeOut);
      m_coTimedFadeOut = TimedFadeOut(m_time);
      StartCoroutine(m_coTimedFadeOut);
    }

    public void Stop() {
      if(m_coTimedFadeOut != null)
        StopCoroutine(m_coTimedFadeOut);
    }

    IEnumerator TimedFadeOut(float time){
      float endTime = time;
      float currentTime = 0.0f;
      // If m_time is no longer than the first frame's delta, the loop body never runs and the
      // renderers are disabled straight away.
      while((currentTime += Time.deltaTime) < endTime)
      {
        foreach(Renderer rdr in renderers) {
          Color currentColor = rdr.material.GetColor("_Color");
          rdr.material.SetColor("_Color", new Color(currentColor.r, currentColor.g, currentColor.b, Mathf.Lerp(currentColor.a, targetAlphaValue, currentTime / endTime)));
        }
        yield return null;
      }

      // No exact target alpha is set here; the renderers keep the last lerped value and are simply
      // switched off.
      foreach(Renderer rdr in renderers) {
        rdr.enabled = false;
      }
      m_coTimedFadeOut = null;
    }
  }
}
