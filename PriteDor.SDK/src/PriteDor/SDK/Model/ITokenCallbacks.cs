/*
 * Callbacks reporting a challenge's success or failure, a generated token with its owner and
 * certificate, and errors whose exception argument may be left out.
 */
using System;
using System.Security.Cryptography.X509Certificates;

namespace PriteDor.SDK.Model
{
    public interface ITokenCallbacks
    {
        void OnAuthenticated(ChallengeInformation cInfo);
        void OnAuthenticationFailed(ChallengeInformation cInfo, string reason);
        void OnTokenGenerated(string tokenIdentifier, string uid, X509Certificate2 cert);
        void OnError(string reason, Exception e = null);
    }
}
