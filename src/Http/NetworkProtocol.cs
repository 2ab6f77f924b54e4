/*
 * Holds what every protocol shares: the server URL and port, the Connection it drives, the login
 * flag and a ProtocolState. It also registers itself with the StateConnectionManager singleton
 * while it is being constructed, so the manager's Update loop starts pumping it at once.
 * Subclasses supply connecting, queuing, pumping and response handling through the abstract
 * methods. SendCommand wraps one command in a one-item BatchRequest and hands it to the subclass's
 * Enqueue. Escape and Unescape turn the reserved characters of the key=value&key=value;… wire text
 * into backslash-plus-decimal sequences and back.
 */
using Networking;

// ***************************************************************
// class ProtocolBase

// all protocols need to be derived from this base class
// it provides a generic interface for connecting / sending an receiving messages

namespace Http
{
    public abstract class ProtocolBase
    {
        public string SessionToken;
        public string AuthKey;

        public bool IsFlagged;

        protected Connection Connection;
        protected bool ShouldAuthorize;
        protected ProtocolState ConnectionStatus;

        private string m_url;
        private int m_port;

        protected ProtocolBase(Connection connection, string url, int port)
        {
            SetUrl(url);
            SetPort(port);
            this.Connection = connection;
            this.ShouldAuthorize = true;
            this.ConnectionStatus = ProtocolState.IDLE;
            // Runs inside the base constructor, before any subclass constructor body, so the
            // manager already holds this instance while derived fields are still unset.
            StateConnectionManager.GetInstance().Register(this);
        } // ProtocolBase();

        public string GetUrl()
        {
            return m_url;
        }

        private void SetUrl(string url)
        {
            m_url = url;
        }

        public int GetPort()
        {
            return m_port;
        }

        private void SetPort(int port)
        {
            m_port = port;
        }

        /// <summary>
        /// Reads the ConnectionStatus field directly, whereas CanRetry goes through the overridable
        /// GetState; in a subclass that overrides GetState the two can disagree.
        /// </summary>
        public bool IsRetryable()
        {
            return ConnectionStatus == ProtocolState.RETRYABLE;
        }


        public abstract void Connect();
        public abstract void Close();
        public abstract void ProcessResponse(byte[] buffer);
        public abstract void Open(bool login);
        public abstract void Retry();
        public abstract void Enqueue(BatchRequest request);
        public abstract void Update();

        public string Unescape(string str)
        {
            // Reverses Escape, with "\92" replaced last so an escaped backslash cannot start a new
            // sequence: a literal "\61" was escaped to "\9261", which contains no "\61", and only
            // the final step restores "\61".
            return str
                .Replace("\\61", "=")
                .Replace("\\38", "&")
                .Replace("\\10", "\n")
                .Replace("\\59", ";")
                .Replace("\\92", "\\");
        } // Unescape()

        public string Escape(string str)
        {
            // The backslash is escaped first; otherwise the backslashes added by the later
            // replacements would be escaped again, for example "=" would end up as "\9261" instead
            // of "\61". Example: "a=b" becomes "a\61b".
            return str
                .Replace("\\", "\\92")
                .Replace("=", "\\61")
                .Replace("&", "\\38")
                .Replace("\n", "\\10")
                .Replace(";", "\\59");
        } // Escape()

        public Connection GetConnection()
        {
            return Connection;
        }

        // ------------------------
        // state accessors

        public virtual ProtocolState GetState()
        {
            return ConnectionStatus;
        } // GetState()

        /// <summary>
        /// This and the two helpers below go through the virtual GetState, so in DirectProtocol and
        /// MmxProtocol they reflect the Connection's state rather than ConnectionStatus.
        /// </summary>
        public bool IsConnected()
        {
            return GetState() == ProtocolState.CONNECTED;
        } // IsConnected()

        public bool IsConnecting()
        {
            return GetState() == ProtocolState.CONNECTING;
        } // IsConnecting()

        public bool CanRetry()
        {
            return GetState() == ProtocolState.RETRYABLE;
        } // CanRetry()

        public void SendCommand(ClientCommand command)
        {
            // Nothing is sent here; the subclass's Enqueue decides when the batch goes out
            // (GhostServerProtocol waits for a CONNECTED Update, MmxProtocol sends at once if no
            // batch is pending).
            var req = new BatchRequest();
            req.Add(command);
            Enqueue(req);
        } // SendCommand()
    }

    public abstract class CommandBase : ClientCommand
    {
        protected CommandBase(State handler, string commandName)
            : base(handler, commandName)
        {
        }
    }
}
