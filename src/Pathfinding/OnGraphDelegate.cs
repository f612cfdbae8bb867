/*
 * Callback type that receives a NavGraph and returns nothing.
 */
namespace Pathfinding
{
    public delegate void OnGraphDelegate(NavGraph graph);
}
