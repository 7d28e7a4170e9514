/*
 * Runs a device-token enrollment over a request/response TCP protocol and settles authentication
 * challenges through HTTP callback URLs, reporting progress to a view and to optional callbacks.
 * RequestToken stores the request and opens the connection. OnConnected then starts a chain in
 * which each request's reply goes to HandleResponse, which calls the handler that sends the next
 * request: capabilities, STARTTLS, UPA, user lookup, CSR upload, certificate fetch and user
 * update. Fields carry the passphrase, CSR data, user details, certificate and server capabilities
 * between steps, so the steps depend on that order. Platform subclasses supply DNS servers, camera
 * permission, token storage, removal and challenge decryption.
 */
using PriteDor.Presentation;
using PriteDor.Presentation.Model;
using PriteDor.SDK.Helper;
using PriteDor.SDK.Irp.Core;
using PriteDor.SDK.Model;
using PriteDor.SDK.Util;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Mail;
using System.Threading.Tasks;

namespace PriteDor.SDK
{
    /// <summary>
    /// Registers itself as the view's callback in the constructor and implements the connection
    /// callbacks (OnConnected, OnSwitchedToSecureChannel, OnError, OnUpdateStatus) that drive the
    /// enrollment chain.
    /// </summary>
    public abstract class BaseManager : IIrpCallbacks, IInteractionCallback
    {

        private static readonly string TAG = "TokenManager";

        /// <summary>
        /// Optional; every use goes through ?., so a null callback leaves the view as the only
        /// place errors show up.
        /// </summary>
        internal readonly ITokenCallbacks callback;
        /// <summary>
        /// Sent as RegID in Update_User and used as the key that decrypts the deny URL in
        /// SendAuthDenyResponse.
        /// </summary>
        internal string deviceToken;
        /// <summary>
        /// The current request, set by RequestToken, Authenticate, ParseAuthItem or Decrypt; most
        /// flow methods dereference it unchecked, so one of these must run first.
        /// </summary>
        internal AuthRequestItem authItem;
        internal STView stView;
        /// <summary>
        /// Supplies the MessageID of every outgoing message.
        /// </summary>
        private readonly Random random = new Random();

        private TcpClient tcpClient;
        private DnsManager dnsManager;
        /// <summary>
        /// Set by CreateCsr and read later by GetCertificate (creation date) and HandleCertificate
        /// (private key).
        /// </summary>
        private CsrData csrData;
        private STCertificate stCert;
        /// <summary>
        /// The Get_User reply, kept so Update_User can echo its fields back.
        /// </summary>
        private Message userDetails;
        /// <summary>
        /// Regenerated on every connection; sent as ClientKey in UPA when required and passed to
        /// ParseCert with the returned certificate.
        /// </summary>
        private string passphrase;

        /// <summary>
        /// Both set only when the capabilities reply offers TLS; HasCapability needs capabilities
        /// to be non-null, so it works only after that point.
        /// </summary>
        private string ProtocolVersion;
        private List<string> capabilities;

        /// <summary>
        /// stView must be non-null because SetCallback is called on it immediately.
        /// </summary>
        public BaseManager(string deviceToken, STView stView, ITokenCallbacks callback = null)
        {
            this.callback = callback;
            this.deviceToken = deviceToken;
            this.stView = stView;
            this.stView.SetCallback(this);
        }

        /// <summary>
        /// async void, so callers cannot await it; a denied permission reaches only the callback,
        /// not the view.
        /// </summary>
        public async void OpenScanner()
        {
            var status = await GetCameraPermission();
            if (status == PermissionStatus.GRANTED)
            {
                this.stView.OpenScanner(status);
            }
            else
            {
                callback?.OnError("Camera permission is not granted");
            }
        }

        /// <summary>
        /// A null notification is reported as an error status instead of reaching the view.
        /// </summary>
        public void Authenticate(NotificationItem nItem)
        {
            if (nItem != null)
            {
                authItem = nItem.ToAuthItem();
                stView.Authenticate(authItem);
            }
            else
            {
                SendStatus(STSdkResource.StInvalidNotification, true);
            }
        }

        public bool RemoveToken(string uid)
        {
            return RemoveTokenByUid(uid);
        }

        public void HandleQr(string qrData)
        {
            stView.HandleQr(qrData);
        }



        #region MESSAGE HANDLING

