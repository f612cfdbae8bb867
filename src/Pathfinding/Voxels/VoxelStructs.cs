/*
 * Plain structs: a voxel contour with vertex arrays, count, region and area, and a mesh of Int3
 * vertices and triangles.
 */
namespace Pathfinding.Voxels
{
	public struct VoxelContour
	{
		public int nverts;
		public int[] verts;
		public int[] rverts;
		public int reg;
		public int area;
	}

	public struct VoxelMesh
	{
		public Int3[] verts;
		public int[] tris;
	}
}
