/*
 * Runs the base game-init handling first, then points the audio's target controller at the stealth
 * player.
 */
using UnityEngine;
using dradelin.Engine.Actors.PC;
using dradelin.Engine.Actors.NPC;

namespace dradelin.Game.Actors.NPC {
  /// <summary>
  /// NPC Audio.
  /// </summary>
  [AddComponentMenu("evlaVex/Actors/NPC/NPCGuardAudio")]
  public class NPCGuardAudio : NPCAudio {
	protected override void HandleGameInit() {
	  base.HandleGameInit();
	  m_targetPcCtrl = PlayerData.stealth;
	}
  }
}
