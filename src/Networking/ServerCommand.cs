/*
 * A "server" request with no parameters; parsing succeeds exactly when no error code is set.
 */
namespace Networking
{
    public class ServerCommand : ClientCommand
    {
        public ServerCommand() : base(null, "server")
        {
        }

        public override bool ParseResponse() => 
            !this.HasError();
    }
}
