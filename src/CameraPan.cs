/*
 * Widens the main camera's view while a child of the Player-tagged object is inside this trigger:
 * the trigger callbacks only set a flag, and Update eases the field of view toward zoomOut or
 * normal each frame.
 */
using UnityEngine;

public class CameraPan : MonoBehaviour
{

    private bool triggerZoom;

		public int zoomOut=95;
		public int normal=60;
		public float smooth = 5;

		void Update ()
		{

				if (triggerZoom == true) { // on trigger enter/exit

						// Each frame closes a share of the remaining gap, e.g. at 60 fps with
						// smooth 5 about 8 percent, so the change slows near the target.
						Camera.main.fieldOfView = Mathf.Lerp (Camera.main.fieldOfView, zoomOut, Time.deltaTime * smooth);


				} else {
					
						Camera.main.fieldOfView = Mathf.Lerp (Camera.main.fieldOfView, normal, Time.deltaTime * smooth);
				}
		
		}

		void OnTriggerEnter (Collider other)
		{
		
		Debug.Log ("OnTriggerEnter");
		if(other.name == "char_stealth (Clone)")
		{
			Debug.Log ("OnTriggerEnter Idrys");
		}

				if (other.transform.parent != null && other.transform.parent.gameObject == GameObject.FindGameObjectWithTag ("Player")) //find gameobject with Tag : "Player"
				{
			// the collider you are colliding with is the player!
			Debug.Log ("OnTriggerEnter Player");
				
						triggerZoom = true; // trigger the event
				
				}
		}

		void OnTriggerExit (Collider other)
		{
				if (other.transform.parent != null && other.transform.parent.gameObject == GameObject.FindGameObjectWithTag ("Player"))
						triggerZoom = false;
		}

}
