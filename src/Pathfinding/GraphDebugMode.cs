/*
 * Enum of graph debug display modes: areas, G, H, F, penalty, connections and tags.
 */
namespace Pathfinding
{
    public enum GraphDebugMode
    {
        Areas,
        G,
        H,
        F,
        Penalty,
        Connections,
        Tags
    }
}
