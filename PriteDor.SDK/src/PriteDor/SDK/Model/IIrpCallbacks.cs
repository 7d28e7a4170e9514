/*
 * Callbacks for connecting, switching to a secure channel, errors and status messages.
 */
namespace PriteDor.SDK.Model
{
    internal interface IIrpCallbacks
    {
        void OnConnected();
        void OnSwitchedToSecureChannel();
        void OnError(string reason);
        void OnUpdateStatus(string msg);
    }
}
