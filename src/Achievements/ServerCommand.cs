/*
 * Keeps a static registry of named request handlers: each constructor registers the new instance
 * under its name, and Dispatch looks that name up and runs the instance's Execute override.
 */
namespace Achievements
{
    using System.Collections.Generic;

    public class ServerCommand
    {
        private static Dictionary<string, ServerCommand> registeredCommands = new Dictionary<string, ServerCommand>();
        protected string commandName;

        public ServerCommand(string name)
        {
            this.commandName = name;
            // Dictionary.Add throws for a name already registered, so a second instance with the
            // same name cannot be created until the first calls Unregister.
            registeredCommands.Add(name, this);
        }

        public static bool Dispatch(string name, List<string> arguments, out List<string> results)
        {
            if (registeredCommands.ContainsKey(name))
            {
                return registeredCommands[name].Execute(arguments, out results);
            }
            // An unknown name fails with empty results.
            results = new List<string>();
            return false;
        }

        protected virtual bool Execute(List<string> arguments, out List<string> results)
        {
            results = new List<string>();
            return true;
        }

        public void Unregister()
        {
            if (registeredCommands.ContainsKey(this.commandName))
            {
                registeredCommands.Remove(this.commandName);
            }
        }
    }
}
