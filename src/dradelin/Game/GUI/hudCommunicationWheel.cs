using UnityEngine;
using dradelin.Engine.GUI;
using dradelin.Game.Inputs;
using dradelin.Game.Networking;

namespace dradelin.Game.GUI
{
	/// <summary>
	/// Communication pings on the ground: while enabled, each comm button sends its message to the
	/// point the player's camera cursor is on (hitPosition, kept up to date by CameraMovement).
	/// HudIngameInteractionMessage disables the wheel while its chat panel holds the same buttons.
	/// </summary>
	[AddComponentMenu("xlDev/UI/HUD/hudCommunicationWheel")]
	public class hudCommunicationWheel : HUDElement
	{
		/// <summary>
		/// World point the pings are sent to.
		/// </summary>
		public Vector3 hitPosition { get; set; }

		void Update()
		{
			if (!pcCtrl || !pcCtrl.inputHandler || !pcCtrl.net || !InputInterface.instance)
				return;

			NetComm.ENetCommType comm = NetComm.ENetCommType.None;
			if (Pressed(pcCtrl.inputHandler.commOk))
				comm = NetComm.ENetCommType.OK;
			else if (Pressed(pcCtrl.inputHandler.commNo))
				comm = NetComm.ENetCommType.No;
			else if (Pressed(pcCtrl.inputHandler.commBeware))
				comm = NetComm.ENetCommType.Beware;
			else if (Pressed(pcCtrl.inputHandler.commHere))
				comm = NetComm.ENetCommType.Here;
			else if (Pressed(pcCtrl.inputHandler.commWhat))
				comm = NetComm.ENetCommType.What;

			if (comm != NetComm.ENetCommType.None)
				pcCtrl.net.SpawnComMessage(comm, hitPosition);
		}

		private static bool Pressed(string buttonName)
		{
			return !string.IsNullOrEmpty(buttonName) && InputInterface.instance.GetButtonDown(buttonName);
		}
	}
}
