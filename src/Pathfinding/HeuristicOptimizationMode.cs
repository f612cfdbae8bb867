/*
 * Enum of heuristic optimisation modes: none, random, random spread out, or custom.
 */
namespace Pathfinding
{
    public enum HeuristicOptimizationMode
    {
        None,
        Random,
        RandomSpreadOut,
        Custom
    }
}