        /// <summary>
        /// Closes any open connection, takes the domain from the Uid read as an email address,
        /// resolves it and connects; the rest of the flow is driven by the connection callbacks.
        /// </summary>
        internal void InitConnection()
        {
            if (tcpClient != null && tcpClient.IsOpen())
            {
                Log.D(TAG + " WORK_FLOW", "closing existing connection");
                tcpClient.Close();
                tcpClient = null;
            }

            string domain;
            try
            {
                domain = new MailAddress(authItem.Uid).Host;
            }
            catch (FormatException e)
            {
                Log.E(TAG + "-Open", e);
                SendStatus(STSdkResource.StInvalidQr, true);
                return;
            }


            // Generated before connecting because PerformUpa and HandleCertificate both need it
            // later in the same session.
            passphrase = CertHelper.GenerateClientKey(16);

            this.dnsManager = new DnsManager();
            var dnsEndpoints = dnsManager.GetEndPointsForDomain(domain, GetDnsAddresses());
            // A null or empty endpoint list stops the flow with a network error, and no client is
            // created.
            if (dnsEndpoints.IsNullOrEmpty())
            {
                string msg = "Unable to get the DNS information.\nPlease check your network and try again.";
                SendStatus(STSdkResource.StGenericNetwork, msg, true);
                return;
            }
            // The server must hold a trusted certificate for the Uid's domain.
            tcpClient = new TcpClient(dnsEndpoints, this) { Hostname = domain };
            tcpClient.Connect();
        }

        /// <summary>
        /// Offline requests hand the secret straight to the view; online ones read a success URL
        /// from it, POST an empty body there and report the outcome.
        /// </summary>
        internal void OnChallengeDecrypted(string decryptedSecret)
        {
            if (authItem.IsOfflineAuth)
            {
                stView.OnChallengeDecrypted(decryptedSecret);
                return;
            }

            // Strips CR, LF and backslashes and turns double quotes into single quotes, so a
            // secret {"a":"b"} followed by a newline becomes {'a':'b'}, which Json.NET still
            // accepts.
            decryptedSecret = decryptedSecret.Replace("\r", "").Replace("\n", "").Replace("\\", "").Replace("\"", "'");
            var payload = Newtonsoft.Json.JsonConvert.DeserializeObject<ChallengePayload>(decryptedSecret);
            string successCallbackUrl = payload?.GetSuccessCallbackUrl();
            // When the payload is null or has no success URL, the method returns without notifying
            // the view or the callback.
            if (successCallbackUrl.IsNotNullNorEmpty())
            {
                string tokenId = stView.GetTokenId(authItem.Uid);
                ChallengeInformation challengeInformation = authItem.ToChallengeInfo(tokenId);

                try
                {
                    var cbUrl = new Uri(successCallbackUrl);

                    var client = new HttpClient();
                    var dataTask = client.PostAsync(cbUrl, null);
                    // .Result blocks the calling thread until the POST completes.
                    var data = dataTask.Result;
                    // Only HTTP 200 counts as success; any other status reports failure to both
                    // callback and view.
                    if (data != null && data.StatusCode == HttpStatusCode.OK)
                    {
                        System.IO.Stream stream = data.Content.ReadAsStreamAsync().Result;
                        StreamReader reader = new System.IO.StreamReader(stream);
                        // The body is read only to be logged.
                        string respStr = reader.ReadToEnd();
                        Log.D(TAG, "response from server: " + respStr);
                        callback?.OnAuthenticated(challengeInformation);
                        stView.OnChallengeDecrypted(decryptedSecret);
                    }
                    else
                    {
                        callback?.OnAuthenticationFailed(challengeInformation, STSdkResource.StErrSendToServer);
                        stView.UpdateStatus(STSdkResource.StErrSendToServer, true);
                    }
                }
                catch (Exception e)
                {
                    // Covers an invalid URI as well as network and HTTP failures.
                    Log.E(TAG, e);
                    callback?.OnAuthenticationFailed(challengeInformation, STSdkResource.StErrSendDecryptedToServer);
                    SendStatus(STSdkResource.StErrSendDecryptedToServer, e);
                }
            }
        }
        #endregion

