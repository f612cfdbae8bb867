using System.Collections.Generic;
using UnityEngine;
using dradelin.Core;
using dradelin.Engine.Actors.PC;
using dradelin.Engine.Objects;
using dradelin.Game.Utility;

namespace dradelin.Game.FX {
	[AddComponentMenu("xlDev/Game/FX/HackerMaterialManager")]
	
	/// <summary>
	/// HackerMaterialManager.cs
	/// 
	/// Manages material changing for the Net Grid.
	/// </summary>
	public class HackerMaterialManager : MonoBehaviour {

		public Material darkMaterial;
		public Material lightMaterial;
		public Material netgrid;
		public Material netgridVR;
		public Material interactiveMaterial;
		public Material npcMaterial;
		public Material stealthMaterial;

		protected PCNetwork m_pcNet;
		protected Camera m_cam;

		public Shader replacementShader;

		protected List<Renderer> interactiveRdrs = new List<Renderer>(512);
		protected List<Renderer> enemyRdrs = new List<Renderer>(128);
		protected List<Renderer> stealthRdrs = new List<Renderer>(16);

		public void OnEnable()
		{
			m_cam = GetComponent<Camera>();

			if (replacementShader) {
				// Only shaders with an "Env" tag are replaced; with a replacement shader set,
				// HandleGameInit leaves materials alone.
				m_cam.SetReplacementShader(replacementShader, "Env");
			}
		}

		public void OnDisable()
		{
			m_cam = GetComponent<Camera>();
			m_cam.SetReplacementShader(null,null);
		}

		protected void Awake()
		{
			GameEvents.GameInitializing += HandleGameInit;
			// Taken from a parent; with no PCNetwork found, the init below always runs.
			m_pcNet = GetComponentInParent<PCNetwork>();
		}

		protected void OnDestroy()
		{
			GameEvents.GameInitializing -= HandleGameInit;
		}
	
		public void Update()
		{
		}

