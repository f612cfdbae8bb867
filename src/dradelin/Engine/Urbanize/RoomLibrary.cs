/*
 * Holds room templates and per-room probability weights, and sums the weights for weighted
 * selection.
 */
using UnityEngine;

namespace dradelin.Engine.Urbanize
{
	[AddComponentMenu("evlaVex/Urbanize/RoomLibrary")]
	public class RoomLibrary : MonoBehaviour
	{
		[System.Serializable]
		public class RoomConfiguration
		{
			public Transform room;
			public float probability;
		}

		public Transform[] templates;
		public RoomConfiguration[] config;

        /// <summary>
        /// Adds up every entry's probability in config, with no check for null entries.
        /// </summary>
        public float ProbabilityTotal
        {
            get
            {
                float p = 0;
                for (int i = 0; i < config.Length; ++i)
                    p += config[i].probability;
                return p;
            }
        }
		
		void Awake() {
		}
		
		// Update is called once per frame
		void Update () {
			
		}
	}
}
