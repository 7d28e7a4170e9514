/*
 * Android implementation of the token manager: it warns at construction when no secure lock screen
 * is set, reads DNS servers from the active network, reports camera permission as granted, and
 * hashes the certificate serial number to form the token ID. Decrypt stores the request and
 * certificate tag and asks the user to confirm the device credential; OnAuthApproved then loads
 * the certificate for that tag on a pool thread, decrypts the challenge with its RSA private key
 * and passes the plaintext to OnChallengeDecrypted.
 */
using PriteDor.Presentation;
using PriteDor.Presentation.Model;
using PriteDor.SDK.Model;
using PriteDor.SDK.Util;
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Net;
using Android.Widget;
using Java.Net;
using Org.BouncyCastle.Utilities.Encoders;
using static Android.OS.Build;
using System.Security.Cryptography.X509Certificates;
using PriteDor.SDK.Helper;

namespace PriteDor.SDK
{
    public class STTokenManager : BaseManager
    {
        /// <summary>
        /// Request code given to StartActivityForResult so the credential-confirmation result can
        /// be matched.
        /// </summary>
        public static readonly int ST_AUTH_REQCODE = 4891;
        private const string MSG_NO_SECURE_LOCK = "Secure lock screen isn't set up.\nGo to 'Settings -> Security -> Screen lock' to set up a lock screen";

        /// <summary>
        /// Set by Decrypt and cleared by OnAuthApproved, so each tag is used once.
        /// </summary>
        private String tempCertTag;
        private readonly Activity act;
        public STTokenManager(Activity act,
            string deviceId,
            STView stView,
            ITokenCallbacks callback = null)
            : base(deviceId, stView, callback)
        {
            this.act = act;
            var man = (KeyguardManager)act.GetSystemService(Context.KeyguardService);
            // Without a secure keyguard the user is warned by callback and toast, but the object
            // is still built.
            if (!man.IsKeyguardSecure)
            {
                if (callback != null)
                {
                    callback.OnError(MSG_NO_SECURE_LOCK);
                }
                Toast.MakeText(act, MSG_NO_SECURE_LOCK, ToastLength.Long).Show();
            }
        }

        #region Abstract Methods

        internal override List<string> GetDnsAddresses()
        {
            var dnsServers = new List<string>();
            Context context = global::Android.App.Application.Context;
            var man = (ConnectivityManager)context.GetSystemService(Context.ConnectivityService);
            // Without an active network there are no link properties; only the fallback resolvers are asked then.
            var dnsList = man.GetLinkProperties(man.ActiveNetwork)?.DnsServers ?? new List<InetAddress>();
            foreach(var dns in dnsList)
            {
                // Null entries are skipped, leaving only usable host addresses.
                if(dns != null)
                {
                    dnsServers.Add(dns.HostAddress);
                }
            }
            return dnsServers;
        }

        internal override async System.Threading.Tasks.Task<PermissionStatus> GetCameraPermission()
        {
            // Always GRANTED; nothing is awaited.
            return PermissionStatus.GRANTED;
        }

        #endregion Abstract Methods

        #region ValueAdds
        public override void Decrypt(AuthRequestItem authItem, string certTag)
        {
            // An empty or null tag is rejected before the user is prompted.
            if (certTag.IsNullOrEmpty())
            {
                SendStatus(STSdkResource.StCertTagNull, true);
                return;
            }
            this.authItem = authItem;
            this.tempCertTag = certTag;
            RequestUserConfirmation();
        }

        internal override string SaveToken(STCertificate stCert)
        {
            // The token ID is the Hash of the certificate's serial number.
            return stCert.XCert.SerialNumber.Hash();
        }

        internal override bool RemoveTokenByUid(string uid)
        {
            return stView.DeleteToken(uid);
        }

        #endregion

        public void OnAuthApproved()
        {
            // Runs on the thread pool because GetTokenByTokenId(...).Result and the RSA decryption
            // block.
            ThreadPool.QueueUserWorkItem(new WaitCallback(_ =>
            {    
                // A challenge that cannot be decoded or decrypted, or a failed lookup, is reported to the user.
                try
                {
                    var xcert = stView.GetTokenByTokenId(tempCertTag).Result;

                    if (xcert == null)
                    {
                        string warning = "Cannot decode challenge for: " + authItem.Uid + " | tag: " + tempCertTag;
                        SendStatus(STSdkResource.StChallengeNull, warning, true);
                        tempCertTag = null;
                        return;
                    }

                    // Cleared before decryption so a later call without a new Decrypt finds no
                    // tag.
                    tempCertTag = null;
                    if (xcert.HasPrivateKey)
                    {
                        using (var key = xcert.GetRSAPrivateKey())
                        {
                            var cipherChallenge = authItem.Challenge.Base64DecodeToByte();
                            // PKCS#1 v1.5 padding, and the plaintext is read as ASCII before
                            // OnChallengeDecrypted.
                            byte[] decrypted = key.Decrypt(cipherChallenge, RSAEncryptionPadding.Pkcs1);
                            string challenge = Encoding.ASCII.GetString(decrypted);
                            OnChallengeDecrypted(challenge);
                        }
                    }
                    else
                    {
                        SendStatus("Unable to decrypt the Challenge", "Private key of the token is null for : " + authItem.Uid, true);
                    }
                }
                catch (Exception e)
                {
                    SendStatus(STSdkResource.StDecryptionFailed, e);
                }
            }));
        }

        private void RequestUserConfirmation()
        {
            // Builds and launches the confirmation intent on the activity's UI thread.
            act.RunOnUiThread(() =>
            {
                var manager = (KeyguardManager)act.GetSystemService(Context.KeyguardService);
                var intent = manager.CreateConfirmDeviceCredentialIntent("PriteDor", "Provide your authentication to proceed..");
                // There is no credential to confirm without a secure lock screen.
                if (intent == null)
                {
                    SendStatus(MSG_NO_SECURE_LOCK, true);
                    return;
                }
                act.StartActivityForResult(intent, ST_AUTH_REQCODE);
            }); 
        }
    }
}
