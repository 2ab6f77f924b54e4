/*
 * Two event types that protocols raise through the connection owner: ErrorEvent carries a command
 * error code with the server's message, and ResponseEvent carries a ServerCommand decoded from a
 * routing message.
 */
using Networking;

namespace Http
{
    public class ErrorEvent : ConnectionEvent
    {
        public ErrorEvent(ClientCommand.ErrorCodes code, string message)
        {
            ErrorCode = code;
            ErrorMessage = message;
        }

        public ClientCommand.ErrorCodes ErrorCode;
        public string ErrorMessage;
    }

    public class ResponseEvent : ConnectionEvent
    {
        public ServerCommand Response;

        public ResponseEvent(ServerCommand response)
        {
            Response = response;
        }
    }
}
