/*
 * Drives the Animator of one skill icon in the lobby skill panel. Each frame Update forces the
 * Locked state when the skill is locked and pushes the state to the "Availability" integer.
 * Highlight and Up bools are set one frame after the request by a coroutine, while Select is set
 * at once. A click hands the skill's ID to the parent LobbySkillSelectionPanel.
 */
using DG.Tweening;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using dradelin.Game.Skills;


namespace dradelin.Game.GUI {
	[AddComponentMenu("xlDev/UI/HUD/LobbySkillButton")]
	public class LobbySkillButton : MonoBehaviour {
		/// <summary>
		/// The numeric values are what the Animator receives as Availability.
		/// </summary>
		public enum state {
			Locked = 0,
			Available = 1,
			NotAvailable = 2

		}

		public Animator iconAnim;
		public Image background;
		public Image icon;
		public Image gradiant;
		public SkillBase skill { get; set; }

		public state skillState { get; set; }

		public void OnEnable() {
			AnimEnable(true);
		}

		public void Update() {
			// Once the skill is locked this overrides SetState every frame; unlocking does not
			// restore the earlier state.
			if (skill != null && skill.locked) skillState = state.Locked;
			SetAnimState();
		}

		public void Awake() {
			AnimEnable(true);
		}

		public void OnHighlight( bool activated) {
			AnimHighlight(activated);
			AnimUp(activated);
		}


		public void OnSelect() {
			AnimSelect(true);
		}

		public void OnUnselect() {
			AnimSelect(false);
		}

		public void SetState(state state) {
			skillState = state;
		}

		public void SetAnimState() {
			if (!iconAnim) return;

			iconAnim.SetInteger("Availability", (int)skillState);
		}

		public void AnimHighlight(bool on) {
			// Skipped while the Animator is inactive, so such a highlight request is lost.
			if (!iconAnim || !iconAnim.isActiveAndEnabled) return;

			StartCoroutine(AnimWait(iconAnim, "Highlighted", on));
		}

		public void AnimUp(bool on) {
			if (!iconAnim || !iconAnim.isActiveAndEnabled) return;

			StartCoroutine(AnimWait(iconAnim, "Up", on));
		}

		public void AnimSelect(bool on) {
			if (!iconAnim) return;

			iconAnim.SetBool("Select", on);
		}


		public void AnimEnable(bool on) {
			if (!iconAnim) return;
		}

		IEnumerator AnimWait(Animator anim, string name, bool value) {
			if (!anim) yield break;
			yield return null;
			anim.SetBool(name, value);
		}

		public void OnClick() {
			// Does nothing without a parent panel or a skill.
			if (GetComponentInParent<LobbySkillSelectionPanel>() && skill) {
				GetComponentInParent<LobbySkillSelectionPanel>().OnClick(skill.skillID);
			}
		}
	}
}