        #region COMMUNICATION WITH IRP SERVER
        /// <summary>
        /// Lets callers pass a detail string before the flag: SendStatus(StGeneric1, detail, true)
        /// shows StGeneric1 in the view and gives detail to the callback.
        /// </summary>
        internal void SendStatus(string msg, string err = null, bool isErr = false) => SendStatus(msg, isErr, err);
        /// <summary>
        /// Always logs and updates the view; the callback hears only about errors, with err falling
        /// back to msg.
        /// </summary>
        internal void SendStatus(string msg, bool isErr = false, string err = null)
        {
            Log.D(TAG, msg);
            this.stView.UpdateStatus(msg, isErr);
            if (isErr)
            {
                callback?.OnError(err ?? msg);
            }
        }
        /// <summary>
        /// Always treated as an error and not logged here.
        /// </summary>
        internal void SendStatus(string msg, Exception ex)
        {
            this.stView.UpdateStatus(msg, true);
            callback?.OnError(msg, ex);
        }

        /// <summary>
        /// TLS is mandatory: without it the flow stops with a view-only message; with it the
        /// protocol version and capabilities are kept before STARTTLS is sent.
        /// </summary>
        private void HandleCapabilities(Message responseMsg)
        {
            if (responseMsg.Capability.Contains(Config.CAPABILITY_TLS))
            {
                ProtocolVersion = responseMsg.Protocol_Version;
                capabilities = responseMsg.Capability;
                StartTls();
            }
            else
            {
                stView.UpdateStatus("Unable to establish secure communication with server", true);
            }
        }

        private void HandleStartTls(Message a)
        {
            // The server accepted STARTTLS, so the local stream is upgraded next.
            tcpClient.StartTLS();
        }

        private void HandleUpa(Message a)
        {
            stView.UpdateStatus("Fetching user details...");
            GetUser();
        }

        /// <summary>
        /// Stored for Update_User before being used to build the CSR.
        /// </summary>
        private void HandleUser(Message msg)
        {
            userDetails = msg;
            stView.UpdateStatus("Generating Certificate Signing Request...");
            CreateCsr(msg);
        }

        private void HandlePutCsr(Message a)
        {
            stView.UpdateStatus("Fetching Certificate...");
            GetCertificate();
        }

        private void HandleCertificate(Message msg)
        {
            // Joins the returned certificate with the CSR's private key and the session
            // passphrase; a null result aborts the flow.
            stCert = CertHelper.ParseCert(authItem.Uid, msg.Certificate, passphrase, csrData.PrivateKey);
            if (stCert == null)
            {
                SendStatus(STSdkResource.StErrParseCert, true);
                return;
            }
            stView.UpdateStatus("Updating user information...");
            UpdateUserDeviceId();
        }

        /// <summary>
        /// SaveToken returns the token ID; the certificate is exported as PKCS#12 with an empty
        /// password, base64-encoded and passed to the view with the Uid and ID.
        /// </summary>
        private void HandleUserUpdate(Message a)
        {
            stView.UpdateStatus("Finishing Registration...");
            string tokenId = SaveToken(stCert);
            if (tokenId.IsNotNullNorEmpty())
            {
                byte[] data = stCert.XCert.Export(System.Security.Cryptography.X509Certificates.X509ContentType.Pkcs12, "");
                string b64 = Convert.ToBase64String(data);
                stView.SaveToken(b64, authItem.Uid, tokenId);
                callback?.OnTokenGenerated(tokenId, authItem.Uid, stCert.Certificate);
            }
            else
            {
                stView.UpdateStatus("Unable to save the token.\nPlease try again.", true);
            }
        }

        private void GetCapabilities()
        {
            var msg = RequestHelper.CreateMsg(MessageList.Get_Capabilities);
            Send(msg);
        }

        private void StartTls()
        {
            var msg = RequestHelper.CreateMsg(MessageList.STARTTLS);
            Send(msg, false);
            ReadResponse();
        }

        private void PerformUpa()
        {
            // The client key goes out only when the server advertises neither key escrow nor key
            // recovery.
            string clientKey = IsClientKeyReq() ? passphrase : null;
            var msg = RequestHelper.CreateMsg(MessageList.UPA, authItem.Uid, authItem.Password);
            msg.ClientKey = clientKey;
            Send(msg);
        }

        private void GetUser()
        {
            var msg = RequestHelper.CreateMsg(MessageList.Get_User, authItem.Uid);
            Send(msg);
        }

        private void CreateCsr(Message msg)
        {
            // The first UserId entry names the CSR.
            string csrName = msg.UserId[0];
            csrData = CertHelper.CreateCsr(msg);
            if (csrData == null)
            {
                SendStatus(STSdkResource.StCsrInvalid, true);
                return;
            }

            var resp = new Message
            {
                MessageType = MessageList.Put_CSR.ToString(),
                CSR_Name = new List<string> { csrName },
                CSR = csrData.CsrStr,
                Created = csrData.CreatedDate,
                PrivateKey = null,
                Certificate_Type = Config.CSR_CERT_TYPE,
                KeySize = Config.CSR_PK_SIZE,
                Signature_KeySize = Config.CSR_PK_SIZE,
                Algorithm_Name = Config.CSR_ALGORITHM
            };

            Send(resp);
        }

