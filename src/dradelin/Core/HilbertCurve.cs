namespace dradelin.Core
{
	/// <summary>
	/// Hilbert curve over a square grid of side cells (side a power of two): maps a curve index to
	/// its cell axes [x, y] and back, so cells close on the curve are close on the grid.
	/// </summary>
	public static class HilbertCurve
	{
		/// <summary>Marks a neighbour that falls outside the grid.</summary>
		public const uint NoNeighbour = uint.MaxValue;

		/// <summary>Cell axes [x, y] of the cell at position index on the curve.</summary>
		public static uint[] Hilbert2dAxes(uint index, uint side)
		{
			uint x = 0, y = 0;
			uint t = index;
			for (uint s = 1; s < side; s *= 2)
			{
				uint rx = 1 & (t / 2);
				uint ry = 1 & (t ^ rx);
				Rotate(s, ref x, ref y, rx, ry);
				x += s * rx;
				y += s * ry;
				t /= 4;
			}
			return new uint[] { x, y };
		}

		/// <summary>Position on the curve of the cell with axes pos [x, y].</summary>
		public static uint Hilbert2dIndex(uint[] pos, uint side)
		{
			uint x = pos[0], y = pos[1];
			uint index = 0;
			for (uint s = side / 2; s > 0; s /= 2)
			{
				uint rx = (x & s) > 0 ? 1u : 0u;
				uint ry = (y & s) > 0 ? 1u : 0u;
				index += s * s * ((3 * rx) ^ ry);
				Rotate(side, ref x, ref y, rx, ry);
			}
			return index;
		}

		/// <summary>
		/// Curve positions of the four cells beside axes [x, y]: x+1, x-1, y+1, y-1. A side outside
		/// the grid gives NoNeighbour.
		/// </summary>
		public static uint[] HilbertGet2dNeighboursIndex(uint[] axes, uint side)
		{
			uint x = axes[0], y = axes[1];
			return new uint[]
			{
				x + 1 < side ? Hilbert2dIndex(new uint[] { x + 1, y }, side) : NoNeighbour,
				x > 0 ? Hilbert2dIndex(new uint[] { x - 1, y }, side) : NoNeighbour,
				y + 1 < side ? Hilbert2dIndex(new uint[] { x, y + 1 }, side) : NoNeighbour,
				y > 0 ? Hilbert2dIndex(new uint[] { x, y - 1 }, side) : NoNeighbour,
			};
		}

		private static void Rotate(uint n, ref uint x, ref uint y, uint rx, uint ry)
		{
			if (ry == 0)
			{
				if (rx == 1)
				{
					x = n - 1 - x;
					y = n - 1 - y;
				}
				uint t = x;
				x = y;
				y = t;
			}
		}
	}
}
