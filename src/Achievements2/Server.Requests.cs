/*
 * Builds client commands that send achievements, game results, friend and group actions, location,
 * property and registration data. Each constructor passes a command name and a State (null for
 * some) to the base, then attaches named parameters. Every class overrides ParseResponse. Most of
 * them only report whether the base saw an error, while GameResultRequest and SetFriendRequest
 * also read positional reply values into public fields. SetPrivateTournamentBestTimeRequest reuses
 * GameResultRequest through its protected constructor and AddGameData, so both send the same game
 * statistics and parse the same reply.
 */
using System;

namespace Achievements2
{
    /// <summary>
    /// Sends the earned achievements with their counts, plus a hash computed over the credit and
    /// the encoded list.
    /// </summary>
    public class SendAchievementsRequest : Networking.ClientCommand
    {
        /// <summary>
        /// Encodes each pair as "(id,count)" and joins the pairs with commas. For example, {5:2,
        /// 7:1} becomes "(5,2),(7,1)", in the dictionary's enumeration order. An empty dictionary
        /// gives an empty string, which is still sent and hashed.
        /// </summary>
        public SendAchievementsRequest(int credit, System.Collections.Generic.Dictionary<int, int> achievementsWithCount)
            : base(null, "sendachievements")
        {
            base.AddParameter("credit", credit);

            string achievementsString = string.Empty;
            foreach (int achievementID in achievementsWithCount.Keys)
            {
                int count;
                // The key comes from the same dictionary, so this lookup succeeds and every pair
                // is written.
                if (achievementsWithCount.TryGetValue(achievementID, out count))
                {
                    // The comma is added only before the second and later pairs, so the string has
                    // no leading or trailing comma.
                    if (achievementsString.Length > 0)
                    {
                        achievementsString += ",";
                    }

                    achievementsString += "(" + achievementID + "," + count + ")";
                }
            }

            base.AddParameter("achievements", achievementsString);
            // The hash covers exactly the credit and string sent above, so the string must not
            // change after this point.
            base.AddParameter("ahash", global::App.Configuration.HashUtil.ComputeHash(credit, achievementsString));
        }

        public override bool ParseResponse()
        {
            if (!base.HasError())
            {
                return true;
            }

            return false;
        }
    }

    /// <summary>
    /// Sends one game's statistics. The reply supplies a title, tags, an optional comment,
    /// checkpoints and splits, which fill the public fields.
    /// </summary>
    public class GameResultRequest : Networking.ClientCommand
    {
        public System.Collections.Generic.List<string> Tags = new System.Collections.Generic.List<string>();
        public System.Collections.Generic.List<int> Splits = new System.Collections.Generic.List<int>();
        public System.Collections.Generic.List<int> Checkpoints = new System.Collections.Generic.List<int>();
        public string Comment;
        public string Title;

        public GameResultRequest(State state, GameResultRequest.GameResultData properties)
            : base(state, "sendgame")
        {
            this.AddGameData(properties);
        }

        /// <summary>
        /// Lets subclasses send the same game parameters under a different command name.
        /// </summary>
        protected GameResultRequest(State state, string commandName, GameResultRequest.GameResultData properties)
            : base(state, commandName)
        {
            this.AddGameData(properties);
        }

