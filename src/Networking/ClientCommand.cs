/*
 * Base for one named server request. It collects parameter name/value pairs as strings and later
 * holds the response pairs, plus an error code and a message that are set from outside. Subclasses
 * add parameters in their constructors and implement ParseResponse. After AddResponse has filled
 * the lists, ParseResponse reads values either by position with GetResponseAt or by name with
 * TryGetResponse. Names and values are kept in parallel lists, so an index in one list matches the
 * same index in the other.
 */
namespace Networking
{
    using System;
    using System.Collections.Generic;

    public abstract class ClientCommand
    {
        /// <summary>
        /// Parallel to parameterValues: entry i of each list forms one pair, so the two lists are
        /// always appended together.
        /// </summary>
        private List<string> parameterNames = new List<string>();
        /// <summary>
        /// State that receives OnCommandCompleted from BatchRequest.DispatchEvents; a null owner
        /// means no callback.
        /// </summary>
        public State Owner;
        private string message;
        private ErrorCodes errorCode;
        private List<string> parameterValues = new List<string>();
        private List<string> responseNames = new List<string>();
        private List<string> responseValues = new List<string>();
        private string commandName;

        protected ClientCommand(State state, string command)
        {
            this.commandName = command;
            this.Owner = state;
        }

        /// <summary>
        /// A null name is reported through Fail and nothing is added. A null value silently drops
        /// the parameter, so optional strings can be passed straight through.
        /// </summary>
        public void AddParameter(string name, string value)
        {
            if (name == null)
            {
                global::App.Core.Global.Fail("ClientCommand.AddParameter: name == null");
                return;
            }
            if (value != null)
            {
                this.parameterNames.Add(name);
                this.parameterValues.Add(value);
            }
        }

        /// <summary>
        /// Integers are stored in their ToString form, e.g. 42 becomes "42".
        /// </summary>
        public void AddParameter(string name, int value)
        {
            if (name == null)
            {
                global::App.Core.Global.Fail("ClientCommand.AddParameter: name == null");
            }
            else
            {
                this.parameterNames.Add(name);
                this.parameterValues.Add(value.ToString());
            }
        }

        public void AddParameter(string name, long value)
        {
            if (name == null)
            {
                global::App.Core.Global.Fail("ClientCommand.AddParameter: name == null");
            }
            else
            {
                this.parameterNames.Add(name);
                this.parameterValues.Add(value.ToString());
            }
        }

        /// <summary>
        /// Booleans are sent as "1" or "0", not as true/false.
        /// </summary>
        public void AddParameter(string name, bool value)
        {
            if (name == null)
            {
                global::App.Core.Global.Fail("ClientCommand.AddParameter: name == null");
            }
            else
            {
                this.parameterNames.Add(name);
                this.parameterValues.Add(value ? "1" : "0");
            }
        }

        /// <summary>
        /// The nullable overloads add nothing when the value is empty; otherwise they forward to
        /// the plain overload, which does the null-name check.
        /// </summary>
        public void AddParameter(string name, bool? value)
        {
            if (value.HasValue)
            {
                this.AddParameter(name, value.Value);
            }
        }

        public void AddParameter(string name, long? value)
        {
            if (value.HasValue)
            {
                this.AddParameter(name, value.Value);
            }
        }

        public void AddParameter(string name, int? value)
        {
            if (value.HasValue)
            {
                this.AddParameter(name, value.Value);
            }
        }

        public abstract bool ParseResponse();
        public ErrorCodes GetErrorCode() => 
            this.errorCode;

        public string GetMessage() => 
            this.message;

        public string GetCommandName() => 
            this.commandName;

        public List<string> GetParameterNames() => 
            this.parameterNames;

        public List<string> GetParameterValues() => 
            this.parameterValues;

        /// <summary>
        /// Positional access skips the first two response entries, so index 0 reads the third
        /// stored value. Callers must keep the index below GetResponseCount, because the list
        /// indexer throws beyond it.
        /// </summary>
        public bool GetResponseAt(int index, out string value)
        {
            value = this.responseValues[index + 2];
            return true;
        }

        /// <summary>
        /// Returns false, with value set to 0, when the text is not an integer, following
        /// int.TryParse.
        /// </summary>
        public bool GetResponseAt(int index, out int value) => 
            int.TryParse(this.responseValues[index + 2], out value);

        /// <summary>
        /// Counts only the positional entries after the first two: with five responses added it
        /// returns 3, and with none it returns -2.
        /// </summary>
        public int GetResponseCount() => 
            (this.responseNames.Count - 2);

        /// <summary>
        /// The name lookup searches every response entry, including the first two, and returns the
        /// first match. A missing name yields an empty string and false.
        /// </summary>
        public bool TryGetResponse(string name, out string value)
        {
            int index = this.responseNames.IndexOf(name);
            if (index > -1)
            {
                value = this.responseValues[index];
                return true;
            }
            value = string.Empty;
            return false;
        }

        /// <summary>
        /// A missing name and an unparsable value both give false; in the second case value holds
        /// the 0 that int.TryParse sets.
        /// </summary>
        public bool TryGetResponse(string name, out int value)
        {
            string str;
            if (this.TryGetResponse(name, out str))
            {
                return int.TryParse(str, out value);
            }
            value = 0;
            return false;
        }

        public bool TryGetResponse(string name, out long value)
        {
            string str;
            if (this.TryGetResponse(name, out str))
            {
                return long.TryParse(str, out value);
            }
            value = 0L;
            return false;
        }

        /// <summary>
        /// Returns a new empty list on each call; the list is not linked to the stored responses.
        /// </summary>
        public List<string> CreateResponseList() => 
            new List<string>();

