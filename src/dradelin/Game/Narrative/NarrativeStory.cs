/*
 * A Unity component whose Start and Update are empty, so it runs no logic.
 */
using UnityEngine;

namespace dradelin.Game.Narrative
{
    [AddComponentMenu("xlDev/Narrative/NarativeStory")]
    public class NarrativeStory : MonoBehaviour {

		void Start () {
		}

		void Update () {
		}
    }
}
