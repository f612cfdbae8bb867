/*
 * Switches this GameObject's layer and restores the layer it had at Start.
 * changeLayerToInteractive reads its target layer from the shared Layers singleton.
 */
using UnityEngine;
using dradelin.Game.Utility;
using dradelin.Core;

namespace dradelin.Engine.Objects
{
    [AddComponentMenu("xlDev/Objects/LayerChanger")]
	public class LayerChanger : MonoBehaviour
	{
		/// <summary>
		/// Cached in Start. Calling revertLayer before Start restores layer 0.
		/// </summary>
		int selfLayer;
		
		// Use this for initialization
		protected void Start ()
		{
			if(gameObject == null)
				return;
			
			selfLayer = gameObject.layer;
		}
		
		public void changeLayer(int l)
		{
			if(gameObject == null)
				return;
			
			gameObject.layer = l;
		}
		
		public void changeLayerToInteractive()
		{
			if(gameObject == null)
				return;
			
			gameObject.layer = Singleton<Layers>.instance.interactive;
		}
		
		public void revertLayer()
		{
			if(gameObject == null)
				return;
			
			gameObject.layer = selfLayer;
		}

        public int GetCurrentLayer()
        {
            return gameObject.layer;
        }
	}
}
