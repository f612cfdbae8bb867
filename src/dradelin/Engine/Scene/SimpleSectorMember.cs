using UnityEngine;

namespace dradelin.Engine.Scene
{
	/// <summary>
	/// An object that belongs to a sector: the sector's culling events reach the handlers
	/// (ICullingEnterHandler, ICullingExitHandler, ICullingFirstEnterHandler) on its GameObject.
	/// </summary>
	[AddComponentMenu("xlDev/Scene/SimpleSectorMember")]
	public class SimpleSectorMember : MonoBehaviour
	{
		public SimpleSector sector;

		/// <summary>
		/// Joins sector. With exclusive, the member first leaves the sector it was in.
		/// </summary>
		public void AddToSector(SimpleSector newSector, bool exclusive)
		{
			if (exclusive && sector != null && sector != newSector)
				sector.RemoveMember(this);
			sector = newSector;
			if (newSector != null)
				newSector.AddMember(this);
		}

		private void OnDestroy()
		{
			if (sector != null)
				sector.RemoveMember(this);
		}
	}
}
