/*
 * Plays scene particle effects at a transform given by the caller, through one manager instance
 * registered on GameLoading and cleared on GameUnloading. The static Singleton wrappers forward a
 * call only when an instance is registered. Data and computer effects spawn prefab copies parented
 * to the manager, while mail and click effects move and replay one shared particle system each.
 */
using UnityEngine;

namespace dradelin.Game.FX {
	[AddComponentMenu("xlDev/Game/FX/FXManager")]
	
	/// <summary>
	/// FXManager.cs
	/// 
	/// Calculates fx positions and play the appropriate fx.
	/// </summary>
	
	public class FXManager : MonoBehaviour {
		
		protected static FXManager ms_instance;
		public static bool HasInstance() { return ms_instance != null; }
		public static FXManager instance { 
			// Logs a warning and returns null when nothing is registered; the static wrappers
			// check HasInstance first so this path is not hit.
			get { if( ms_instance == null ) { Debug.LogWarning( "InstanceManager is needed in the scene, but there is none." ); } return ms_instance; } }
		
		public ParticleSystem FXData;
		Vector3 FXDataPos;
		public Vector3 FXDataPosition;
		public GameObject FXDataGO;


		public ParticleSystem FXComputer;
		Vector3 FXComputerPos;
		Vector3 FXComputerRotation;
		public Vector3 FXComputerPosition;
		public GameObject FXComputerGO;
		
		public ParticleSystem FXMail;
		Vector3 FXMailPos;
		Vector3 FXMailRotation;

		public ParticleSystem clicFX;
		Vector3 clicFXPos;
		
		public ParticleSystem[] otherFX;
		
		void Awake ()
		{
			GameEvents.GameLoading += HandleGameLoad;
			GameEvents.GameUnloading += HandleGameUnload;
		}
		
		protected void OnDestroy()
		{
			GameEvents.GameUnloading -= HandleGameUnload;
			GameEvents.GameLoading -= HandleGameLoad;
		}
		
		// Use this for initialization
		protected void Start () {
			// If any one of the three systems is unassigned, none of them gets its emission turned
			// off here.
			if(FXData == null || FXMail == null || FXComputer == null)
				return;
			FXData.enableEmission = false;
			FXMail.enableEmission = false;
			FXComputer.enableEmission = false;
			if (FXData.isPlaying)FXData.Stop();
		 	if (FXMail.isPlaying)FXMail.Stop();
		 	if (FXComputer.isPlaying)FXComputer.Stop();
		}
	
		// Update is called once per frame
		protected void Update () {
		}

		void HandleGameLoad()
		{
			// The first manager to handle GameLoading keeps the slot; later ones leave it alone.
			if(!HasInstance())
				ms_instance = this;
		}
		
		void HandleGameUnload()
		{
			if(ms_instance == this)
				ms_instance = null;

			// Destroys only this component, not its GameObject.
			Destroy(this);
		}

		public static void SingletonPlayDataFX(Transform tr)
		{
			if(HasInstance())
				instance.playDataFX(tr);
		}

		public static void SingletonPlayComputerFX(Transform tr)
		{
			if(HasInstance())
				instance.playComputerFX(tr);
		}

		public static void SingletonPlayMailFX(Transform tr)
		{
			if(HasInstance())
				instance.playMailFX(tr);
		}

		Vector3 calculateVector(Transform tr, Vector3 vect)
		{
			// Same mapping as in FXHandler: x along forward, y along up, z along right.
			return Vector3.Scale(tr.forward,new Vector3(vect.x,vect.x,vect.x)) + Vector3.Scale(tr.up,new Vector3(vect.y,vect.y,vect.y)) + Vector3.Scale(tr.right,new Vector3(vect.z,vect.z,vect.z)) ;
		}

		public void playDataFX(Transform tr)
		{
			if(FXData == null || FXDataGO == null)
				return;
			FXDataPos = tr.position + calculateVector(tr,FXDataPosition);
			// Unlike the computer effect, the copy's forward points along tr.up.
			GameObject newFX = (GameObject)Instantiate(FXDataGO, FXDataPos, Quaternion.LookRotation(tr.up, tr.forward));
			newFX.transform.parent = transform;
			newFX.GetComponent<ParticleSystem>().Play();
		}

		public void playComputerFX(Transform tr)
		{
			if(FXComputer == null || FXComputerGO == null)
				return;
			FXComputerPos = tr.position + calculateVector(tr,FXComputerPosition);
			GameObject newFX = (GameObject)Instantiate(FXComputerGO, FXComputerPos, Quaternion.LookRotation(tr.forward, tr.up));
			newFX.transform.parent = transform;
			newFX.GetComponent<ParticleSystem>().Play();
		}
		
		public void playMailFX(Transform tr)
		{
			if(FXMail == null)
				return;
			// Emission is switched back on here because Start turns it off.
			FXMail.enableEmission = false;
			FXMail.enableEmission = true;
			FXMailPos = tr.position;
			FXMailRotation = tr.eulerAngles;
			FXMail.transform.position = FXMailPos;
			FXMail.transform.eulerAngles = FXMailRotation;
			FXMail.Play();
		}

		public void playClicFX(Transform tr)
		{
			if(clicFX == null)
				return;
			clicFX.enableEmission = false;
			clicFX.enableEmission = true;
			// The offset is 0.2 units along world up, not along tr's local axes.
			clicFXPos = tr.position + Vector3.up * 0.2f;
			clicFX.transform.position = clicFXPos;
			clicFX.Play();
		}
		
		public void playFX(Transform tr, GameObject fx)
		{
			GameObject newFX = (GameObject)Instantiate(fx, tr.position, Quaternion.LookRotation(tr.forward, tr.up));
			// The copy is parented to tr, not the manager, so it follows the target; fx must carry
			// a ParticleSystem.
			newFX.transform.parent = tr;
			newFX.GetComponent<ParticleSystem>().Play();
		}
	}
}
