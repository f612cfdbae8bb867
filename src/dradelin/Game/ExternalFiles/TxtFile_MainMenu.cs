/*
 * ExternalFile subtype whose Init override only runs the base loading.
 */
using UnityEngine;

namespace dradelin.Game.ExternalFiles
{
	[AddComponentMenu("xlDev/ExternalFiles/TxtFile_MainMenu")]
	public class TxtFile_MainMenu : ExternalFile {

		public override void Init ()
		{
			base.Init ();
		}
	}
}
