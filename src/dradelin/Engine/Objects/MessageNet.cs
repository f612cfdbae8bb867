namespace dradelin.Engine.Objects
{
    /// <summary>
    /// Network message ids of the grab requests; NetManager registers the Grabbable handlers under
    /// these numbers (54, 55).
    /// </summary>
    public enum MessageNet : short
    {
        Grab = 54,
        Drop = 55
    }
}
