/*
 * Callback type that receives a Path and returns nothing.
 */
namespace Pathfinding
{
    public delegate void OnPathDelegate(Path p);
}