		void HandleGameInit()
		{
			// Disabled on non-server client !
			if(m_pcNet && !m_pcNet.isLocalPlayer)
			{
				enabled = false;
			}
			
			// Also returns when the component was already disabled in the Inspector.
			if(!enabled)
				return;

			// The replacement shader already handles the camera rendering
			if (replacementShader != null)
				return;
				
			//set materials for each rendered object, legacy mode
			GameObject[] floors = GameObject.FindGameObjectsWithTag("Floor");
			foreach(GameObject floor in floors)
			{
				//disables Unity Lights
				Light[] lists = floor.GetComponentsInChildren<Light>();
				for (int i = 0; i < lists.Length; ++i) {
					if (lists[i].enabled) {
						lists[i].enabled = false;
					}
				}

				// List interactive stuff : they have special statuses
				// Doing this before changing every materials
				NetNode[] Nodes = floor.GetComponentsInChildren<NetNode>();
				foreach(NetNode netNode in Nodes) {
					int netnodeLayer = netNode.gameObject.layer;

					// We register the dynamic objects for easier processing
					if(netnodeLayer == Layers.instance.interactive || netnodeLayer == Layers.instance.door ) {
						interactiveRdrs.AddRange(netNode.GetComponentsInChildren<Renderer>());
					}
				}

				Renderer[] rends = floor.GetComponentsInChildren<Renderer>();
				foreach(Renderer rend in rends)
				{
					Material correctMat = null;
					// Reading .material creates a per-renderer instance.
					Material mat = rend.material;

					if(mat == null) continue;
					
					int rendLayer = rend.gameObject.layer;
					
					// Sense and view layers keep their own materials.
					if(rendLayer == Layers.instance.hearing || rendLayer == Layers.instance.sight || rendLayer == Layers.instance.noise || rendLayer == Layers.instance.netview || rendLayer == Layers.instance.virtuality)
						continue;

					// We do this to differentiate lightsources from deco furnitures
					if(rendLayer == Layers.instance.furniture) {
						correctMat = lightMaterial;
					}

					// NetGrid Related !
					if(rendLayer == Layers.instance.interactive || rendLayer == Layers.instance.door) {
						correctMat = interactiveMaterial;
					}

					if(rendLayer == Layers.instance.netgrid) {
						correctMat = netgrid;

						// Upgrade for VR
						if(correctMat != null && netgridVR && PlayerData.instance && PlayerData.instance.useVR)
						{
							// In VR the net grid keeps two slots, base plus VR overlay, and skips
							// the slot-filling below.
							rend.materials = new Material[] { netgrid, netgridVR };
							continue;
						}
					}

					// Enemy related
					if(rendLayer == Layers.instance.enemy) {
						correctMat = npcMaterial;
					}

					// Player related
					if(rendLayer == Layers.instance.player) {
						correctMat = stealthMaterial;
					}

					// Any layer without a rule falls back to the dark material; if darkMaterial is
					// null the renderer is left untouched.
					if(correctMat == null) {
						correctMat = darkMaterial;
					}

					// APPLY MATERIALS
					// For each renderer, correct our materials then overwrite them
					if(correctMat != null) {
						rend.material = correctMat;

						// Every slot gets the same material so multi-material meshes are fully
						// recoloured.
						int matLen = rend.materials.Length;
						Material[] mats = new Material[matLen];
						for(int i = 0; i < matLen; ++i) {
							mats[i] = correctMat;
						}

						rend.materials = mats;
					}
				}
			}

			// Find the dynamic objects under every root object that is not a floor
			GameObject[] gObjects = FindObjectsOfType<GameObject>();
			foreach (GameObject g in gObjects)
			{
				if(g.tag == "Floor")
					continue;

				// Only root objects
				if (g.transform.parent == null)
				{
					// Register renderers by layer
					Transform[] layers = g.GetComponentsInChildren<Transform>();
					foreach (Transform layer in layers)
					{
						int layerL = layer.gameObject.layer;
						if(layerL == Layers.instance.interactive) {
							// Children can be registered twice when nested layers match;
							// reapplying the same material is harmless.
							interactiveRdrs.AddRange(layer.GetComponentsInChildren<Renderer>());
						}

						if(layerL == Layers.instance.enemy) {
							enemyRdrs.AddRange(layer.GetComponentsInChildren<Renderer>());
						}

						if(layerL == Layers.instance.player) {
							stealthRdrs.AddRange(layer.GetComponentsInChildren<Renderer>());
						}
					}
				}
			}

			// Overwrite the shaders for objects needing special handling
			foreach(Renderer rend in interactiveRdrs) {
				Material correctMat = null;
				Material mat = rend.material;
			
				if(mat == null)
					continue;

				int rendLayer = rend.gameObject.layer;

				if(rendLayer == Layers.instance.hearing || rendLayer == Layers.instance.sight || rendLayer == Layers.instance.noise || rendLayer == Layers.instance.netview || rendLayer == Layers.instance.virtuality || rendLayer == Layers.instance.netgrid)
					continue;
				
				// Special handling
				if(rendLayer == Layers.instance.interactive || rendLayer == Layers.instance.door || rendLayer == Layers.instance.@default) {
					correctMat = interactiveMaterial;
				}

				// Applies default black if none was found
				if(correctMat == null)
					correctMat = darkMaterial;

				// Apply the material to every slot
				if(correctMat != null) {
					rend.material = correctMat;

					int matLen = rend.materials.Length;
					Material[] mats = new Material[matLen];
					for(int i = 0; i < matLen; ++i) {
						mats[i] = correctMat;
					}

					rend.materials = mats;
				}
			}

			foreach(Renderer rend in enemyRdrs) {
				Material correctMat = null;
				Material mat = rend.material;
			
				if(mat == null)
					continue;

				int rendLayer = rend.gameObject.layer;

				if(rendLayer == Layers.instance.hearing || rendLayer == Layers.instance.sight || rendLayer == Layers.instance.noise || rendLayer == Layers.instance.netview)
					continue;
				
				// Special handling
				if(rendLayer == Layers.instance.enemy || rendLayer == Layers.instance.@default) {
					correctMat = npcMaterial;
				}

				// Applies default black if none was found
				if(correctMat == null)
					correctMat = darkMaterial;

				// Apply the material to every slot
				if(correctMat != null) {
					rend.material = correctMat;

					int matLen = rend.materials.Length;
					Material[] mats = new Material[matLen];
					for(int i = 0; i < matLen; ++i) {
						mats[i] = correctMat;
					}

					rend.materials = mats;
				}
			}

			foreach(Renderer rend in stealthRdrs) {
				Material correctMat = null;
				Material mat = rend.material;
			
				if(mat == null)
					continue;

				int rendLayer = rend.gameObject.layer;

				if(rendLayer == Layers.instance.hearing || rendLayer == Layers.instance.sight || rendLayer == Layers.instance.noise || rendLayer == Layers.instance.netview)
					continue;
				
				// Special handling
				if(rendLayer == Layers.instance.player || rendLayer == Layers.instance.@default) {
					correctMat = stealthMaterial;
				}

				// Applies default black if none was found
				if(correctMat == null)
					correctMat = darkMaterial;

				// Apply the material to every slot
				if(correctMat != null) {
					rend.material = correctMat;

					int matLen = rend.materials.Length;
					Material[] mats = new Material[matLen];
					for(int i = 0; i < matLen; ++i) {
						mats[i] = correctMat;
					}

					rend.materials = mats;
				}
			}
		}
	}
}
