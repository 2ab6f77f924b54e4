/*
 * Sends an "uploadprofile" request carrying a name and the data bytes encoded as Base64, and
 * treats any reply without an error code as success.
 */
namespace Networking
{
    using System;

    public class UploadProfileCommand : ClientCommand
    {
        public UploadProfileCommand(State state, string name, byte[] data) : base(state, "uploadprofile")
        {
            this.AddParameter("name", name);
            this.AddParameter("data", Convert.ToBase64String(data));
        }

        public override bool ParseResponse()
        {
            if (this.HasError())
            {
                return false;
            }
            return true;
        }
    }
}
