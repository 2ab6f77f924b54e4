namespace Networking
{
    public class ServerCommand : ClientCommand
    {
        public ServerCommand() : base(null, "server")
        {
        }
    }
}
