/*
 * Builds the "authorize" request from client, account and session details and, once a reply has
 * arrived, reads positional response values into the public fields. The constructor queues
 * parameters through the base class's AddParameter overloads. ParseResponse then fills
 * IsNewAccount, ServerToken, SessionId, ServerTimestamp and an optional decoded Payload.
 */
namespace Networking
{
    using System;
    using System.Text;

    public class AuthorizeCommand : ClientCommand
    {
        public string ServerToken;
        public bool IsNewAccount;
        public int ServerTimestamp;
        public string Payload;
        public string SessionId;

        public AuthorizeCommand(string edition, string language, string nickname, string password, string versionHash, int sessionId, int timestamp, string userName, string facebookId) : base(null, "authorize")
        {
            this.AddParameter("clientedition", edition);
            this.AddParameter("language", language);
            this.AddParameter("nickname", nickname);
            this.AddParameter("fbid", facebookId);
            this.AddParameter("password", password);
            this.AddParameter("versionhash", versionHash);
            this.AddParameter("sessionid", sessionId);
            this.AddParameter("timestamp", timestamp);
            this.AddParameter("installationid", global::App.Core.Global.LoadOrCreateInstallationId());
            // Hardware info and device hash are sent only with a zero session id; any other id
            // leaves them out.
            if (sessionId == 0)
            {
                this.AddParameter("hardwareinfo", global::App.Core.Global.GetServiceHub().GetHardwareInfo());
                this.AddParameter("devicehash", global::App.Core.Global.GetServiceHub().GetDeviceHash());
            }
            this.AddParameter("username", userName);
        }

        public override bool ParseResponse()
        {
            if (this.HasError())
            {
                return false;
            }
            // No field is set unless at least four positional values exist; with fewer, the fields
            // keep their prior values and true is still returned. A zero or unparsable first value
            // makes IsNewAccount false.
            if (this.GetResponseCount() > 3)
            {
                int num;
                this.GetResponseAt(0, out num);
                this.IsNewAccount = num != 0;
                this.GetResponseAt(1, out this.ServerToken);
                this.GetResponseAt(2, out this.SessionId);
                this.GetResponseAt(3, out this.ServerTimestamp);
            }
            // The fifth value arrives as Base64, and Payload is overwritten with its UTF-8 text.
            if (this.GetResponseCount() > 4)
            {
                this.GetResponseAt(4, out this.Payload);
                byte[] bytes = Convert.FromBase64String(this.Payload);
                this.Payload = Encoding.UTF8.GetString(bytes);
            }
            return true;
        }
    }
}
