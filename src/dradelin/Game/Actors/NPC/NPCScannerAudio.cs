/*
 * Runs the base game-init handling first, then points the audio's target controller at the hacker.
 */
using UnityEngine;
using dradelin.Engine.Actors.PC;
using dradelin.Engine.Actors.NPC;

namespace dradelin.Game.Actors.NPC {
  /// <summary>
  /// NPC Audio.
  /// </summary>
  [AddComponentMenu("evlaVex/Actors/NPC/NPCScannerAudio")]
  public class NPCScannerAudio : NPCAudio {
	protected override void HandleGameInit() {
	  base.HandleGameInit();
	  
	  m_targetPcCtrl = PlayerData.hacker;
	}
  }
}
