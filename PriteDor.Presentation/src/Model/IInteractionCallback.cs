/*
 * Callbacks the UI uses to turn scanned QR text into requests and act on them.
 */
using System;
namespace PriteDor.Presentation.Model
{
    public interface IInteractionCallback
    {
        void RequestToken(AuthRequestItem authItem);
        void Decrypt(AuthRequestItem authItem, String certLabel);
        void SendAuthDenyResponse();
        AuthRequestItem ParseAuthItem(string qrValue);
    }
}
