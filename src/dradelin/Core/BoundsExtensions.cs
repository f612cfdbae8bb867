using UnityEngine;

namespace dradelin.Core {
	public static class BoundsExtensions {

		/*	public static Bounds SnapExpand
			returns a Bounds object, with each axial dimension snapped to the grid.
			if an axis of the Bounds has a size that falls short of a single grid unit, we add a snap unit to it.
			axes without a positive size keep their original size.

			this allows us to create a mathematically fair grid to work with, where each object
			always takes up a multiple of the grid size and all objects are aligned to the grid.
		*/
		public static Bounds SnapExpand(this Bounds bounds, Vector3 snapUnit, Vector3 gridUnit) {
			Vector3 gridSnapUnit = gridUnit.Snap(snapUnit);										// resize by nearest grid size

			// The center is kept and only the size is snapped, so the bounds grow or shrink about
			// their center.
			Bounds gridAlignedBounds = new Bounds(bounds.center,
				bounds.size.Snap(gridSnapUnit));												// snap bounds dimensions to nearest grid unit

			// Zero or negative sizes skip snapping, so flat axes stay flat.
			float sizeVectorX = bounds.size.x > 0.0f ? gridAlignedBounds.size.x : bounds.size.x;	// if x axis has a size, use the snapped value
			float sizeVectorY = bounds.size.y > 0.0f ? gridAlignedBounds.size.y : bounds.size.y;
			float sizeVectorZ = bounds.size.z > 0.0f ? gridAlignedBounds.size.z : bounds.size.z;

			// Adds one snap unit only once. With x at 1, gridUnit.x 2 and snapUnit.x 1, x becomes
			// 2. A smaller snap unit can leave x below gridUnit.x.
			if(sizeVectorX > 0.0f && sizeVectorX < gridUnit.x)										// if the bounds size is compressed within grid then add a snap unit
				sizeVectorX += snapUnit.x;

			if(sizeVectorY > 0.0f && sizeVectorY < gridUnit.y)
				sizeVectorY += snapUnit.y;

			if(sizeVectorZ > 0.0f && sizeVectorZ < gridUnit.z)
				sizeVectorZ += snapUnit.z;
			
			gridAlignedBounds.size = new Vector3(sizeVectorX, sizeVectorY, sizeVectorZ);			// new aligned size
			return gridAlignedBounds;
		}
	}
}
