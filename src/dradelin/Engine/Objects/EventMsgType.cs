namespace dradelin.Engine.Objects
{
    /// <summary>
    /// Network message ids of the hack requests; NetManager registers the Hackable handlers under
    /// these numbers (56, 57, 58).
    /// </summary>
    public enum EventMsgType : short
    {
        TriggerHack = 56,
        TriggerForceHack = 57,
        TriggerUnhack = 58
    }
}
