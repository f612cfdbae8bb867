/*
 * Four directions valued 0 to 3, so the trailing Count equals 4.
 */
namespace dradelin.Engine.PCG
{
	public enum CellDirection
	{
		North,
		East,
		South,
		West,

		Count
	}
}
