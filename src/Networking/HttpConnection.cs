/*
 * Carries one request at a time over HTTP for a game state, with retries and a timeout. SendText
 * appends the message as a query string to the host, and SendBinary starts the request with a
 * buffer. Both create a ConnectionRequest and set a receive delay and a 30-second deadline. The
 * caller then polls Update, which retries failed transmissions or marks the connection failed. It
 * also polls Receive, which returns the response body once the request is done and clears the
 * request so the next send can start. Open only records the host and the timing and starts no
 * request.
 */
namespace Networking
{
    using System;
    using UnityEngine;

    public class HttpConnection : Connection
    {
        private const int MaxRetries = 5;
        private int retryCount;
        /// <summary>
        /// lastBuffer and lastMessage keep the payload of the current request so that Retry can
        /// resend it; both are cleared after a response arrives or on Cancel.
        /// </summary>
        private byte[] lastBuffer;
        private string lastMessage;
        private string lastRequest;
        /// <summary>
        /// Realtime point before which Receive returns null. It is set from the simulated network
        /// delay setting on Open and on each send.
        /// </summary>
        private double receiveNotBefore;
        private bool failed;
        private string host;
        private global::State owner;
        private bool receiveErrorLogged;
        private ConnectionRequest request;
        private bool sendBusyLogged;
        private double timeoutAt;
        private const float TimeoutSecs = 30f;

        public HttpConnection(global::State owner)
        {
            this.request = null;
            this.owner = owner;
        }

        public global::State GetOwner() => 
            this.owner;

        /// <summary>
        /// Reads as disconnected before Open has set a host, or after Update has marked a failure.
        /// </summary>
        public ConnectionState GetConnectionState() => 
            (((this.host == null) || this.failed) ? ConnectionState.DISCONNECTED : ConnectionState.CONNECTED);

        public void Open(string host, int port, bool isEncrypted, object encrAlgorithm, object compressor)
        {
            this.host = host;
            this.retryCount = 0;
            this.receiveNotBefore = global::App.Core.Global.RealtimeSeconds() + global::App.Core.Global.DialogSettings().GsSimulateNetworkDelay;
            this.timeoutAt = global::App.Core.Global.RealtimeSeconds() + 30.0;
        }

        public void Reset()
        {
        }

        /// <summary>
        /// While a request is in flight, the new buffer is dropped and the busy state is logged
        /// only once, until a send gets through.
        /// </summary>
        public void SendBinary(byte[] buffer)
        {
            if (this.request != null)
            {
                if (!this.sendBusyLogged)
                {
                    this.sendBusyLogged = true;
                    global::App.Core.Global.LogCategoryError(LogCat.NETWORK, "ConnectionHTTP.Send: last request has not finished", null);
                }
            }
            else
            {
                this.sendBusyLogged = false;
                this.retryCount = 0;
                this.lastBuffer = buffer;
                global::App.Core.Global.LogCategoryInfo(LogCat.NETWORK, "sending (http binary) to " + this.host, null);
                this.request = ConnectionFactory.Create();
                this.request.Start(this.host, buffer);
                this.receiveNotBefore = global::App.Core.Global.RealtimeSeconds() + global::App.Core.Global.DialogSettings().GsSimulateNetworkDelay;
                this.timeoutAt = global::App.Core.Global.RealtimeSeconds() + 30.0;
            }
        }

        /// <summary>
        /// Unlike SendBinary, this logs the busy error on every rejected call. An empty message is
        /// still sent, with an error logged first.
        /// </summary>
        public void SendText(string message)
        {
            if (this.request != null)
            {
                global::App.Core.Global.LogCategoryError(LogCat.NETWORK, "ConnectionHTTP.Send: last request has not finished", null);
            }
            else
            {
                this.retryCount = 0;
                this.lastMessage = message;
                if (string.IsNullOrEmpty(this.lastMessage))
                {
                    global::App.Core.Global.LogCategoryError(LogCat.NETWORK, ((UnityEngine.Object) this.owner).name + " requested a network connection with an empty data string", null);
                }
                this.lastRequest = message;
                string str = this.host + "?" + message;
                global::App.Core.Global.LogCategoryInfo(LogCat.NETWORK, "network request: " + this.host, null);
                this.request = ConnectionFactory.Create();
                this.request.Start(str);
                this.receiveNotBefore = global::App.Core.Global.RealtimeSeconds() + global::App.Core.Global.DialogSettings().GsSimulateNetworkDelay;
                this.timeoutAt = global::App.Core.Global.RealtimeSeconds() + 30.0;
            }
        }

