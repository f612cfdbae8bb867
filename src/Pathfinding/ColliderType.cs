/*
 * Enum selecting a collider shape: sphere, capsule or ray.
 */
namespace Pathfinding
{
    public enum ColliderType
    {
        Sphere,
        Capsule,
        Ray
    }
}
