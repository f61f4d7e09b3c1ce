/*
 * Declares a callback signature that receives an App instance.
 */
namespace NetworkManager.ServerAPI.BWC
{
    public delegate void BwcAppCallback(App _kApp);
}
