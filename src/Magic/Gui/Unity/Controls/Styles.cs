using System;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace Magic.Gui.Unity.Controls
{
    /// <summary>
    /// Flash CS5 Style element replica
    ///
    /// Format (Flash example):
    /// @namespace mx "library://ns.adobe.com/flex/mx";
    /// @namespace s "library://ns.adobe.com/flex/spark";
    ///
    /// global
    /// {
    /// 	verticalAlign: middle;
    /// 	textAlign: center;
    /// 	fontFamily: "Verdana";
    /// 	fontSize: 10;
    /// 	color: #000000;
    /// }
    ///</summary>
    public class Styles
    {
        /// <summary>
        /// Class css selector properties
        /// </summary>
        public Dictionary<string, Dictionary<string, string>> ClassStyles = new Dictionary<string, Dictionary<string, string>>();

        /// <summary>
        /// Type css selector properties
        /// </summary>
        public Dictionary<string, Dictionary<string, string>> MxStyles = new Dictionary<string, Dictionary<string, string>>();

        /// <summary>
        /// Global properties
        /// </summary>
        public Dictionary<string, string> GlobalStyles = new Dictionary<string, string>();

        /// <summary>
        /// Constructor from XML chunk
        /// </summary>
        /// <param name="child">XML chunk</param>
        public Styles(XmlNode child)
        {
            this.parse(child.InnerText);
        }

        public Styles(string content)
        {
            this.parse(content);
        }

        /// <summary>
        /// Factory
        /// </summary>
        /// <returns>null | new Styles</returns>
        public static Styles FromNode(XmlNode child)
        {
            // Returns null for a missing node or any other element name.
            return child != null && child.Name == "fx:Style"
                                                ? new Styles(child)
                                                : null;
        }

        /// <summary>
        /// Actual parse work
        /// </summary>
        /// <param name="content">XML chunk as string</param>
        private void parse(string content)
        {
            // Do NOT remove anything that is not in Flash - avoid destroying text strings
            content = Regex.Replace(content, @"(^@[^;]*;|\s)", string.Empty);

            // Whitespace is already stripped, so ".a { x: 1; }" arrives as ".a{x:1;}". The value
            // pattern [^;]+ still captures a last declaration that has no trailing semicolon.
            var classMatches = from Match m in Regex.Matches(content, @"\.(\w+){([^}]*)}") select m.Groups;
            foreach (GroupCollection mGroups in classMatches)
            {
                string selector = mGroups[1].Value;
                string selectorStyle = mGroups[2].Value;
                var styleMatches = from Match m in Regex.Matches(selectorStyle, @"(\w+):([^;]+)") select m.Groups;
                foreach (GroupCollection sGroups in styleMatches)
                {
                    // A selector gets an entry only once a declaration matches, so an empty block
                    // like ".a{}" adds nothing.
                    if (!this.ClassStyles.ContainsKey(selector))
                        this.ClassStyles[selector] = new Dictionary<string, string>();

                    // A repeated property or selector, even across blocks, merges, and the later
                    // value wins.
                    this.ClassStyles[selector][sGroups[1].Value] = sGroups[2].Value;
                }
            }

            var typeMatches = from Match m in Regex.Matches(content, @"(mx\|\w+){([^}]*)}") select m.Groups;
            foreach (GroupCollection mGroups in typeMatches)
            {
                // "mx|Button" is stored under the key "mx:Button".
                string selector = mGroups[1].Value.Replace("mx|", "mx:");
                string selectorStyle = mGroups[2].Value;
                var styleMatches = from Match m in Regex.Matches(selectorStyle, @"(\w+):([^;]+)") select m.Groups;
                foreach (GroupCollection sGroups in styleMatches)
                {
                    if (!this.MxStyles.ContainsKey(selector))
                        this.MxStyles[selector] = new Dictionary<string, string>();

                    this.MxStyles[selector][sGroups[1].Value] = sGroups[2].Value;
                }
            }

            Match globalMatch = Regex.Match(content, @"global\s*{([^}]*)}");
            // A failed match has an empty Value. Any real match contains at least "global{}", so
            // only the first global block is read.
            if (!string.IsNullOrEmpty(globalMatch.Value))
            {
                string globalStyle = globalMatch.Groups[1].Value;
                var styleMatches = from Match m in Regex.Matches(globalStyle, @"(\w+):([^;]+)") select m.Groups;
                foreach (GroupCollection sGroups in styleMatches)
                {
                    // Values are kept raw: "fontFamily: \"Verdana\";" stores the quotes,
                    // "fontSize: 10;" gives "10", and "color: #000000;" gives "#000000".
                    this.GlobalStyles[sGroups[1].Value] = sGroups[2].Value;
                }
            }
        }
    }
}
