/*
 * Declares three callbacks that are each given a Transition instance.
 */
namespace NetworkManager.Layout
{
    public interface  ITransitionTarget
    {
        void OnStart(Transition transition);
        void OnCompleted(Transition transition);
        void OnChanged(Transition transition);
    }
}