        /// <summary>
        /// True for any code other than ERROR_OK. A fresh command reports no error, since ERROR_OK
        /// is the enum's zero value.
        /// </summary>
        public bool HasError() => 
            (this.errorCode != ErrorCodes.ERROR_OK);

        public void SetErrorCode(ErrorCodes code)
        {
            this.errorCode = code;
        }

        public void SetMessage(string text)
        {
            this.message = text;
        }

        /// <summary>
        /// The Assert flags a null name, but either null is still stored as an empty string, so the
        /// two lists stay the same length.
        /// </summary>
        public void AddResponse(string str, string str2)
        {
            global::App.Core.Global.Assert(str != null);
            this.responseNames.Add(str ?? string.Empty);
            this.responseValues.Add(str2 ?? string.Empty);
        }

        /// <summary>
        /// BatchRequest treats every value above ERROR_OK as a failed command, so the order of
        /// these numbers matters only relative to zero.
        /// </summary>
        public enum ErrorCodes
        {
            ERROR_OK = 0,
            ERROR_NOTAUTHORIZED = 1,
            ERROR_NEWSESSIONID = 2,
            ERROR_INVALIDVERSION = 3,
            ERROR_AUTHORIZEFAILED = 4,
            ERROR_WRONGPASSWORD = 5,
            ERROR_ILLEGALTIMESTAMP = 6,
            ERROR_WRONGARGUMENTS = 7,
            ERROR_INTERNALERROR = 8,
            ERROR_EXTERNALERROR = 9,
            ERROR_MULTIPLEACCESS = 10,
            ERROR_SEASONOVER = 11,
            ERROR_INVALIDEDITION = 12,
            ERROR_INVALIDCREDIT = 13,
            ERROR_NOTOURNAMENT = 14,
            ERROR_WRONGCOMMAND = 15,
            ERROR_WRONGPACKETHASH = 16,
            ERROR_REG_NICK = 17,
            ERROR_REG_PASSWORD = 18,
            ERROR_REG_EMAIL = 19,
            ERROR_REG_FIRSTNAME = 20,
            ERROR_REG_LASTNAME = 21,
            ERROR_REG_BIRTHDAY = 22,
            ERROR_REG_COUNTRY = 23,
            ERROR_REG_STREET = 24,
            ERROR_REG_STREETNO = 25,
            ERROR_REG_PLACE = 26,
            ERROR_REG_ZIP = 27,
            ERROR_REG_SECQUESTION = 28,
            ERROR_REG_SECANSWER = 29,
            ERROR_REG_PHONE = 30,
            ERROR_TRACKNOTPAID = 31,
            ERROR_TOURNAMENTOVER = 32,
            ERROR_TOURNAMENTNOTSTARTED = 33,
            ERROR_NOTQUALIFIED = 34,
            ERROR_REG_NICKNAMEEXISTS = 35,
            ERROR_REG_EMAILINUSE = 36,
            ERROR_EXTERNALERRORMESSAGE = 37,
            ERROR_INVALIDLANGUAGE = 38,
            ERROR_LANGUAGENOTSUPPORTED = 39,
            ERROR_PATTERN_TOO_SHORT = 40,
            ERROR_CUSTOMTRACK_CHANGED = 41,
            ERROR_INVALID_VALIDATION_CLIENT = 42,
            ERROR_PRIVATETOURNAMENT_NOTSTARTED = 43,
            ERROR_PRIVATETOURNAMENT_OVER = 44,
            ERROR_PRIVATETOURNAMENT_ILLEGAL = 45,
            ERROR_QUALIFIER_NOTFOUND = 46,
            ERROR_NICK_TAKEN = 47,
            ERROR_NICK_SSO = 48,
            ERROR_PRIVATETOURNAMENT_DELETED = 49,
            ERROR_DB = 50,
            ERROR_REQUESTLINEFORMAT = 51,
            ERROR_UNKNOWNCOMMAND = 52,
            ERROR_NOTLOGGEDIN = 53,
            ERROR_PLAYERNOTFOUND = 54,
            ERROR_INVALID_STATE = 55,
            ERROR_LOGIN_DEVELOPERMODE = 56,
            ERROR_NO_GROUP = 80,
            ERROR_QUALIFIER_NOTSTARTED = 81,
            ERROR_START_TIME_OVER = 82,
            ERROR_GROUP_EXISTS = 83,
            ERROR_INVALID_GROUP_ACTION = 84,
            ERROR_M_INVALIDEDITION = 151,
            ERROR_M_INVALIDLANGUAGE = 152,
            ERROR_M_LANGUAGENOTSUPPORTED = 153,
            ERROR_M_NICK_TAKEN = 154,
            ERROR_M_REG_NICKNAMEEXISTS = 300,
            ERROR_M_REG_NICK = 301,
            ERROR_M_REG_PASSWORD = 302,
            ERROR_M_REG_EMAIL = 303,
            ERROR_M_REG_FIRSTNAME = 304,
            ERROR_M_REG_LASTNAME = 305,
            ERROR_M_REG_BIRTHDAY = 306,
            ERROR_M_REG_COUNTRY = 307,
            ERROR_M_REG_FAILED = 308,
            ERROR_M_REG_ZIPCODE = 309,
            ERROR_DUEL_NOT_AVAILABLE = 900,
            ERROR_DUEL_MAX_CHALLENGES = 901,
            ERROR_DUEL_MULTIPLE_ACCEPT = 902,
            ERROR_GET_MULTI_GHOST = 1700
        }
    }
}
