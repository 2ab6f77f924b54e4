using System;
using System.Collections.Generic;
using System.Text;
using System.Xml.Serialization;
using UnityEngine;

using App.Core;
using Magic.Game.Common.Profile;
using ProtoBuf;

namespace Magic.Game.Common.Profile
{
    /// <summary>
    /// store one player's profile
    /// </summary>
    [ProtoContract]
    [XmlType("Profile")]
    public class XmlProfile
    {
        #region fields

        /// <summary>
        /// the player
        /// </summary>
        [ProtoMember(2)]
        public XmlPlayer Player;

        /// <summary>
        /// the controls configuration key/value pairs
        /// </summary>
        [ProtoMember(1)]
        public XmlDictionary<string> Controls = new XmlDictionary<string>();

        /// <summary>
        /// the single settings
        /// </summary>
        private XmlDictionary<string> settings = new XmlDictionary<string>();

        /// <summary>
        /// the tracklist, containing all decks
        /// </summary>
        [ProtoMember(4)]
        public TrackListClass TrackList = new TrackListClass();

        #endregion


        #region constructor

        /// <summary>
        /// constructor
        /// </summary>
        public XmlProfile()
        {
        }

        /// <summary>
        /// constructor
        /// </summary>
        public XmlProfile(string nickname, string encodedPwd)
        {
            Player = new XmlPlayer()
            {
                Nickname = nickname,
                Password = encodedPwd
            };
        }

        /// <summary>
        /// constructor
        /// </summary>
        public XmlProfile(string nickname, string socialId, SocialNetworkType socialNetworkType)
        {
            Player = new XmlPlayer()
            {
                Nickname = nickname,
                SocialId = socialId,
                SocialNetworkType = (int)socialNetworkType
            };
        }

        #endregion

        /// <summary>
        /// Gets whether this is the default profile or not.
        /// </summary>
        [XmlIgnore] 
        public bool IsDefaultProfile
        {
            get
            {
                // Requires Player to be set.
                return Player.Nickname == "DefaultUser";
            }
        }

        /// <summary>
        /// the single settings
        /// </summary>
        [ProtoMember(3)]
        public XmlDictionary<string> Settings
        {
            set
            {
                // caching to keep obsolete values, that the client app does not know yet
                string ptStartsLeft = null;
                // The old value overwrites any PtStartsLeft in the new dictionary, so assigning
                // Settings never changes it; only writes through the indexer do.
                if (settings != null)
                {
                    settings.TryGetValue("PtStartsLeft", out ptStartsLeft);
                }

                settings = value;

                // merging new client settings with cache
                if (!string.IsNullOrEmpty(ptStartsLeft))
                {
                    settings["PtStartsLeft"] = ptStartsLeft;
                }
            }

            get
            {
                return settings;
            }
        }

        #region methods

        /// <summary>
        /// converts a color string e.g. '0.5-1-0.01' into a color object, e.g. UnityEngine.Color(0.5, 1, 0)
        /// </summary>
        /// <param name="colorString">the color string</param>
        /// <returns>the converted color</returns>
        public static Color ColorFromString(string colorString)
        {
            // A string without '-' is rejected, so a single value never parses. Components must
            // not be negative, because '-' is also the separator.
            if (string.IsNullOrEmpty(colorString) || !colorString.Contains("-"))
            {
                Global.LogError("ColorFromString: Error - corrupt colorString: '" + colorString + "'", null);
                return Color.white;
            }

            string[] c = colorString.Split(new char[] { '-' });
            List<float> rgbValues = new List<float>();
            // Missing or unparsable parts become 1, parts after the third are ignored, and alpha
            // is always 1. For example, "0.5-x" gives (0.5, 1, 1).
            for (int i = 0; i < 3; ++i)
            {
                bool isValueOk = false;
                if (c.Length > i)
                {
                    float val;
                    // Parses with the current culture, the same culture ColorToString formats
                    // with.
                    isValueOk = float.TryParse(c[i], out val);
                    if (isValueOk)
                    {
                        rgbValues.Add(val);
                    }
                }
                if (!isValueOk)
                {
                    rgbValues.Add(1.0f);
                }
            }

            Color retval = new Color(rgbValues[0], rgbValues[1], rgbValues[2], 1.0f);
            return retval;
        }

        /// <summary>
        /// converts a color object into a color string e.g. 0.5-1-0 into a color object, e.g. UnityEngine.Color(0.5, 1, 0)
        /// </summary>
        /// <param name="c">the color object</param>
        /// <returns>the color string</returns>
        public static string ColorToString(Color c)
        {
            // Formats with the current culture's number format.
            return c.r + "-" + c.g + "-" + c.b;
        }

        /// <summary>
        /// Gets private tournament restrictions for the given tournament, if serialized restrictions are available.
        /// </summary>
        /// <param name="privateTournamentId">id of the tournament to obtain restrictions for</param>
        /// <returns>restrictions for the given tournament, or null if not available</returns>
        public PtRestrictions GetRestrictions(int privateTournamentId)
        {
            PtRestrictions result = null;
            Dictionary<int, PtRestrictions> restrictions = LoadRestrictions();
            if (restrictions.ContainsKey(privateTournamentId))
            {
                result = restrictions[privateTournamentId];
            }
            return result;
        }

