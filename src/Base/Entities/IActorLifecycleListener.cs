/*
 * Listener interface with three ActorComponent callbacks for initialization, entering play and
 * exiting play, plus a play-state enumeration.
 */
namespace Base.Entities
{
    public interface IActorLifecycleListener
    {
        void OnActorInitialized(ActorComponent actor);

        void OnActorEnteredPlay(ActorComponent actor);

        void OnActorExitedPlay(ActorComponent actor);
    }

    public enum PlayState
    {
        NotStarted,
        Playing,
        Cancelled,
        Completed
    }
}
