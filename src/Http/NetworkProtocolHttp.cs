/*
 * Implements a line-based text protocol. Each BatchRequest becomes one message with a
 * "command=name&key=value" line per command and a final hex checksum line; each line is
 * XOR-encrypted and Base64-encoded when the URL contains "/encrypted". Login takes two phases.
 * Open sends a lone AuthorizeCommand header with session 0, and the server answers
 * ERROR_NEWSESSIONID with the session id. A batch headed by a header carrying that id is then
 * sent, and its error-free reply moves the state to CONNECTED and raises ConnectionOpenedEvent.
 * Afterwards Update pumps the Connection, feeds received bytes to ProcessResponse and, while
 * CONNECTED, sends the next queued batch, one at a time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using App.Configuration;
using App.Core;
using Networking;

namespace Http
{
    // ***************************************************************
    // class GhostServerProtocol

    // class that implements the protocol used by ghostserver for commuication

    public class GhostServerProtocol : ProtocolBase
    {
        /// <summary>
        /// Nickname, Platform, Device, Locale and Alternate feed the header built by
        /// CreateHeaderCommand; CopyHeaderValues overwrites Locale, Build and Region from an
        /// error-free authorize response.
        /// </summary>
        public string Nickname;
        public string Alternate;
        public string Platform;
        public int Build;
        public string Region;
        public string Locale;
        public string Device;

        /// <summary>
        /// The batch sent after the first login phase whose reply is awaited; while it is non-null
        /// QueueNewRequest sends nothing.
        /// </summary>
        private BatchRequest currentrequest;
        /// <summary>
        /// When true and Alternate is set, headers carry Alternate instead of AuthKey.
        /// </summary>
        private bool secure;
        /// <summary>
        /// Put into every header. It is reset to 1 at login and on a new session id, and each
        /// PrepareRequest call increments it.
        /// </summary>
        protected int RequestCounter;
        /// <summary>
        /// The first-phase batch; ProcessResponse parses replies against it instead of
        /// currentrequest while the state is CONNECTING.
        /// </summary>
        private BatchRequest loginrequest;
        /// <summary>
        /// Update does nothing at all until the app clock passes this time.
        /// </summary>
        private float delayNextLoginPhaseTime;
        /// <summary>
        /// Zero means no session (see IsSessionValid); it is filled from the ERROR_NEWSESSIONID
        /// reply.
        /// </summary>
        private int m_session;

        /// <summary>
        /// Batches waiting to be sent, oldest first.
        /// </summary>
        private List<BatchRequest> requests = new List<BatchRequest>();

        public GhostServerProtocol(Connection conn, string address, int port, bool sec)
            : base(conn, address, port)
        {
            secure = sec;
        }

        public override void Connect()
        {
        }

        public override void Close()
        {
            Global.LogCategoryInfo(LogCat.NETWORK, "ProtocolGhostserver.Close()", null);

            // Cancels the connection and goes IDLE, but leaves this protocol registered with the
            // manager and raises no event.
            Connection.Cancel();
            ConnectionStatus = ProtocolState.IDLE;
        }

        public override void ProcessResponse(byte[] buffer)
        {
            // Update passes whatever Receive returned, so a null or empty buffer just means
            // nothing arrived.
            if (buffer == null || buffer.Length == 0)
                return;

            var request = currentrequest;
            // During the first login phase the reply belongs to loginrequest, not to
            // currentrequest.
            if (ConnectionStatus == ProtocolState.CONNECTING)
                request = loginrequest;

            if (request == null)
            {
                Global.LogCategoryError(LogCat.NETWORK, "error, no active/open request", null);
                return;
            }

            // If decoding throws, response stays empty and the method returns at the empty check
            // below.
            var response = string.Empty;
            try
            {
                response = Encoding.UTF8.GetString(buffer);
            }
            catch (Exception e)
            {
                Global.LogCategoryError(LogCat.NETWORK, "Network: could not parse utf8 response, " + e.Message, null);
                currentrequest.SetError(BatchRequest.Error.ERROR_PROTOCOL);
            }

            if (response.Length == 0)
            {
                Global.LogCategoryInfo(LogCat.NETWORK, "network receive: empty string", null);
                return;
            }

            // Fills each command from its reply line; parsing errors set the batch error that the
            // switch below reads.
            ReceiveData(response, request);

            switch (request.GetError())
            {
                // A protocol error or a stop ends the session: the state goes IDLE, every protocol
                // on this connection is unregistered, and the owner gets
                // ConnectionClosedEvent(false). Processing then continues to CopyHeaderValues and
                // dispatch below.
                case BatchRequest.Error.ERROR_PROTOCOL:
                    ConnectionStatus = ProtocolState.IDLE;
                    StateConnectionManager.GetInstance().RemoveByConnection(Connection);
                    Connection.GetOwner().A(new ConnectionClosedEvent(false), true, true);
                    break;
                case BatchRequest.Error.ERROR_STOPPED:
                    ConnectionStatus = ProtocolState.IDLE;
                    StateConnectionManager.GetInstance().RemoveByConnection(Connection);
                    Connection.GetOwner().A(new ConnectionClosedEvent(false), true, true);
                    break;
                case BatchRequest.Error.ERROR_COMMAND:
                    // For these codes the following Update calls are skipped for five seconds; for
                    // example, an error at app time 100 means pumping resumes once the clock
                    // reaches 105.
                    switch (request.GetErrorCode())
                    {
                        case ClientCommand.ErrorCodes.ERROR_INVALIDVERSION:
                        case ClientCommand.ErrorCodes.ERROR_ILLEGALTIMESTAMP:
                        case ClientCommand.ErrorCodes.ERROR_WRONGARGUMENTS:
                        case ClientCommand.ErrorCodes.ERROR_INTERNALERROR:
                        case ClientCommand.ErrorCodes.ERROR_EXTERNALERROR:
                        case ClientCommand.ErrorCodes.ERROR_SEASONOVER:
                        case ClientCommand.ErrorCodes.ERROR_INVALIDEDITION:
                        case ClientCommand.ErrorCodes.ERROR_INVALIDCREDIT:
                        case ClientCommand.ErrorCodes.ERROR_NOTOURNAMENT:
                        case ClientCommand.ErrorCodes.ERROR_WRONGCOMMAND:
                        case ClientCommand.ErrorCodes.ERROR_WRONGPACKETHASH:
                        case ClientCommand.ErrorCodes.ERROR_QUALIFIER_NOTFOUND:
                        case ClientCommand.ErrorCodes.ERROR_DB:
                        case ClientCommand.ErrorCodes.ERROR_REQUESTLINEFORMAT:
                        case ClientCommand.ErrorCodes.ERROR_UNKNOWNCOMMAND:
                        case ClientCommand.ErrorCodes.ERROR_INVALID_STATE:
                        case ClientCommand.ErrorCodes.ERROR_INVALID_VALIDATION_CLIENT:
                            delayNextLoginPhaseTime = Global.AppTimeSeconds() + 5.0f;
                            break;
                    }

                    // The server answers a session-less header with ERROR_NEWSESSIONID and puts
                    // the new id in the failed command's first response value.
                    if (request.GetErrorCode() == ClientCommand.ErrorCodes.ERROR_NEWSESSIONID)
                    {
                        // The counter restarts for the new session: the second-phase header is
                        // built with 1, and PrepareRequest then advances the counter to 2.
                        RequestCounter = 1;

                        // get sessionuserid
                        request.FindFailed().GetResponseAt(0, out m_session);

                        // A zero id is treated as a protocol error; the protocol is unregistered
                        // and the owner notified (ConnectionClosedEvent(true)) only when logging
                        // in.
                        if (!IsSessionValid())
                        {
                            Global.LogCategoryError(LogCat.NETWORK, "Network error: could not get session id", null);
                            request.SetError(BatchRequest.Error.ERROR_PROTOCOL);
                            ConnectionStatus = ProtocolState.IDLE;

                            if (ShouldAuthorize)
                            {
                                StateConnectionManager.GetInstance().RemoveByConnection(Connection);
                                Connection.GetOwner().A(new ConnectionClosedEvent(true), true, true);
                            }
                        }
                        else
                        {
                            Global.LogCategoryInfo(LogCat.NETWORK,
                                "Network: authorize successful, got sessionid: " + m_session, null);

                            if (ShouldAuthorize)
                            {
                                // CONNECTING2 marks the second login phase, and any batches queued
                                // before it are discarded.
                                ConnectionStatus = ProtocolState.CONNECTING2;
                                if (requests.Count > 0)
                                    Global.LogCategoryError(LogCat.NETWORK,
                                        "Network, error: send queue not empty on connect", null);
                                requests.Clear();

                                // With nothing pending, an empty batch is sent, which
                                // PrepareRequest turns into just the new header. The early return
                                // skips the dispatch and reset at the end, so this batch stays in
                                // flight.
                                if (currentrequest == null)
                                {
                                    currentrequest = new BatchRequest();
                                    SendCurrentRequest(); // second login phase
                                    return;
                                }
                            }

                            // A batch that was already pending is resent under the new session
                            // with a fresh header, again returning early so it stays in flight.
                            if (currentrequest != null)
                            {
                                Global.LogCategoryInfo(LogCat.NETWORK,
                                    "resending request for second login phase", null);
                                SendCurrentRequest(); // second login phase
                                return;
                            }
                        }
                    }
                    else if (request.FindFailedIndex() == 0 && request.GetAt(0) is AuthorizeCommand)
                    {
                        Connection.GetOwner().A(new ErrorEvent(request.GetErrorCode(),
                            request.GetErrorMessage()), true, true);
                    }

                    break;
            }

            CopyHeaderValues(request);

            // Only an error-free reply received during the second phase completes the login.
            if (ConnectionStatus == ProtocolState.CONNECTING2 && request.GetError() == BatchRequest.Error.ERROR_NONE)
            {
                Global.LogCategoryInfo(LogCat.NETWORK, "got response to second authorize, setting username.", null);
                ConnectionStatus = ProtocolState.CONNECTED;

                Connection.GetOwner().A(new ConnectionOpenedEvent(), true, true);
            }

            // Authorize commands are removed before DispatchEvents, so events fire only for the
            // caller's commands. Clearing both slots then lets Update send the next queued batch.
            if (currentrequest != null)
            {
                currentrequest.RemoveAuthorizeCommands();
                currentrequest.DispatchEvents();
            }

            currentrequest = null;
            loginrequest = null;
        }

        public override void Open(bool login)
        {
            // Open is expected only from IDLE.
            if (ConnectionStatus != ProtocolState.IDLE) Global.Fail("ProtocolGhostserver:Open: state is not idle");

            // The connection opens without TCP no-delay.
            Connection.Open(GetUrl(), GetPort(), false /* no tcp no delay */, null, null);

            // Without login the protocol is CONNECTED at once, and PrepareRequest sends batches
            // with no header.
            ShouldAuthorize = login;
            if (ShouldAuthorize)
            {
                loginrequest = new BatchRequest();
                // Session 0 asks for a new session; the ERROR_NEWSESSIONID reply is handled in
                // ProcessResponse.
                var request = CreateHeaderCommand(0);
                RequestCounter = 1;

                loginrequest.Add(request);

                // The login batch goes straight to BuildRequest rather than PrepareRequest, so it
                // gets no second header and does not advance the counter.
                var requeststr = BuildRequest(loginrequest);

                var data = Encoding.UTF8.GetBytes(requeststr);

                Connection.SendBinary(data);
                ConnectionStatus = ProtocolState.CONNECTING;
            }
            else
            {
                ConnectionStatus = ProtocolState.CONNECTED;
            }
        }

        /// <summary>
        /// Only valid after Update has moved to RETRYABLE. It resets the connection's retry state
        /// and resends currentrequest through SendCurrentRequest, which rebuilds the header with
        /// the current counter; with no current request the state stays RETRYABLE.
        /// </summary>
        public override void Retry()
        {
            if (ConnectionStatus != ProtocolState.RETRYABLE)
            {
                Global.LogCategoryError(LogCat.NETWORK, "called retry, but not in RETRYABLE state", null);
                return;
            }

            if (currentrequest != null)
            {
                Global.LogCategoryInfo(LogCat.NETWORK, "retrying last request", null);
                ConnectionStatus = ProtocolState.CONNECTED;
                GetConnection().ResetRetry();
                SendCurrentRequest();
            }
            else
            {
                Global.LogCategoryError(LogCat.NETWORK, "retrying last request: ERROR", null);
            }
        }

        public override void Enqueue(BatchRequest request)
        {
            // Only appends; Update sends queued batches once the state is CONNECTED.
            requests.Add(request);
        }

        // pump the network communication
        // must be called in update loop at regular intervalls
        public override void Update()
        {
            // During the delay nothing is pumped or received.
            if (delayNextLoginPhaseTime > Global.AppTimeSeconds())
                return;

            // A false result from Connection.Update counts as a failure: the pending batch is
            // marked ERROR_CONNECTION and ConnectionErrorEvent is raised. The RETRYABLE check
            // keeps that from repeating on every later frame.
            if (GetConnection().Update())
            {
                var data = GetConnection().Receive();
                if (data != null && data.Length > 0)
                    Global.LogCategoryInfo(LogCat.NETWORK, "update, received " + data.Length + " bytes", null);

                ProcessResponse(data);
            }
            else if (ConnectionStatus != ProtocolState.RETRYABLE)
            {
                if (currentrequest != null)
                {
                    Global.LogCategoryInfo(LogCat.NETWORK, "setting connection error", null);
                    currentrequest.SetError(BatchRequest.Error.ERROR_CONNECTION);
                }

                ConnectionStatus = ProtocolState.RETRYABLE;
                Global.LogCategoryInfo(LogCat.NETWORK, "sending networkeventconnectionerror", null);
                Connection.GetOwner().A(new ConnectionErrorEvent(), true, true);
            }

            // New batches leave only while CONNECTED, so the queue waits during login and while
            // RETRYABLE.
            if (ConnectionStatus == ProtocolState.CONNECTED)
                QueueNewRequest();
        }

        /// <summary>
        /// Builds the batch actually sent. A null batch becomes empty, and old authorize commands
        /// are dropped so a resend carries exactly one header. When logging in, a new batch holds
        /// the header first and then the caller's commands, so the server's first reply line
        /// belongs to the header. Example: 2 commands give a 3-command batch. The counter advances
        /// in both branches.
        /// </summary>
        protected BatchRequest PrepareRequest(BatchRequest request)
        {
            if (request == null)
                request = new BatchRequest();

            request.RemoveAuthorizeCommands();

            if (ShouldAuthorize)
            {
                var newrequest = new BatchRequest();
                newrequest.Add(CreateHeaderCommand(m_session));
                if (request.GetCount() > 0)
                {
                    Global.LogCategoryInfo(LogCat.NETWORK,
                        "adding " + request.GetCount() + " commands to session request", null);
                    for (var i = 0; i < request.GetCount(); ++i)
                    {
                        Global.LogCategoryInfo(LogCat.NETWORK, "command: " + request.GetAt(i).GetCommandName(), null);
                        if (!(request.GetAt(i) is AuthorizeCommand)) newrequest.Add(request.GetAt(i));
                    }
                }

                ++RequestCounter;

                return newrequest;
            }

            ++RequestCounter;

            return request;
        }


        public void ReceiveData(string response, BatchRequest request)
        {
            // The whole reply is Base64-decoded and XOR-decrypted as one piece, with the same key
            // and offset that Crypt uses.
            var encrypted = GetUrl().Contains("/encrypted");
            if (encrypted)
            {
                var request3 = Convert.FromBase64String(response);
                var key = Encoding.ASCII.GetBytes("CIPHER_KEY_PLACEHOLDER");
                var cipher = new XorCipher(key);
                var decrypt = cipher.Decrypt(request3, 0);
                response = Encoding.UTF8.GetString(decrypt);
            }

            Global.LogCategoryInfo(LogCat.NETWORK, "network receive: " + response, null);

            var responseLines = response.Split('\n');

            // One extra element is allowed because a trailing newline yields an empty last
            // element, which the loop skips.
            if (responseLines.Length > request.GetCount() + 1)
            {
                Global.Fail("got more response lines than commands sent: " + response);
                request.SetError(BatchRequest.Error.ERROR_PROTOCOL);
                return;
            }

            // Line i is matched to command i by position; an empty line leaves its command without
            // a response.
            for (var i = 0; i < responseLines.Length; ++i)
            {
                if (responseLines[i].Length == 0)
                    continue;

                ParseResponseLine(responseLines[i], request.GetAt(i));
            }
        }

        /// <summary>
        /// Produces "command=name" followed by "&amp;name=value" for each parameter, matched by
        /// index across the two lists; names and values are escaped, the command name is not.
        /// Example: parameter user with value "a=b" gives "command=login&amp;user=a\61b".
        /// </summary>
        protected string EncodeCommand(ClientCommand command)
        {
            var request = "command=" + command.GetCommandName();

            for (var i = 0; i < command.GetParameterNames().Count; ++i)
            {
                request += "&";
                request += Escape(command.GetParameterNames()[i]) + "=" + Escape(command.GetParameterValues()[i]);
            }

            return request;
        }

        public AuthorizeCommand CreateHeaderCommand(int sess)
        {
            // With secure set and an Alternate present, the header carries Alternate and a null
            // AuthKey; otherwise it carries AuthKey and no Alternate. Both forms include the given
            // session and the current RequestCounter.
            if (secure && !string.IsNullOrEmpty(Alternate))
                return new AuthorizeCommand(
                    Nickname,
                    Platform,
                    SessionToken,
                    null,
                    Device,
                    sess,
                    RequestCounter,
                    Locale,
                    Alternate);

            return new AuthorizeCommand(
                Nickname,
                Platform,
                SessionToken,
                AuthKey,
                Device,
                sess,
                RequestCounter,
                Locale,
                null);
        }

        public void SetError(ClientCommand command, ClientCommand.ErrorCodes code)
        {
            // Sets the code on the command; the batch-level ERROR_COMMAND flag goes on
            // currentrequest only when one exists.
            command.SetErrorCode(code);
            if (currentrequest != null)
                currentrequest.SetError(BatchRequest.Error.ERROR_COMMAND);
        }

        /// <summary>
        /// Parses a reply line of the form "name;errorcode;values…" into the command's responses,
        /// then calls ParseResponse. Example: "login;0;42;abc" stores commandname=login,
        /// errorcode=0, "0"=42, "1"=abc. With a nonzero code the third column is required and is
        /// stored as the message; response names come from the loop index, so "login;7;bad" stores
        /// "0"="bad".
        /// </summary>
        protected bool ParseResponseLine(string line, ClientCommand command)
        {
            var parameterValues = line.Split(';');
            if (parameterValues.Length < 2)
            {
                Global.LogCategoryError(LogCat.NETWORK, "Network: Response command has not enough columns", null);
                SetError(command, ClientCommand.ErrorCodes.ERROR_WRONGARGUMENTS);
                return false;
            }

            command.AddResponse("commandname", parameterValues[0]);

            // The name is recorded before the check, so a mismatching command still has
            // "commandname" set.
            if (!command.GetCommandName().Equals(parameterValues[0]))
            {
                Global.LogCategoryError(LogCat.NETWORK,
                    "Network: Response command name and request command name do not match", null);
                SetError(command, ClientCommand.ErrorCodes.ERROR_WRONGCOMMAND);
                return false;
            }

            command.AddResponse("errorcode", parameterValues[1]);

            var err = false;
            // Whitespace around the code is ignored, so " 0 " counts as success.
            if (parameterValues[1].Trim() != "0")
            {
                err = true;

                int errorCode;
                if (!int.TryParse(parameterValues[1].Trim(), out errorCode))
                {
                    Global.LogCategoryError(LogCat.NETWORK,
                        "Network: response has invalid format, errorcode not int", null);
                    SetError(command, ClientCommand.ErrorCodes.ERROR_WRONGARGUMENTS);

                    return false;
                }

                if (parameterValues.Length < 3)
                {
                    Global.LogCategoryError(LogCat.NETWORK,
                        "Network: response has invalid format, missing error message", null);
                    SetError(command, ClientCommand.ErrorCodes.ERROR_WRONGARGUMENTS);
                    return false;
                }

                // The integer is cast to ErrorCodes without a range check.
                SetError(command, (ClientCommand.ErrorCodes) errorCode);

                command.SetMessage(Unescape(parameterValues[2]));
            }

            for (var i = 0; i < parameterValues.Length - 2; ++i)
            {
                var parametername = i.ToString();
                if (err)
                {
                    if (i == 2) parametername = "errormessage";
                    else if (i == 3) parametername = "errorurl";
                }

                command.AddResponse(parametername, Unescape(parameterValues[i + 2]));
            }

            command.ParseResponse();

            return true;
        }

        protected void CopyHeaderValues(BatchRequest request)
        {
            // Every error-free AuthorizeCommand overwrites these fields, so if a batch holds
            // several, the last one wins.
            for (var i = 0; i < request.GetCount(); ++i)
            {
                var command = request.GetAt(i);
                if (command is AuthorizeCommand && !command.HasError())
                {
                    var authorize = command as AuthorizeCommand;
                    SessionToken = authorize.ServerToken;
                    Locale = authorize.SessionId;
                    Build = authorize.ServerTimestamp;
                    Region = authorize.Payload;
                    IsFlagged = authorize.IsNewAccount;
                }
            }
        }

        // checks for the necessary ghostserver response part
        public bool IsSessionValid()
        {
            // True once ProcessResponse has stored a nonzero id from an ERROR_NEWSESSIONID reply.
            return m_session != 0;
        }

        public void Flush()
        {
        }

        public void ResetLoginRequest()
        {
            // Gives ProcessResponse an empty batch to parse against while CONNECTING.
            loginrequest = new BatchRequest();
        }

        protected void SendCurrentRequest()
        {
            // Rewraps currentrequest with a fresh header, replacing the old one; unlike
            // QueueNewRequest it takes nothing from the queue.
            currentrequest = PrepareRequest(currentrequest);
            var requeststr = BuildRequest(currentrequest);

            var data = Encoding.UTF8.GetBytes(requeststr);

            Connection.SendBinary(data);
        }

        protected void QueueNewRequest()
        {
            // Only one batch is in flight; the next one is sent when ProcessResponse clears
            // currentrequest.
            if (currentrequest != null)
                return;

            if (requests.Count == 0)
                return;

            currentrequest = PrepareRequest(requests[0]);

            var requeststr = BuildRequest(currentrequest);

            var data = Encoding.UTF8.GetBytes(requeststr);

            Connection.SendBinary(data);

            // The batch is removed from the queue only after sending; from then on only
            // currentrequest refers to it.
            requests.RemoveAt(0);
        }

        /// <summary>
        /// Each command line is encrypted separately and the lines are joined with '\n'. The
        /// checksum is computed over the unencrypted lines concatenated without separators and sent
        /// as a last line of lowercase two-digit hex. Example: lines "command=a" and
        /// "command=b&amp;x=1" hash "command=acommand=b&amp;x=1" and send
        /// "command=a\ncommand=b&amp;x=1\n&lt;hex&gt;".
        /// </summary>
        protected string BuildRequest(BatchRequest request)
        {
            var sw = new StringWriter();

            var allrequests = "";
            var datas = "";
            for (var i = 0; i < request.GetCount(); ++i)
            {
                var tmp = EncodeCommand(request.GetAt(i));
                datas += tmp;
                allrequests += Crypt(tmp);

                if (i != request.GetCount() - 1)
                    allrequests += "\n";

                // The log copy shows only the name of authorize commands, leaving out their
                // parameters.
                sw.Write(request.GetAt(i) is AuthorizeCommand ? "command=" + request.GetAt(i).GetCommandName() : tmp);
                sw.Write('\n');
            }

            var hashdata = Encoding.UTF8.GetBytes(datas);

            byte[] hash;
            HashUtility.ComputeAltChecksum(out hash, hashdata, hashdata.Length);

            allrequests += "\n";
            var hashstr = "";
            for (var i = 0; i < hash.Length; ++i)
                hashstr += hash[i].ToString("x2");

            allrequests += Crypt(hashstr);

            Global.LogCategoryInfo(LogCat.NETWORK, "request: " + sw, null);

            return allrequests;
        }

        /// <summary>
        /// Without "/encrypted" in the URL the text passes through unchanged. Otherwise the UTF-8
        /// bytes are XOR-encrypted at offset 0 and Base64-encoded, so an encrypted line contains no
        /// raw newline and the line split still holds.
        /// </summary>
        private string Crypt(string allrequests)
        {
            var encrypted = GetUrl().Contains("/encrypted");
            if (!encrypted)
                return allrequests;
            var data = Encoding.UTF8.GetBytes(allrequests);
            var key = Encoding.ASCII.GetBytes("CIPHER_KEY_PLACEHOLDER");
            var cipher = new XorCipher(key);
            return Convert.ToBase64String(cipher.Encrypt(data, 0));
        }

        /// <summary>
        /// Members without explicit values count up from the one before: ERROR_HTTP_WRONGPACKETHASH
        /// is 16 and ERROR_HTTP_NICK_SSO is 48.
        /// </summary>
        public enum HttpProtocolErrors
        {
            ERROR_HTTP_OK = 0,
            ERROR_HTTP_NOTAUTHORIZED,
            ERROR_HTTP_NEWSESSIONID,
            ERROR_HTTP_INVALIDVERSION,
            ERROR_HTTP_WRONGNICKNAME,
            ERROR_HTTP_WRONGPASSWORD,
            ERROR_HTTP_ILLEGALTIMESTAMP,
            ERROR_HTTP_WRONGARGUMENTS,
            ERROR_HTTP_INTERNALERROR,
            ERROR_HTTP_EXTERNALERROR,
            ERROR_HTTP_MULTIPLEACCESS,
            ERROR_HTTP_SEASONOVER,
            ERROR_HTTP_INVALIDEDITION,
            ERROR_HTTP_INVALIDCREDIT,
            ERROR_HTTP_NOTOURNAMENT,
            ERROR_HTTP_WRONGCOMMAND,
            ERROR_HTTP_WRONGPACKETHASH,
            ERROR_HTTP_NICK_TAKEN = 47,
            ERROR_HTTP_NICK_SSO
        }
    }
}
