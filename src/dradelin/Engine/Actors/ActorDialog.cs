/*
 * A networked dialog component with no synchronized state of its own, so serialization passes
 * straight through to the base behaviour.
 */
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Networking.NetworkSystem;
using UnityEngine.Networking.Types;
using dradelin.Core;
using dradelin.Game;
using dradelin.Engine.Networking;
using dradelin.Engine.Utility;
using dradelin.Engine.Objects;
using dradelin.Engine.Actors.PC;

namespace dradelin.Engine.Actors
{
	[AddComponentMenu("xlDev/Actors/ActorDialog")]
	public class ActorDialog : NetBehaviour {
		public override bool OnSerialize(NetworkWriter writer, bool forceAll)
		{
			// Nothing is written here, so the result is whatever the base reports.
			bool wroteSyncVar = false;
			bool baseWritten = base.OnSerialize(writer, forceAll);
			return wroteSyncVar || baseWritten;
		}

		public override void OnDeserialize(NetworkReader reader, bool initialState)
		{
			base.OnDeserialize(reader, initialState);
		}

		// ----------------------------------------------
		void UNetVersion()   
		{
		}
	}
}