        /// <summary>
        /// A false return means give up. An error with fewer than five retries and an error code
        /// below zero triggers a resend. Five retries or a non-negative error code mark the
        /// connection failed. For example, errors seen at counts 0 through 4 each resend, and the
        /// sixth error, at count 5, fails.
        /// </summary>
        public bool Update()
        {
            if (this.request == null)
            {
                return true;
            }
            if (this.request.GetErrorMessage() != null)
            {
                if ((this.retryCount >= 5) || (this.request.GetErrorCode() >= 0.0))
                {
                    if (!this.failed)
                    {
                        global::App.Core.Global.LogCategoryError(LogCat.NETWORK, string.Format("ConnectionHttp('{1}'): transmission error '{0}' occured, giving up", this.request.GetErrorMessage(), this.host), null);
                        this.failed = true;
                    }
                    return false;
                }
                if ((this.retryCount == 0) && !this.failed)
                {
                    global::App.Core.Global.LogCategoryInfo(LogCat.NETWORK, string.Format("ConnectionHttp('{1}'): transmission error '{0}' occured, starting with retry", this.request.GetErrorMessage(), this.host), null);
                }
                this.retryCount++;
                this.Retry();
            }
            else
            {
                // Any poll that sees no error clears the failed flag, so a later success revives
                // the connection state.
                this.failed = false;
            }
            // Each send, including a send made from Retry, resets the deadline, so the timeout
            // measures 30 seconds from the latest attempt.
            if ((global::App.Core.Global.RealtimeSeconds() > this.timeoutAt) && !this.failed)
            {
                string str = this.host;
                global::App.Core.Global.LogCategoryError(LogCat.NETWORK, "ConnectionHttp: a transmission timeout occured, giving up. Owner is " + ((UnityEngine.Object) this.owner).name + " Url was: " + str, null);
                this.failed = true;
                this.request = null;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns null while the simulated delay lasts, while no request exists, while the request
        /// is still running, or when it carries an error. The body is returned once, and the
        /// request is then dropped.
        /// </summary>
        public byte[] Receive()
        {
            if (this.receiveNotBefore > global::App.Core.Global.RealtimeSeconds())
            {
                return null;
            }
            if (this.request != null)
            {
                bool done = this.request.IsDone();  // read before the error: a request that fails meanwhile is done with its error set
                if (this.request.GetErrorMessage() != null)
                {
                    if (!this.receiveErrorLogged)
                    {
                        this.receiveErrorLogged = true;
                        global::App.Core.Global.LogCategoryError(LogCat.NETWORK, "ConnectionHTTP.Receive: " + this.request.GetErrorMessage(), null);
                    }
                    return null;
                }
                if (done)
                {
                    this.receiveErrorLogged = false;
                    byte[] buffer1 = this.request.GetResponseBody();
                    this.request = null;
                    this.lastMessage = string.Empty;
                    this.lastBuffer = null;
                    return buffer1;
                }
            }
            return null;
        }

        /// <summary>
        /// Drops the current request and zeroes the retry count; the saved payload is kept.
        /// </summary>
        public void ResetRetry()
        {
            this.request = null;
            this.retryCount = 0;
        }

        public void Cancel()
        {
            global::App.Core.Global.LogCategoryInfo(LogCat.NETWORK, "ConnectionHttp.Cancel()", null);
            this.request = null;
            this.lastMessage = string.Empty;
            this.lastBuffer = null;
        }

        public bool IsIdle() => 
            (this.request == null);

        /// <summary>
        /// Clears the request first so that the send methods accept the resend, then restores the
        /// count, which those methods reset to zero. If neither a message nor a buffer is saved, no
        /// new request starts.
        /// </summary>
        protected void Retry()
        {
            int retries = this.retryCount;
            this.request = null;
            if (!string.IsNullOrEmpty(this.lastMessage))
            {
                this.SendText(this.lastMessage);
            }
            else if (this.lastBuffer != null)
            {
                this.SendBinary(this.lastBuffer);
            }
            this.retryCount = retries;
        }
    }
}
