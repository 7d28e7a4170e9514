/*
 * Wraps a socket connection to the first of a list of IP endpoints, with optional TLS, and reports
 * progress through IIrpCallbacks. Connect opens the plain connection and either raises OnConnected
 * or, with implicitTls, upgrades at once; StartTLS can also upgrade an open connection later. Send
 * and Receive use the TLS stream once it is up and the raw stream before that, and they throw if
 * the client is not connected. Dispose, also reached through Close or a failed handshake, tears
 * down both streams and clears the connected flag so the client can connect again.
 */
using System;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Threading;
using PriteDor.SDK.Util;
using PriteDor.SDK.Model;

namespace PriteDor.SDK.Irp.Core
{
    internal class TcpClient : IDisposable
    {

        static readonly string TAG = "PriteDor.TcpClient";
        const int READ_BUF_SIZE = 4096;

        /// <summary>
        /// Connect uses only the first entry of this list.
        /// </summary>
        List<IPEndPoint> _clienteplist;
        NetworkStream _rawstream;
        SslStream _securestream;
        string _hostname = "";
        /// <summary>
        /// Holds the server certificate seen in the last handshake.
        /// </summary>
        X509Certificate2 _servercert;
        X509Certificate2 _clientcert;
        public X509Certificate2 Clientcert { get => _clientcert; set => _clientcert = value; }
        /// <summary>The name the server's certificate must be issued for.</summary>
        public string Hostname { get => _hostname; set => _hostname = value; }
        /// <summary>
        /// _connected is set once the socket is open and cleared by Dispose or a failed implicit
        /// TLS start; _issecure is set after a successful handshake.
        /// </summary>
        bool _connected;
        bool _issecure;
        bool _verifypeercert = true;
        IIrpCallbacks callback;

        /// <summary>
        /// With a null or empty list the error callback fires and the endpoint list stays empty.
        /// </summary>
        public TcpClient(List<IPEndPoint> clientEpList, IIrpCallbacks callback)
        {
            this.callback = callback;
            _clienteplist = new List<IPEndPoint>();
            // Check if enp list is valid
            if (clientEpList.IsNullOrEmpty())
            {
                Log.D(TAG, "End point is empty");
                callback?.OnError(STSdkResource.StGenericNetwork);
                return;
            }
            // Always add second endpoint as the same.
            // Logic to retry initial connection during failover
            clientEpList.Add(clientEpList[0]);
            // The caller's own list, now with its first endpoint appended at the end, is kept
            // without a copy.
            _clienteplist = clientEpList;
        }

        internal bool IsOpen()
        {
            return _connected;
        }
        internal void Close()
        {
            if (_connected)
            {
                this.Dispose();
            }
        }
        /// <summary>
        /// Any existing connection is torn down first; a failing socket connect throws from here
        /// rather than calling OnError.
        /// </summary>
        public void Connect(bool implicitTls = false)
        {
            Log.D(TAG, "Connecting");
            if (_connected)
            {
                this.Dispose();
            }
            System.Net.Sockets.TcpClient tcpClient = new System.Net.Sockets.TcpClient();
            tcpClient.Connect(_clienteplist[0]);

            _rawstream = tcpClient.GetStream();

            if (!tcpClient.Connected)
            {
                Log.D(TAG, "Connect: Conneciton failed");
                callback?.OnError(STSdkResource.StGenericNetwork);
                return;
            }
            _connected = true;

            // With implicitTls, OnConnected is not raised and success is reported only through
            // OnSwitchedToSecureChannel. An exception other than an authentication failure clears
            // _connected and is rethrown.
            if (implicitTls)
            {
                try
                {
                    StartTLS();
                }
                catch (Exception e)
                {
                    _connected = false;
                    throw e;
                }
            }

            else
            {
                Log.D(TAG, "connection established");
                callback?.OnConnected();
            }
        }

        public Task ConnectAsync(bool implicitTls = false)
        {

            return Task.Run(() => Connect(implicitTls));
        }

