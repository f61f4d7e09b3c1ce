/*
 * Declares two calls: Initialize, which takes an untyped argument object, and a parameterless
 * OnTransitioned.
 */
namespace NetworkManager.Layout
{
    public interface IInitialize
    {
        void Initialize(object args);
        void OnTransitioned();
    }
}