        private void GetCertificate()
        {
            var msg = RequestHelper.CreateMsg(MessageList.Get_Certificate);
            // The certificate is requested by Uid together with the CSR's creation date.
            msg.CertificateName = new List<string> { authItem.Uid };
            msg.Created = csrData.CreatedDate;
            Send(msg);
        }

        private void UpdateUserDeviceId()
        {
            var msg = RequestHelper.CreateMsg(MessageList.Update_User);
            // Echoes every field from the Get_User reply and adds the device token as RegID.
            msg.Common_Name = userDetails.Common_Name;
            msg.Country_Code = userDetails.Country_Code;
            msg.StateOrProvince = userDetails.StateOrProvince;
            msg.Locality = userDetails.Locality;
            msg.Organization_Unit = userDetails.Organization_Unit;
            msg.Organization = userDetails.Organization;
            msg.EmailAddress = userDetails.EmailAddress;
            msg.UserId = userDetails.UserId;
            msg.RegID = this.deviceToken;
            Send(msg);
        }

        /// <summary>
        /// Each message gets a fresh non-negative random ID; when readResp is true the reply is
        /// read and handled within the same call, so the request chain runs as nested calls.
        /// </summary>
        private void Send(Message msg, bool readResp = true)
        {
            msg.MessageID = random.Next().ToString();
            var data = RequestHelper.SerializeMsg(msg);
            if (data != null)
            {
                this.tcpClient.Send(data, 0, data.Length);
                if (readResp)
                {
                    ReadResponse();
                }
            }
            else
            {
                Log.D(TAG, "Err Send: " + msg?.MessageRequestType);
                // A message that fails to serialize is reported as a generic error and nothing is
                // sent.
                SendStatus(STSdkResource.StGeneric, true);
            }
        }

        private void ReadResponse()
        {
            // A null reply stops the flow with a generic error.
            var respData = this.tcpClient.Receive();
            if (respData != null)
            {
                HandleResponse(respData);
            }
            else
            {
                Log.D(TAG, "ReadResponse: empty response");
                SendStatus(STSdkResource.StGeneric1, true);
            }
        }

        /// <summary>
        /// Checks the request status before the type: any status other than "success"
        /// (case-insensitive) stops the flow, so RequestStatus "SUCCESS" with type "UPA" goes to
        /// HandleUpa.
        /// </summary>
        private void HandleResponse(byte[] response)
        {
            Message responseMsg = RequestHelper.DeserializeMsg(response);
            String msgType = responseMsg.MessageRequestType;
            String reqStatus = responseMsg.RequestStatus;
            if (!string.IsNullOrEmpty(reqStatus))
            {
                bool failed = reqStatus.ToLower() != "success";
                if (failed)
                {
                    Log.D(TAG, "HandleResponse failed: " + msgType);
                    SendStatus(STSdkResource.StGeneric1, true);
                    return;
                }

                if (!string.IsNullOrEmpty(msgType))
                {
                    // Each case names the request that was answered, and its handler sends the
                    // next request.
                    switch (msgType)
                    {
                        case "Get_Capabilities":
                            HandleCapabilities(responseMsg);
                            break;
                        case "STARTTLS":
                            HandleStartTls(responseMsg);
                            break;
                        case "UPA":
                            HandleUpa(responseMsg);
                            break;
                        case "Get_User":
                            HandleUser(responseMsg);
                            break;
                        case "Put_CSR":
                            HandlePutCsr(responseMsg);
                            break;
                        case "Get_Certificate":
                            HandleCertificate(responseMsg);
                            break;
                        case "Update_User":
                            HandleUserUpdate(responseMsg);
                            break;
                        default:
                            string unknownResp = "Unknown response req status: " + responseMsg.RequestStatus;
                            Log.D(TAG, unknownResp);
                            SendStatus(STSdkResource.StGeneric1, unknownResp, true);
                            break;
                    }
                }
                else
                {
                    string unknownResp = "Response message req type is null";
                    Log.D(TAG, unknownResp);
                    SendStatus(STSdkResource.StGeneric1, unknownResp, true);
                }
            }
            else
            {
                string unknownResp = "Response for message " + msgType + " response req status is null";
                Log.D(TAG, unknownResp);
                SendStatus(STSdkResource.StGeneric1, unknownResp, true);
            }
        }

