/*
 * Builds an "fbauth" request in one of two forms. The first form sends requeststate=1 with the app
 * id, the Facebook id and an optional nickname; the follow-up form sends only a state string.
 * ParseResponse succeeds only with no error and at least one positional value beyond the first two
 * response entries. It does not fill AppId, StateToken or FacebookId.
 */
namespace Networking
{
    public class FacebookAuthCommand : ClientCommand
    {
        public string AppId;
        public string StateToken;
        public string FacebookId;

        public FacebookAuthCommand(State state, string appId, string fbId, string nickName = null) : base(state, "fbauth")
        {
            this.AddParameter("requeststate", 1);
            this.AddParameter("appid", appId);
            this.AddParameter("fbid", fbId);
            if (nickName != null)
            {
                this.AddParameter("nickname", nickName);
            }
        }

        public FacebookAuthCommand(State state, string stateStr) : base(state, "fbauth")
        {
            this.AddParameter("state", stateStr);
        }

        public override bool ParseResponse()
        {
            if (!this.HasError())
            {
                int num = this.GetResponseCount();
                if (num > 0)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