        /// <summary>
        /// The reply layout is positional: value 0 is the title, value 1 is the tag count, then
        /// come that many tags. After the tags come the comment, the checkpoints and the splits,
        /// each read only while values remain. For example, 6 values with 2 tags put the tags at 2
        /// and 3, the comment at 4, the checkpoints at 5, and there are no splits. The lists are
        /// appended to and never cleared.
        /// </summary>
        public override bool ParseResponse()
        {
            if (!base.HasError())
            {
                int responseCount = base.GetResponseCount();
                // With one value or none, the method returns false even though the base reported
                // no error.
                if (responseCount > 1)
                {
                    base.TryGetResponse("0", out this.Title);
                    int tagCount;
                    base.TryGetResponse("1", out tagCount);
                    int index = 2;
                    for (int i = 0; i < tagCount; i++)
                    {
                        string tag;
                        base.GetResponseAt(index++, out tag);
                        // An empty tag still uses up its slot in the reply, but it is not added to
                        // Tags.
                        if (tag.Length > 0)
                        {
                            this.Tags.Add(tag);
                        }
                    }
                    if (index < responseCount)
                    {
                        string comment;
                        base.GetResponseAt(index++, out comment);
                        if (comment.Length > 0)
                        {
                            this.Comment = comment;
                        }
                    }
                    if (index < responseCount)
                    {
                        string checkpoints;
                        base.GetResponseAt(index++, out checkpoints);
                        if (checkpoints.Length > 1)
                        {
                            // Drops the first and last character, so "(10,20,30)" becomes
                            // "10,20,30" and then the entries 10, 20 and 30. Any entry that fails
                            // to parse falls back to the -1 passed here.
                            checkpoints = checkpoints.Substring(1, checkpoints.Length - 2);
                            string[] values = checkpoints.Split(new char[]
                            {
                                ','
                            });
                            foreach (string value in values)
                            {
                                this.Checkpoints.Add(global::App.Core.Global.ParseIntOrDefault(value, -1, 10));
                            }
                        }
                    }
                    if (index < responseCount)
                    {
                        string splits;
                        // Splits is the last field, so index is not advanced after reading it.
                        base.GetResponseAt(index, out splits);
                        if (splits.Length > 1)
                        {
                            splits = splits.Substring(1, splits.Length - 2);
                            string[] values = splits.Split(new char[]
                            {
                                ','
                            });
                            foreach (string value in values)
                            {
                                this.Splits.Add(global::App.Core.Global.ParseIntOrDefault(value, -1, 10));
                            }
                        }
                    }
                    // Returns true once at least two values exist, even if the later fields are
                    // missing.
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Maps each GameResultData field to one fixed parameter name. For example, FpsSumSquares
        /// goes to "fps_sum2" and PhysCount to "phys_count".
        /// </summary>
        protected void AddGameData(GameResultRequest.GameResultData properties)
        {
            base.AddParameter("credit", properties.Credit);
            base.AddParameter("data", properties.Data);
            base.AddParameter("time", properties.Time);
            base.AddParameter("fuel", properties.Fuel);
            base.AddParameter("efficiency", properties.Efficiency);
            base.AddParameter("fps_sum", properties.FpsSum);
            base.AddParameter("fps_sum2", properties.FpsSumSquares);
            base.AddParameter("fps_count", properties.FpsCount);
            base.AddParameter("phys_sum", properties.PhysSum);
            base.AddParameter("phys_sum2", properties.PhysSumSquares);
            base.AddParameter("phys_count", properties.PhysCount);
        }

        /// <summary>
        /// A value type that is copied into the call. Unset fields go out as 0, and Data goes out
        /// as null.
        /// </summary>
        public struct GameResultData
        {
            public int Credit;

            public string Data;

            public int Efficiency;

            public int FpsCount;

            public int FpsSum;

            public int FpsSumSquares;

            public int Fuel;

            public int PhysCount;

            public int PhysSum;

            public int PhysSumSquares;

            public int Time;
        }
    }

    public class SetCheckedGameRequest : Networking.ClientCommand
    {
        /// <summary>
        /// This overload sends trackId under the name "tournamentid"; the other overload sends
        /// track, weather and race class instead.
        /// </summary>
        public SetCheckedGameRequest(State state, int trackId, string nick, int level, string comment, int credit)
            : base(state, "setcheckedgame")
        {
            base.AddParameter("tournamentid", trackId);
            base.AddParameter("nick", nick);
            base.AddParameter("level", level);
            base.AddParameter("comment", comment);
            base.AddParameter("credit", credit);
        }

        public SetCheckedGameRequest(State state, int trackId, int weatherId, string nick, int level, string comment, int credit, Magic.Game.Common.User.GameMode raceClass = Magic.Game.Common.User.GameMode.DEFAULT)
            : base(state, "setcheckedgame")
        {
            base.AddParameter("track", trackId);
            base.AddParameter("weather", weatherId);
            base.AddParameter("nick", nick);
            base.AddParameter("level", level);
            base.AddParameter("comment", comment);
            base.AddParameter("credit", credit);
            // The race class is sent as the integer value of the enum member.
            base.AddParameter("raceclass", (int)raceClass);
        }

        public override bool ParseResponse()
        {
            return !base.HasError();
        }
    }

    /// <summary>
    /// Active keeps the status that was requested, and Result holds what the reply says.
    /// </summary>
    public class SetFriendRequest : Networking.ClientCommand
    {
        public bool Active;
        public bool Result;

        public SetFriendRequest(State state, string nick, bool status)
            : base(state, "setfriend")
        {
            this.Active = status;
            base.AddParameter("nick", nick);
            base.AddParameter("active", status ? 1 : 0);
        }

        /// <summary>
        /// Reads the tokens of the first reply value one at a time. Each non-empty token overwrites
        /// Result, so the last token wins: "1" gives true and anything else gives false. An empty
        /// token fails the parse. With no reply values, the method returns true and Result stays
        /// false.
        /// </summary>
        public override bool ParseResponse()
        {
            if (!base.HasError())
            {
                int responseCount = base.GetResponseCount();
                if (responseCount > 0)
                {
                    string response;
                    base.GetResponseAt(0, out response);
                    App.Configuration.ValueReader reader = new App.Configuration.ValueReader(ref response);
                    while (reader.HasMore())
                    {
                        string text = reader.NextToken();
                        if (!string.IsNullOrEmpty(text))
                        {
                            this.Result = (text.Equals("1") ? true : false);
                        }
                        else
                        {
                            return false;
                        }
                    }
                }
                return true;
            }
            return false;
        }
    }

    public class SetGroupPlayerRequest : Networking.ClientCommand
    {
        public SetGroupPlayerRequest(State state, SetGroupPlayerRequest.GroupAction action, int groupId, string nick)
            : base(state, "setgroupplayer")
        {
            // The action is sent as its lowercase name. None, or any value that is not listed,
            // sends a null value.
            base.AddParameter("action", this.GetActionName(action));
            base.AddParameter("groupid", groupId);
            base.AddParameter("nick", nick);
        }

        public override bool ParseResponse()
        {
            return !base.HasError();
        }

        private string GetActionName(SetGroupPlayerRequest.GroupAction action)
        {
            switch (action)
            {
                case SetGroupPlayerRequest.GroupAction.Invite:
                    return "invite";

                case SetGroupPlayerRequest.GroupAction.Accept:
                    return "accept";

                case SetGroupPlayerRequest.GroupAction.Decline:
                    return "decline";

                case SetGroupPlayerRequest.GroupAction.Cancel:
                    return "cancel";

                case SetGroupPlayerRequest.GroupAction.Remove:
                    return "remove";

                case SetGroupPlayerRequest.GroupAction.Immediate:
                    return "immediate";

                default:
                    return null;
            }
        }

        /// <summary>
        /// None is -1, so the members after it count from 0: Invite is 0, Accept is 1, and so on up
        /// to Immediate, which is 5.
        /// </summary>
        public enum GroupAction
        {
            None = -1,

            Invite,

            Accept,

            Decline,

            Cancel,

            Remove,

            Immediate
        }
    }

    public class SetLocationRequest : Networking.ClientCommand
    {
        /// <summary>
        /// Sent without a State. The only parameter is the location id.
        /// </summary>
        public SetLocationRequest(int locationId)
            : base(null, "setlocation")
        {
            base.AddParameter("locationid", locationId);
        }

        public override bool ParseResponse()
        {
            return !base.HasError();
        }
    }

    /// <summary>
    /// Sends the game data and reads the reply exactly as GameResultRequest does. The tournament id
    /// is added after the game parameters.
    /// </summary>
    public class SetPrivateTournamentBestTimeRequest : GameResultRequest
    {
        public SetPrivateTournamentBestTimeRequest(State state, GameResultRequest.GameResultData properties, int privateTournamentId)
            : base(state, "setprivatetournamentbesttime", properties)
        {
            base.AddParameter("privatetournamentid", privateTournamentId);
        }
    }

    public class SetPropertyRequest : Networking.ClientCommand
    {
        public SetPropertyRequest(Property property, string value)
            : base(null, "setproperty")
        {
            // The property is sent by the name that GetPropertyCommand gives it.
            base.AddParameter("name", GetPropertyCommand.GetCommandName(property));
            // The value is sent as UTF-8 bytes encoded in Base64, so "ab" goes out as "YWI=". A
            // null value throws when it is converted to bytes.
            base.AddParameter("value", Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(value)));
        }

        public override bool ParseResponse()
        {
            return !base.HasError();
        }

        /// <summary>The property's name and its value as sent.</summary>
        public System.Collections.Generic.List<string> GetKeyValue()
        {
            return GetParameterValues();
        }
    }

    public class SetRegisterDataRequest : Networking.ClientCommand
    {
        /// <summary>
        /// Sends every registration field as its own parameter. The birthday goes out in the form
        /// FormatBirthday produces, and IsMale goes out as a bool.
        /// </summary>
        public SetRegisterDataRequest(State state, RegistrationData registerData)
            : base(state, "setregisterdata")
        {
            base.AddParameter("pass", registerData.Password);
            base.AddParameter("email", registerData.Email);
            base.AddParameter("firstname", registerData.FirstName);
            base.AddParameter("lastname", registerData.LastName);
            base.AddParameter("birthday", registerData.FormatBirthday());
            base.AddParameter("fk_country", registerData.Country);
            base.AddParameter("street", registerData.Street);
            base.AddParameter("streetnumber", registerData.StreetNumber);
            base.AddParameter("place", registerData.Place);
            base.AddParameter("zipcode", registerData.ZipCode);
            base.AddParameter("male", registerData.IsMale);
            base.AddParameter("optional_fields", registerData.OptionalFields);
            base.AddParameter("location", registerData.Location);
            base.AddParameter("language", registerData.Language);
            base.AddParameter("infomode", registerData.InfoMode);
        }

        public override bool ParseResponse()
        {
            return !base.HasError();
        }
    }
}
