/*
 * Builds the "login" request with credentials, client details, device information and physics
 * version, and on success reads named response values. Only Message, ShowAgb, Nickname and XmppId
 * are kept; the other lookups go into locals.
 */
namespace Networking
{
    public class LoginCommand : ClientCommand
    {
        public string Message;
        public string Nickname;
        public string ShowAgb;
        public int XmppId;

        public LoginCommand(string edition, string language, string nick, string password, string versionHash, bool developer, int physicsVersion) : base(null, "login")
        {
            // The -1 holds only until ParseResponse runs without an error; after that, a missing
            // or unparsable "xmppid" entry sets XmppId to 0.
            this.XmppId = -1;
            this.AddParameter("nick", nick);
            this.AddParameter("password", password);
            // The bool overload sends developer as "1" or "0".
            this.AddParameter("developer", developer);
            this.AddParameter("versionhash", versionHash);
            this.AddParameter("language", language);
            this.AddParameter("edition", edition);
            this.AddParameter("installationid", global::App.Core.Global.LoadOrCreateInstallationId());
            this.AddParameter("hardwareinfo", global::App.Core.Global.GetServiceHub().GetHardwareInfo());
            this.AddParameter("devicehash", global::App.Core.Global.GetServiceHub().GetDeviceHash());
            this.AddParameter("physicsversion", physicsVersion);
        }

        public override bool ParseResponse()
        {
            if (!this.HasError())
            {
                string str2;
                int num;
                int num2;
                string str5;
                // A missing string entry leaves its field as an empty string, not null.
                this.TryGetResponse("message", out this.Message);
                this.TryGetResponse("message2", out str2);
                this.TryGetResponse("showagb", out this.ShowAgb);
                this.TryGetResponse("nickname", out this.Nickname);
                this.TryGetResponse("xmppid", out this.XmppId);
                this.TryGetResponse("balance_ap", out num);
                this.TryGetResponse("balance_credits", out num2);
                this.TryGetResponse("myrank", out str5);
                return true;
            }
            return false;
        }
    }
}