        /// <summary>
        /// checks if restrictions without limitation are available
        /// </summary>
        /// <param name="ptId">Id of the tournament</param>
        /// <returns>true if no data or no data for the given tournament are available</returns>
        public bool HasPtRestrictions(int ptId)
        {
            Dictionary<int, PtRestrictions> restrictions = LoadRestrictions();
            // True only when a restriction is stored for ptId.
            return restrictions.ContainsKey(ptId);
        }

        /// <summary>
        /// Loads private tournament restrictions from settings.
        /// If serialized values are not available, empty restrictions are returned.
        /// </summary>
        /// <returns>dictionary with tournament Ids as keys for all available restrictions</returns>
        public Dictionary<int, PtRestrictions> LoadRestrictions()
        {
            Dictionary<int, PtRestrictions> result = new Dictionary<int, PtRestrictions>();

            string serializedStarts = null;
            Settings.TryGetValue("PtStartsLeft", out serializedStarts);
            if (!string.IsNullOrEmpty(serializedStarts))
            {
                // Stored as Base64 of UTF-8 "id,starts;id,starts", as written by
                // SavePtRestrictions. Invalid Base64 throws FormatException.
                byte[] base64RemainingStarts = Convert.FromBase64String(serializedStarts);
                string data = System.Text.Encoding.UTF8.GetString(base64RemainingStarts);
                string[] idvalues = data.Split(new char[] { ';' });
                if (idvalues != null)
                {
                    foreach (var entry in idvalues)
                    {
                        // An entry needs at least an id, a comma and a count, so three characters.
                        if (entry.Length > 2)
                        {
                            string[] idvalue = entry.Split(new char[] { ',' });
                            // Entries without exactly two fields are skipped. A duplicate id
                            // throws ArgumentException from Add.
                            if (idvalue.Length == 2)
                            {
                                PtRestrictions denyData = new PtRestrictions
                                {
                                    PtId = Convert.ToInt32(idvalue[0]),
                                    NumStartsLeft = Convert.ToInt32(idvalue[1])
                                };
                                result.Add(denyData.PtId, denyData);
                            }
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Saves the given collection of private tournament restrictions.
        /// </summary>
        /// <param name="restrictions">restrictions to save</param>
        public void SavePtRestrictions(IEnumerable<PtRestrictions> restrictions)
        {
            StringBuilder data = new StringBuilder();
            bool first = true;
            foreach (PtRestrictions s in restrictions)
            {
                if (first)
                    first = false;
                else
                    data.Append(";");

                data.Append(s.ToString());
            }
            // For example, {PtId 5, 2 left} and {PtId 9, 0 left} are stored as Base64 of
            // "5,2;9,0".
            string base64Data = System.Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(data.ToString()));
            Settings["PtStartsLeft"] = base64Data;
            // Marks the settings as not saved online before the local save.
            Settings.OnlineSaved = false;

            ProfileManager pm = State.Get<ProfileManager>();
            pm.SaveConfig();
        }

        /// <summary>
        /// Checks if starting the private tournament with the given id is allowed.
        /// </summary>
        /// <param name="privateTournamentId">id of the tournament</param>
        /// <returns>How many times the player can still sign up for the PT, 1 if no restrictions are saved for the tournament</returns>
        public int StartsLeft(int privateTournamentId)
        {
            // Tournaments without a stored restriction allow one start.
            int result = 1;

            Dictionary<int, PtRestrictions> restrictions = LoadRestrictions();
            if (restrictions.ContainsKey(privateTournamentId))
            {
                PtRestrictions restr = restrictions[privateTournamentId];
                result = restr == null ? 1 : restr.NumStartsLeft;
            }
            return result;
        }

        /// <summary>
        /// Updates the number PT restriction for the given tournament, assuming that the tournament was just started.
        /// </summary>
        /// <param name="tournamentId"></param>
        public void UpdatePtRestrictions(int tournamentId)
        {
            Dictionary<int, PtRestrictions> restrictions = LoadRestrictions();
            if (restrictions.ContainsKey(tournamentId))
            {
                PtRestrictions restr = restrictions[tournamentId];
                // Not clamped, so from 0 it becomes -1. Tournaments without a stored restriction
                // are not written, so StartsLeft keeps returning 1 for them.
                --restr.NumStartsLeft;
                SavePtRestrictions(restrictions.Values);
            }
        }

        #endregion

        #region nested type

        /// <summary>
        /// Private tournament restriction info.
        /// Server contains real data.
        /// </summary>
        public class PtRestrictions
        {
            /// <summary>
            /// Gets or sets how often the player can still start the tournament.</summary>
            public int NumStartsLeft { get; set; }

            /// <summary>
            /// Gets or sets the Id of the tournament.
            /// </summary>
            public int PtId { get; set; }

            public override string ToString()
            {
                // This "id,starts" form is what LoadRestrictions splits on ','. Changing it breaks
                // reading saved data.
                return string.Format("{0},{1}", PtId, NumStartsLeft);
            }
        }

        #endregion
    }

    [XmlType("Profiles")]
    [ProtoContract(Name = "e")]
    public class XmlProfiles : XmlSection
    {

        [ProtoMember(1)]
        [XmlAttribute]
        public int CurrentProfile;

        [ProtoMember(2)]
        public List<XmlProfile> ProfilList;
    }
}
