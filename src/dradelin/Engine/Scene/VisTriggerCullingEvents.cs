/*
 * Culling event kinds, with one handler interface each for first enter, enter and exit. Every
 * handler method receives a CullingEventData.
 */
namespace dradelin.Engine.Scene
{
    public enum VisEventTriggerType
    {
        CullingFirstEnter,
        CullingEnter,
        CullingExit
    }


    public interface ICullingEnterHandler
    {
        void OnCullingEnter( CullingEventData eventData );
    }

    public interface ICullingExitHandler
    {
        void OnCullingExit( CullingEventData eventData );
    }

    public interface ICullingFirstEnterHandler
    {
        void OnCullingFirstEnter( CullingEventData eventData );
    }


}
