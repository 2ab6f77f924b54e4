/*
 * Sends each BatchRequest as UTF-8 text, one line per command made of escaped name=value pairs
 * joined by '&', with no header or checksum. Only one batch is in flight: Enqueue sends at once
 * when none is pending, and each batch reply sends the next. Every incoming message starts with a
 * type byte. SEND_BYTE is the reply to the pending batch, decoded line by line into its commands;
 * SEND_BYTE_ROUTING becomes a ServerCommand raised as a ResponseEvent; RECV_RESHUFFLE raises
 * ConnectionErrorEvent. State is read from the Connection, and Update drains every received
 * message.
 */
using System;
using System.Collections.Generic;
using System.Text;
using App.Core;
using Networking;

namespace Http {
    // ***************************************************************
    // class MmxProtocol

    // implements the mmx protocol

    public class MmxProtocol : ProtocolBase {
        private const byte SEND_BYTE = 49;
        private const byte SEND_BYTE_ROUTING = 50;

        private const byte RECV_RESHUFFLE = 51;

        /// <summary>
        /// The batch awaiting a SEND_BYTE reply; while non-null, new batches stay queued.
        /// </summary>
        private BatchRequest currentrequest;
        private List<BatchRequest> requests;

        public MmxProtocol(Connection conn, string address, int port) : base(conn, address, port) {
            requests = new List<BatchRequest>();
        }

        public override void Connect() {
            // Only resets the retry state; the connection is opened by Open.
            Connection.ResetRetry();
        }

        public override void Close() {
            Connection.Cancel();
        }

        public override ProtocolState GetState() {
            switch (Connection.GetConnectionState()) {
                case ConnectionState.DISCONNECTED:
                    return ProtocolState.IDLE;
                case ConnectionState.CONNECTING:
                    return ProtocolState.CONNECTING;
                case ConnectionState.CONNECTED:
                    return ProtocolState.CONNECTED;
                default:
                    // Connection states other than the three listed count as IDLE.
                    return ProtocolState.IDLE;
            }
        }

        public override void ProcessResponse(byte[] buffer) {
            if (buffer.Length == 0)
                return;

            var response = buffer[0];
            // The type byte is dropped, and the message holds the remaining bytes.
            var message = new byte[buffer.Length - 1];
            for (var i = 0; i < message.Length; i++) message[i] = buffer[i + 1];

            switch (response) {
                case SEND_BYTE:

                    // A bare type byte returns before currentrequest is cleared, so the batch
                    // stays pending.
                    if (buffer.Length == 1)
                        return;

                    BatchRequest localrequest = currentrequest;

                    // With no pending batch the reply is only logged, and the queue still advances
                    // below.
                    if (localrequest == null) {
                        Global.LogCategoryInfo(LogCat.NETWORK, "ProtocolMmx: batch request cancelled", null);
                    } else if (DecodeBigResponse(message)) {
                        currentrequest.DispatchEvents();
                    } else {
                        Global.LogCategoryError(LogCat.NETWORK,
                            "ProtocolMmx: batch response hat errors, closing connection", null);
                        Close();
                    }

                    currentrequest = null;
                    queueNextRequest();

                    break;
                case SEND_BYTE_ROUTING:
                    // Routing messages leave currentrequest and the queue untouched.
                    var r = DecodeRoutingResponse(message);
                    if (r != null)
                        Connection.GetOwner().A(
                            new ResponseEvent(r),
                            true, true);

                    break;
                case RECV_RESHUFFLE:
                    Connection.GetOwner().A(new ConnectionErrorEvent(), true, true);
                    break;
                default:
                    Global.Fail("ProtocolMMX: an undefined response value was received");
                    break;
            }
        }

        public override void Open(bool login) {
            ShouldAuthorize = login;
            Connection.Open(GetUrl(), GetPort(), false, null, null);
        }

        public override void Retry() {
            // Resends the pending batch unchanged and without any state check; with nothing
            // pending it does nothing.
            if (currentrequest != null) {
                var data = SmartRequest(currentrequest);
                Connection.SendBinary(data);
            }
        }

        // batch a request and send in batch

        public override void Enqueue(BatchRequest request) {
            requests.Add(request);
            // Sends at once when idle; otherwise the batch waits for the current reply.
            if (currentrequest == null)
                queueNextRequest();
        }


        // pump the network communication
        // must be called in update loop at regular intervalls

