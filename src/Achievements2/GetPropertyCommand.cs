using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using App.Core;
using UnityEngine;

namespace Achievements2
{
	/// <summary>
	/// Gets properties from the server
	/// </summary>
	public class GetPropertyCommand : Networking.ClientCommand
	{
        /// <summary>
        /// Initializes a new instance of the <see cref="Achievements2.GetPropertyCommand"/> class.
        /// </summary>
        public GetPropertyCommand() : base(null, "getproperty")
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Achievements2.GetPropertyCommand"/> class.
        /// </summary>
		public GetPropertyCommand(Property key) : base(null, "getproperty")
		{
			// Sends the server-side name of the property, as produced by GetCommandName.
			this.AddParameter("name", GetPropertyCommand.GetCommandName(key));
        }
        
        /// <summary>
        /// Command key, value pair properties returned from the server
        /// </summary>
        public Dictionary<Property, string> Properties = new Dictionary<Property, string>();

        #region logic - start
        public override bool ParseResponse()
        {
            // Cleared first, so the result holds only the properties from this response.
            this.Properties.Clear();

            if (!this.HasError())
            {
                for (int s = 0; s < this.GetResponseCount(); s++)
                {
                    string str;
                    this.GetResponseAt(s, out str);
                    if (!string.IsNullOrEmpty(str))
                    {
                        // each property comes as (name,base64value)
                        Property key = Property.APPEARANCE;
                        // Group 1 is the word-character name. Group 2 is everything up to the
                        // first ')', so a value must not contain ')'.
                        Match m = Regex.Match(str, @"\((\w+),([^\)]+)\)");
                        if (m.Success && 
                            !string.IsNullOrEmpty(m.Groups[1].Value) && 
                            !string.IsNullOrEmpty(m.Groups[2].Value) && 
                            m.Groups[2].Value != "null" &&
                            Global.TryParseEnumIgnoreCase<Property>(m.Groups[1].Value, ref key, true))
                        {
                            // A value that is not valid base64 is logged and skipped; the other
                            // properties still parse. A repeated name overwrites the earlier
                            // value.
                            try
                            {
                                this.Properties[key] = System.Text.Encoding.UTF8.GetString(System.Convert.FromBase64String(m.Groups[2].Value));
                            }
                            catch (System.Exception)
                            {
                                Global.LogError(key + ": got invalid property from the server", null);
                            }
                        }
                    }
                }

                return true;
            }

            return false;
        }
        #endregion logic - end
        
        #region functions - start
        /// <summary>
        /// Converts a property to a string to send to the server.
        /// </summary>
        /// <param name="key">The property to convert</param>
        /// <returns>The name of the property for the server</returns>
        public static string GetCommandName(Property key)
        {
            // The server names are lowercase except Tracklist, which keeps its capital T.
            switch (key)
            {
                case Property.APPEARANCE: return key.ToString().ToLower();
                case Property.CONTROLS: return key.ToString().ToLower();
                case Property.TRACKLIST: return "Tracklist";
                default:
                    {
                        // An unmapped property is reported through Global.Fail, and its lowercase
                        // name is still returned.
                        Global.Fail("CommandGetProperty: command name for property " + key + " is missing");
                        return key.ToString().ToLower() ;
                    }
            }
        }
        #endregion functions - end
    }
}
