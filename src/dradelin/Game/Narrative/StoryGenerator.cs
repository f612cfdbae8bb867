/*
 * A Unity component with empty Start and Update; its private path field is never assigned here.
 */
using UnityEngine;

namespace dradelin.Game.Narrative
{
    [AddComponentMenu("xlDev/Narrative/StoryGenerator")]
    public class StoryGenerator : MonoBehaviour {

        private string path;

		void Start () {
        }
		
		void Update () {
		
		}
    }
}
