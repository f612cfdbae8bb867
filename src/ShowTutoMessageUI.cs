using UnityEngine;
using dradelin.Game;
using dradelin.Game.GUI;
using dradelin.Core;
using dradelin.Engine.Actors.PC;
using System.Collections;
using UnityEngine.UI;

public class ShowTutoMessageUI : MonoBehaviour {

	/************** AREA INTERACTION **************/
	private void Awake() {
		// Subscribed in Awake and removed in OnDestroy so the static event never calls back into a
		// destroyed component.
		GameEvents.GameInitializing += HandleGameInit;
	}

	private void OnDestroy() {
		GameEvents.GameInitializing -= HandleGameInit;
	}

	/************** INITIALIZATION **************/

	public GameObject prefabTutoUI;
	public string TutoDisplay;
	public float ShowTime = 5f;

	// to reference
	protected PCController m_player;
	protected Transform m_Hud;
	protected Animator m_TutoUI;
	Coroutine coTriggerDisplay;

	void HandleGameInit() {
		m_player = PlayerData.GetPlayerControllerById(PCController.PlayerId.Player1);
		m_Hud = Singleton<GUIManager>.instance.HUD;

		// instantiate the Prefab UI
		if (prefabTutoUI) {
			m_TutoUI = Instantiate(prefabTutoUI).GetComponent<Animator>();
			m_TutoUI.gameObject.SetActive(false);
		}


		//fill Tuto UI if it's going to be displayed
		if (m_TutoUI && !string.IsNullOrEmpty(TutoDisplay)){
			//set new parent(hud) and set default scale
			m_TutoUI.transform.SetParent(m_Hud);
			// SetParent keeps the world position, so only z is flattened to 0 for the HUD.
			m_TutoUI.transform.position = new Vector3(m_TutoUI.transform.position.x, m_TutoUI.transform.position.y, 0f);
			m_TutoUI.transform.localScale = Vector3.one;

			//fill text
			Text[] texts = m_TutoUI.GetComponentsInChildren<Text>(includeInactive: true);
			for (int i = 0; i < texts.Length; i++)
			{
				// Only texts tagged DynamicContent receive the message; other texts keep their
				// prefab content.
				if (texts[i].gameObject.tag == "DynamicContent") {
					texts[i].text = TutoDisplay;
				}
			}
		} else {
			Debug.LogError ("Something is not assigned in the inspector or TutoUI cannot be created.");
			enabled = false;
		}
	}

	void OnTriggerEnter(Collider other) {
		if (Singleton<GameStateManager>.instance.state != GameStateManager.EGameState.eGameStart) {
			return;
		}
		if (other.gameObject.layer != m_player.gameObject.layer) {
			return;
		}
		// Entering again while a display runs is ignored; the handle is cleared when it ends.
		if (coTriggerDisplay == null)
        {
			coTriggerDisplay = StartCoroutine(TimeDisplay());
        }
	}

	IEnumerator TimeDisplay()
    {
		//show time
		m_TutoUI.gameObject.SetActive (true);

		//wait time to affect the mecanim animation
		yield return new WaitForSeconds(ShowTime);
		yield return new WaitForEndOfFrame();

		//get mecanim animation time
		float endTime = m_TutoUI.GetCurrentAnimatorStateInfo(0).length;

		//wait mecanim animation to finish then hide UI panel
		yield return new WaitForSeconds(endTime);
		m_TutoUI.gameObject.SetActive(false);

		coTriggerDisplay = null;
		// Deactivating this object also disables its trigger, so the message cannot show again
		// while it stays inactive.
		this.gameObject.SetActive(false);
	}

	/************** UPDATE **************/
	void Update()
	{
	}
}
