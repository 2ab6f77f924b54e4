/*
 * Gathers client commands sent together and answers questions about their combined outcome.
 * Callers Add commands and may record a transport-level error with SetError. GetError, FindFailed
 * or FindFailedIndex then locate the first command whose error code is above ERROR_OK.
 * DispatchEvents hands each command back to its owning state. A command-level failure outranks the
 * stored transport error in GetError, and authorize commands can be detected as the first failure
 * and stripped out.
 */
namespace Networking
{
    using VehiclePhysics;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using UnityEngine;

    public class BatchRequest
    {
        private List<ClientCommand> commands;
        private int errorCode;
        /// <summary>
        /// Cached delegate for IsFailed, created on the first FindFailed call and shared by all
        /// instances.
        /// </summary>
        private static Func<ClientCommand, bool> failedPredicate;

        public BatchRequest()
        {
            this.commands = new List<ClientCommand>();
        }

        public void Add(ClientCommand commands)
        {
            this.commands.Add(commands);
        }

        /// <summary>
        /// Runs in list order. Commands with no owner are passed over, and an owner that is not
        /// active is logged and skipped, so its callback does not run.
        /// </summary>
        public void DispatchEvents()
        {
            foreach (ClientCommand local in this.commands)
            {
                if (local.Owner != null)
                {
                    if (local.Owner.IsActive())
                    {
                        local.Owner.OnCommandCompleted(local);
                    }
                    else
                    {
                        global::App.Core.Global.LogCategoryInfo(LogCat.NETWORK, "BatchRequest.DispatchEventsAndCallbacks: skipping " + local.Owner + ".OnMessage, state is not active", null);
                    }
                }
            }
        }

        public ClientCommand FindByName(string name) => 
            Enumerable.FirstOrDefault<ClientCommand>((IEnumerable<ClientCommand>) this.commands, command => command.GetCommandName() == name);

        public ClientCommand GetAt(int index) => 
            this.commands[index];

        public int GetCount() => 
            this.commands.Count;

        /// <summary>
        /// Any failed command yields ERROR_COMMAND regardless of errorCode. Otherwise the stored
        /// int is cast back, so a batch whose error was never set gives ERROR_NONE (0).
        /// </summary>
        public Error GetError()
        {
            if (this.FindFailedIndex() > -1)
            {
                return Error.ERROR_COMMAND;
            }
            return (Error) this.errorCode;
        }

        public ClientCommand FindFailed()
        {
            List<ClientCommand> commands = this.commands;
            if (failedPredicate == null)
            {
                failedPredicate = new Func<ClientCommand, bool>(BatchRequest.IsFailed);
            }
            return Enumerable.FirstOrDefault<ClientCommand>(commands, failedPredicate);
        }

        public ClientCommand.ErrorCodes GetErrorCode()
        {
            ClientCommand local = this.FindFailed();
            if (local == null)
            {
                return ClientCommand.ErrorCodes.ERROR_OK;
            }
            return local.GetErrorCode();
        }

        /// <summary>
        /// Returns the position of the first command with an error code above ERROR_OK, or -1 for
        /// an empty list or no failures; this is the same test IsFailed applies.
        /// </summary>
        public int FindFailedIndex()
        {
            for (int i = 0; i < this.commands.Count; i++)
            {
                if (this.commands[i].GetErrorCode() > ClientCommand.ErrorCodes.ERROR_OK)
                {
                    return i;
                }
            }
            return -1;
        }

        public string GetErrorMessage()
        {
            ClientCommand local = this.FindFailed();
            if (local == null)
            {
                return string.Empty;
            }
            return local.GetMessage();
        }

        public int IndexOf(ClientCommand command)
        {
            for (int i = 0; i < this.GetCount(); i++)
            {
                if (this.GetAt(i) == command)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// True only when the first failing command is an AuthorizeCommand; a failing authorize
        /// behind another failure does not count.
        /// </summary>
        public bool FirstFailureIsAuthorize()
        {
            int index = this.FindFailedIndex();
            if ((index >= 0) && (this.commands[index] is AuthorizeCommand))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Walks backward so that RemoveAt does not shift entries still to be visited.
        /// </summary>
        public void RemoveAuthorizeCommands()
        {
            for (int i = this.commands.Count - 1; i >= 0; i--)
            {
                if (this.commands[i] is AuthorizeCommand)
                {
                    this.commands.RemoveAt(i);
                }
            }
        }

        public void SetError(int error)
        {
            this.errorCode = error;
        }

        public void SetError(Error error)
        {
            this.errorCode = (int) error;
        }

        /// <summary>
        /// Reports that binary data was not handled, whatever is passed.
        /// </summary>
        public bool TryProcessBinary(byte[] data) => 
            false;

        private static bool IsFailed(ClientCommand command) => 
            (command.GetErrorCode() > ClientCommand.ErrorCodes.ERROR_OK);

        public enum Error
        {
            ERROR_NONE,
            ERROR_CONNECTION,
            ERROR_COMMAND,
            ERROR_PROTOCOL,
            ERROR_STOPPED
        }
    }
}