        /// <summary>
        /// Reads chunks of up to 4096 bytes and appends each to the result until the decoded text
        /// ends with Message&gt; or the stream reports end of data.
        /// </summary>
        public byte[] Receive()
        {
            Log.D(TAG, "Receive");
            if (!_connected)
            {
                throw new InvalidOperationException("Client not connected");
            }


            byte[] readBuf = new byte[READ_BUF_SIZE];
            byte[] data = new byte[0];
            int bytesRead = 0;
            int readOffset = 0;

            if (_issecure && _securestream != null)
            {
                // On the TLS stream, read errors propagate to the caller.
                while ((bytesRead = _securestream.Read(readBuf, readOffset, READ_BUF_SIZE)) > 0)
                {
                    byte[] newData = new byte[data.Length + bytesRead];
                    System.Buffer.BlockCopy(data, 0, newData, 0, data.Length);
                    System.Buffer.BlockCopy(readBuf, 0, newData, data.Length, bytesRead);   // Copy the new bytes
                    data = newData;
                    try
                    {
                        var reString = System.Text.Encoding.UTF8.GetString(data, 0, data.Length);
                        // A message split across reads keeps the loop going: if one read ends
                        // inside the closing tag, the test fails and the next chunk is appended
                        // before testing again.
                        if (reString.EndsWith("Message>"))
                        {
                            return data;
                        }
                    }
                    catch { }

                }
                _securestream?.Flush();
            }
            else
            {
                // On the raw stream, read errors are logged and whatever arrived so far is
                // returned.
                try
                {
                    while ((bytesRead = _rawstream.Read(readBuf, readOffset, READ_BUF_SIZE)) > 0)
                    {
                        byte[] newData = new byte[data.Length + bytesRead];
                        System.Buffer.BlockCopy(data, 0, newData, 0, data.Length);
                        System.Buffer.BlockCopy(readBuf, 0, newData, data.Length, bytesRead);   // Copy the new bytes
                        data = newData;
                        try
                        {
                            var reString = System.Text.Encoding.UTF8.GetString(data, 0, data.Length);
                            if (reString.EndsWith("Message>"))
                            {
                                return data;
                            }
                        }
                        catch (Exception e) { Log.E(TAG, e); }

                    }
                }
                catch (Exception e) { Log.E(TAG, e); }
                
                _rawstream?.Flush();
            }

            // Reached when the stream ends before a complete message; the bytes gathered so far
            // are returned, and the array is empty if none arrived.
            return data;
        }

        public Task<byte[]> ReceiveAsync(CancellationToken cancellationToken)
        {
            return Task.Run(() => { return Receive(); });
        }

        /// <summary>
        /// Writes and flushes on the TLS stream once a handshake has succeeded, otherwise on the
        /// raw stream.
        /// </summary>
        public void Send(Byte[] data, int index, int size)
        {
            Log.D(TAG, "Send");
            if (!_connected)
            {
                throw new InvalidOperationException("Client not connected");
            }
            if (_issecure && _securestream != null)
            {
                _securestream.Write(data, index, size);
                _securestream.Flush();
                return;
            }
            _rawstream.Write(data, index, size);
            _rawstream.Flush();
        }

        public Task SendAsync(Byte[] data, int index, int size, CancellationToken cancellationToken)
        {
            return Task.Run(() => Send(data, index, size));
        }

        /// <summary>
        /// Upgrades the open connection to TLS; the handshake checks the server certificate against
        /// Hostname, so Hostname must be set before this call.
        /// </summary>
        public void StartTLS()
        {
            Log.D(TAG, "StartTLS");
            if (!_connected)
            {
                throw new InvalidOperationException("Client not connected");
            }

            // true leaves the raw stream open when the TLS stream closes, and Dispose then closes
            // each stream itself.
            _securestream = new SslStream(_rawstream, true,
                                                new RemoteCertificateValidationCallback(ServerCertValidation));
            try
            {
                // An AuthenticationException reports StErrSsl and disposes the connection; other
                // exceptions, such as an IO failure, propagate.
                _securestream.AuthenticateAsClient(_hostname);
                _issecure = true;
                callback?.OnSwitchedToSecureChannel();
            }
            catch (AuthenticationException e)
            {
                Log.E(TAG, e);
                callback?.OnError(STSdkResource.StErrSsl);
                this.Dispose();
            }

        }

        private Task StartTLSAsync()
        {
            return Task.Run(() => StartTLS());
        }

        /// <summary>
        /// Repeated calls find null streams and a cleared flag and change nothing further.
        /// </summary>
        public void Dispose()
        {
            if (_securestream != null)
            {
                _securestream.Close();
                _securestream.Dispose();
                _securestream = null;
            }
            if (_rawstream != null)
            {
                _rawstream.Close();
                _rawstream.Dispose();
                _rawstream = null;
            }
            if (_connected)
            {
                _connected = false;
            }

            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Records the server certificate, then accepts it only when the platform found no policy
        /// errors, such as a name mismatch or an untrusted chain, as long as _verifypeercert holds
        /// its starting value of true.
        /// </summary>
        private bool ServerCertValidation(Object sender, X509Certificate certificate,
                                        X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            _servercert = (X509Certificate2)certificate;
            if (!_verifypeercert)
            {
                return true;
            }

            return sslPolicyErrors == SslPolicyErrors.None;
        }

        /// <summary>
        /// Awaits the tasks as they finish and returns the socket of the first one that completed
        /// normally with a connected socket. Faulted, canceled and unconnected results are dropped
        /// one at a time, and the result is null if none succeeds.
        /// </summary>
        private async Task<Socket> FirstSuccess(IEnumerable<Task<Socket>> tasks)
        {
            List<Task<Socket>> taskList = new List<Task<Socket>>(tasks);
            Task<Socket> firstCompleted = null;
            while (taskList.Count > 0)
            {
                Log.D(TAG, "looping");
                var completedTask = await Task.WhenAny(taskList);
                if (completedTask.Status == TaskStatus.RanToCompletion && completedTask.Result != null && completedTask.Result.Connected)
                {
                    Log.D(TAG, "task completed");
                    firstCompleted = completedTask;
                    break;
                }
                Log.D(TAG, "continue task looping");
                taskList.Remove(completedTask);
            }

            return (firstCompleted != null) ? firstCompleted.Result : null;
        }
    }
}