        public override void Update() {
            // Processes every message Receive returns until it returns null, in arrival order.
            GetConnection().Update();
            byte[] returnData;
            while ((returnData = GetConnection().Receive()) != null) ProcessResponse(returnData);
        }

        /// <summary>
        /// Pairs are escaped and joined with '&amp;', with no "command=" prefix or trailing
        /// '&amp;'. Example: a=1 and b="x&amp;y" give "a=1&amp;b=x\38y". A command with no
        /// parameters gives an empty line.
        /// </summary>
        protected string AppendCommand(ClientCommand command) {
            var response = "";

            for (var i = 0; i < command.GetParameterNames().Count; ++i) {
                response += Escape(command.GetParameterNames()[i]) + '=' + Escape(command.GetParameterValues()[i]);
                if (i != command.GetParameterNames().Count - 1)
                    response += '&';
            }

            return response;
        }

        /// <summary>
        /// Each '&amp;'-piece must contain exactly one '='. Values are stored without Unescape, and
        /// pairs stored before a bad piece remain. An empty line fails, since "" splits into one
        /// piece with no '='.
        /// </summary>
        private bool decodeResponse(ClientCommand command, string response) {
            var responseParameters = response.Split('&');

            foreach (var r in responseParameters) {
                var keyvalue = r.Split('=');
                if (keyvalue.Length != 2) {
                    Global.LogCategoryError(LogCat.NETWORK, "ProtocolMmx: could not decode response " + r, null);
                    return false;
                }

                command.AddResponse(keyvalue[0], keyvalue[1]);
            }

            return true;
        }

        private bool DecodeBigResponse(byte[] smartresponse) {
            string rawresponse;
            try {
                rawresponse = Encoding.UTF8.GetString(smartresponse);
            } catch (Exception e) {
                Global.LogCategoryError(LogCat.NETWORK, "Network: could not parse utf8 response, " + e.Message, null);
                currentrequest.SetError(BatchRequest.Error.ERROR_PROTOCOL);
                return false;
            }

            var responses = rawresponse.Split('\n');

            // The line count must equal the command count exactly; for example, 3 commands need
            // exactly two newlines.
            if (responses.Length > currentrequest.GetCount()) {
                Global.LogCategoryError(LogCat.NETWORK, "ProtocolMmx: got more response lines than commands sent", null);
                return false;
            }

            if (responses.Length < currentrequest.GetCount()) {
                Global.LogCategoryError(LogCat.NETWORK, "ProtocolMmx: not all commands have been answered", null);
                return false;
            }

            for (var i = 0; i < currentrequest.GetCount(); ++i) {
                // A null command is skipped, but its line is still consumed by position.
                if (currentrequest.GetAt(i) == null)
                    continue;

                if (!decodeResponse(currentrequest.GetAt(i), responses[i]))
                    return false;
            }

            return true;
        }


        private ServerCommand DecodeRoutingResponse(byte[] routingresponse) {
            string rawresponse;
            try {
                rawresponse = Encoding.UTF8.GetString(routingresponse);
            } catch (Exception e) {
                Global.LogCategoryError(LogCat.NETWORK, "Network: could not parse utf8 response, " + e.Message, null);
                currentrequest.SetError(BatchRequest.Error.ERROR_PROTOCOL);
                return null;
            }

            var responses = rawresponse.Split('\n');

            var hv = new ServerCommand();

            // Only the first line is used, and the decode result is not checked, so a partly
            // filled ServerCommand is still returned; null comes only from a UTF-8 failure.
            decodeResponse(hv, responses[0]);

            return hv;
        }

        private byte[] SmartRequest(BatchRequest request) {
            var smartrequest = "";
            for (var i = 0; i < request.GetCount(); ++i) {
                smartrequest += AppendCommand(request.GetAt(i));

                // Lines are separated by '\n' with no trailing newline, which is why
                // DecodeBigResponse expects as many lines as commands.
                if (i != request.GetCount() - 1)
                    smartrequest += '\n';
            }

            var data = Encoding.UTF8.GetBytes(smartrequest);
            return data;
        }


        private void queueNextRequest() {
            if (currentrequest != null) // currently sending a request, will continue once it is compoete
                return;

            if (requests.Count == 0) // no requests to send
                return;

            // Once sent, the batch is removed from the queue and lives only in currentrequest.
            currentrequest = requests[0];

            var smartrequest = SmartRequest(currentrequest);
            Connection.SendBinary(smartrequest);

            requests.RemoveAt(0);
        }
    }
}