        /// <summary>
        /// True when the server advertises neither key escrow nor key recovery.
        /// </summary>
        private bool IsClientKeyReq()
        {
            return !HasCapability(Config.CAPABILITY_KEYESCROW, Config.CAPABILITY_KEYRECOVERY);
        }

        /// <summary>
        /// True when any given name appears in the stored capabilities.
        /// </summary>
        private bool HasCapability(params string[] capability)
        {
            return this.capabilities.Intersect(capability).Any();
        }
        #endregion

        #region SharedMethods
        /// <summary>
        /// Manual recovery applies when the server lacks both escrow and recovery and its protocol
        /// version differs from the legacy version.
        /// </summary>
        public bool IsManualRecovery()
        {
            return !HasCapability(Config.CAPABILITY_KEYESCROW, Config.CAPABILITY_KEYRECOVERY) && !Config.IRP_LEGACY_VERSION.Equals(ProtocolVersion);
        }

        public void OnConnected()
        {
            stView.UpdateStatus("Checking for securing connection");
            // First request after the socket connects.
            GetCapabilities();
        }

        public void OnSwitchedToSecureChannel()
        {
            stView.UpdateStatus("Switched to secure channel...");
            // Authentication is sent only once the channel is secure.
            PerformUpa();
        }

        public void OnError(string reason)
        {
            SendStatus(reason, true);
        }

        public void OnUpdateStatus(string msg)
        {
            stView.UpdateStatus(msg);
        }

        /// <summary>
        /// Entry point for enrollment; the item must carry the Uid and password used by UPA.
        /// </summary>
        public void RequestToken(AuthRequestItem authItem)
        {
            this.authItem = authItem;
            InitConnection();
        }

        internal abstract List<string> GetDnsAddresses();
        internal abstract Task<PermissionStatus> GetCameraPermission();
        internal abstract string SaveToken(STCertificate stCert);
        internal abstract bool RemoveTokenByUid(string uid);
        public abstract void Decrypt(AuthRequestItem authItem, string certSerialNo);

        /// <summary>
        /// Offline denials just notify the callback; online ones decrypt the deny URL with the
        /// device token and POST to it, and only a 200 reply triggers the denial callback.
        /// </summary>
        public void SendAuthDenyResponse()
        {
            if (authItem.IsOfflineAuth)
            {
                string tokenId = this.stView.GetTokenId(this.authItem.Uid);
                ChallengeInformation challengeInformation = authItem.ToChallengeInfo(tokenId);
                callback?.OnAuthenticationFailed(challengeInformation, STSdkResource.StErrUserDenied);
                return;
            }

            var helper = new DenyUrlDecryptionHelper();
            var errorCallbackUrl = helper.Decrypt(this.authItem.EncryptedDenyUrl, deviceToken);
            if (errorCallbackUrl.IsNotNullNorEmpty())
            {
                try
                {
                    var cbUrl = new Uri(errorCallbackUrl);

                    var client = new HttpClient();
                    var dataTask = client.PostAsync(cbUrl, null);
                    var data = dataTask.Result;
                    if (data != null && data.StatusCode == HttpStatusCode.OK)
                    {
                        var stream = data.Content.ReadAsStreamAsync().Result;
                        var reader = new System.IO.StreamReader(stream);
                        var respStr = reader.ReadToEnd();
                        Log.D(TAG, "server response for deny: " + respStr);
                        string tokenId = this.stView.GetTokenId(this.authItem.Uid);
                        ChallengeInformation challengeInformation = authItem.ToChallengeInfo(tokenId);
                        callback?.OnAuthenticationFailed(challengeInformation, STSdkResource.StErrUserDenied);
                    }
                }
                catch (Exception e)
                {
                    Log.E(TAG, e);
                    callback?.OnError("Unable to send deny response", e);
                }
            }
            else
            {
                // Also reached when decryption yields a null or empty URL.
                callback?.OnError("Unable to parse deny url");
            }

        }

        /// <summary>
        /// Replaces the current authItem even with null, and reports an invalid QR in that case.
        /// </summary>
        public AuthRequestItem ParseAuthItem(string qrValue)
        {
            authItem = QrHelper.ParseAuthItem(qrValue);
            if (authItem == null)
            {
                SendStatus(STSdkResource.StInvalidQr, true);
            }
            return authItem;
        }

        #endregion SharedMethods
    }

}
