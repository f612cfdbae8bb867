/*
 * Plays a flipbook animation by treating the main texture of one shared material as a TileUCount
 * by TileVCount grid. The texture offset steps through each cell at framesPerSecond. The renderer
 * is fetched in OnEnable, the coroutine starts in Start, and it stops in OnDisable. Because
 * sharedMaterials is changed, every renderer that uses that material animates, and with
 * ExecuteInEditMode this also happens in the editor.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace dradelin.Engine.Effects
{
  [AddComponentMenu("evlaVex/Effects/AnimatedTextureUVModifier")]
  [ExecuteInEditMode]
  public class AnimatedTextureUVModifier : MonoBehaviour, ISerializationCallbackReceiver
  {
    public int materialId = 0;
    public int TileUCount = 1;
    public int TileVCount = 1;

    // Scale of the texture.
    // The Scale is the inverse of TileCount so the tiling aligns correctly
    private Vector2 m_Size; 
    /// <summary>
    /// The lower bound of 1 keeps the 1/framesPerSecond wait finite.
    /// </summary>
    [Range(1, 60)]
    public int framesPerSecond = 10;    
    private int m_LastIndex = -1;
    bool applied = false;
    Renderer m_Renderer;

    IEnumerator m_CoModifier;

    public void Apply()
    {
      if(m_CoModifier != null)
        StopCoroutine(m_CoModifier);
      m_CoModifier = Animate();
      StartCoroutine(m_CoModifier);
    }

    public void Stop()
    {
      applied = false;
      if(m_CoModifier != null)
        StopCoroutine(m_CoModifier);
    }

    IEnumerator Animate()
    {
      applied = true;
      // Each cell's scale is the inverse of the counts, e.g. a 4 by 2 grid gives (0.25, 0.5).
      m_Size = new Vector2(1.0f / TileUCount, 1.0f / TileVCount);
      m_Renderer.sharedMaterials[materialId].SetTextureScale("_MainTex", m_Size);
      m_LastIndex = -1;
      while(applied)
      {
        Vector2 offset = Vector2.zero;
        int index = 0;
        // TileUCountXTileVCount textures per rows and columns
        for (int i = TileVCount - 1 ; i >= 0; --i)
        {
          float y = (float)i / TileVCount;
          for (int j = 0 ; j <= TileUCount - 1; j++)
          {
            float x = (float)j / TileUCount;
            offset.Set (x, y);
            m_Renderer.sharedMaterials[materialId].SetTextureOffset ("_MainTex", offset);
            index++;
            // With framesPerSecond 10, each cell is shown for 0.1 seconds.
            yield return new WaitForSeconds(1.0f / framesPerSecond);
          }
        }
      }
    }

    public void Start()
    {
      Apply();
    }

    void OnEnable()
    {
      m_Renderer = gameObject.GetComponent<Renderer>();
    }

    void OnDisable()
    {
      Stop();
    }

    private void ResetEffect()
    {
      // Returns early when there is no renderer or it has no materials.
      if(!m_Renderer || m_Renderer.sharedMaterials == null || m_Renderer.sharedMaterials.Length <= 0)
        return;
      // Clamps materialId into the materials array, so an out-of-range id resets the first or last
      // material instead of indexing past the array.
      int mId = Mathf.Max(0, Mathf.Min(materialId, m_Renderer.sharedMaterials.Length-1));
      m_Renderer.sharedMaterials[mId].SetTextureScale ("_MainTex", new Vector2(1.0f, 1.0f));
      m_Renderer.sharedMaterials[mId].SetTextureOffset ("_MainTex", new Vector2(0.0f, 0.0f));
    }

    public void OnBeforeSerialize()
    {
    }
    public void OnAfterDeserialize()
    {
    }
  }
}
