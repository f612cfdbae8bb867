/*
 * Enum of ray directions: up, down, or both.
 */
namespace Pathfinding
{
    public enum RayDirection
    {
        Up,
        Down,
        Both
    }
}
