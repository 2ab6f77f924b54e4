/*
 * Builds a control tree from an MXML-style XML document. LoadGui finds the document in the bundle
 * folders and loads its styles into the shared static m_style. It then creates a Canvas root from
 * the mx:Application element and recursively turns each child node into a control through the
 * factory list, dropping children whose load conditions don't match. While m_style is set, the
 * TryGet* readers resolve a missing attribute through the element's style class, its element name
 * and then global rules. Style sheets named by a source attribute are parsed once and cached by
 * path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using App.Configuration;
using App.Core;
using Magic.Gui.Unity.Controls;
using UnityEngine;
using Canvas = Magic.Gui.Unity.Controls.Canvas;
using Grid = Magic.Gui.Unity.Controls.Grid;
using Component = UnityEngine.Component;
using String = System.String;

namespace Magic.Gui.Unity.Reader
{
    /// <summary>
    /// Gui loading and parsing. Uses XML as data source.
    /// </summary>
    public static class GuiReader
    {
        /// <summary>
        /// Styles of the document currently being built. LoadGui sets it before any control is
        /// created and sets it back to null once the tree is complete, so style fallback in
        /// TryGetAttribute and ReadStyleValue applies only during a load.
        /// </summary>
        private static Styles m_style;

        /// <summary>
        /// Parsed style sheets keyed by their source path after extension substitution. This class
        /// only adds entries, so each sheet is read and parsed once per process.
        /// </summary>
        private static readonly Dictionary<String, Styles> ms_stylesBySource = new Dictionary<String, Styles>();

        /// <summary>
        /// Control factories tried in order for every child node. AddChildren uses the first
        /// non-null result, so an earlier factory wins when two accept the same node.
        /// RegisterControlFactory puts new factories in front of these.
        /// </summary>
        private static readonly List<Func<State, XmlNode, Control>> m_creators = new List<Func<State, XmlNode, Control>>
        {
            Label.Create,
            Canvas.Create,
            Grid.Create,
            GridRow.Create,
            GridItem.Create,
            Image.Create,
            ImageSequence.Create,
            Button.Create,
            CheckBox.Create,
            Slider.Create,
            TextInput.Create,
            RadioButton.Create,
            Text.Create,
        };

        /// <summary>
        /// Raised inside LoadGui for a malformed document and caught there, which turns the failure
        /// into a logged null result.
        /// </summary>
        private class GuiReaderException : DecalException
        {
            // constructor
            public GuiReaderException(string message) : base(message)
            {
            }
        }

        /// <summary>
        /// Looks up one attribute in the named class style of the document being loaded. The output
        /// is an empty string when no load is active or the class is unknown. If the class exists
        /// but lacks the attribute, Dictionary.TryGetValue writes null instead.
        /// </summary>
        public static void ReadStyleValue(string stylename, string attribute, out string style)
        {
            style = String.Empty;

            Dictionary<String, String> rules;

            if (m_style != null && m_style.ClassStyles.TryGetValue(stylename, out rules))
            {
                rules.TryGetValue(attribute, out style);
            }
        }
        
        /// <summary>
        /// Builds the control tree for docName, optionally filtered by conditions. Bundle folders
        /// are tried in order and the first folder that yields a document is used. A missing
        /// document moves on to the next folder, but a structural error logs and returns null at
        /// once. Null is also returned when no folder has the document.
        /// </summary>
        public static Control LoadGui(State state, string docName, List<string> conditions = null)
        {
            var resourceMappers = State.Get<ResourceMapper>().GetBundleFolders();
            foreach (var locationPostfix in resourceMappers)
            {
                try
                {
                    // The document name passes through StringTable, with docName itself as the
                    // fallback text, before the lookup.
                    var doc = LoadDocument(locationPostfix, StringTable.TranslateWithFallback(docName, docName));

                    if(doc == null)
                        continue;

                    var ns = new XmlNamespaceManager(doc.NameTable);

                    // Maps the mx prefix so the XPath query below can match the namespaced root
                    // element; the URI must equal the one declared in the document.
                    ns.AddNamespace("mx", "library://ns.adobe.com/flex/mx");

                    var appNode = doc.SelectSingleNode("mx:Application", ns) as XmlElement;

                    if (appNode == null)
                        throw new GuiReaderException("mx:Application missing");

                    // Writes docName into the root element's id attribute, so the root control
                    // created from it sees that id like any declared one.
                    appNode.SetAttribute("id", docName);

                    // A referenced style sheet takes precedence; inline styles are gathered from
                    // the whole tree only when no fx:Style source is found. If both yield null,
                    // attributes resolve from the elements alone.
                    m_style = LoadStyles(state, appNode) ?? ParseStyles(appNode);

                    // The root bypasses the factory list and is always created as a Canvas.
                    var root = Canvas.Create(state, appNode);

                    if (root == null)
                        throw new GuiReaderException("failed to create root control");

                    Global.LogCategoryInfo(LogCat.GUI, "Create " + root);

                    // Children are built while m_style is set, so their factories see this
                    // document's styles.
                    AddChildren(root, appNode, conditions);

                    // Cleared so attribute reads after this load don't fall back to this
                    // document's styles.
                    m_style = null;

                    root.SetId(docName);

                    return root;
                }
                catch (GuiReaderException e)
                {
                    Global.LogCategoryErrorWithException(LogCat.GUI, "GuiReader.LoadGuiSource: loading of '" + docName + "' failed: ", e);

                    return null;
                }
            }

            Global.LogCategoryError(LogCat.GUI, "GuiReader.LoadGuiSource: failed to load document '" + docName + "'");

            return null;
        }

        /// <summary>
        /// Tries to read float content of a attribute. If its not sucessfull will return fallback value
        /// and returns false. If it matches true is returnend.
        /// </summary>
        public static bool TryGetFloat(XmlNode element, string attributeName, out float value, float fallback)
        {
            string strval;
            // Empty or missing attributes fall through to styles or fail, since TryGetAttribute
            // skips empty values. Parsing uses the invariant culture, so "1.5" reads as 1.5 on any
            // system locale, while "12px" throws FormatException and yields the fallback with
            // false.
            if (TryGetAttribute(element, attributeName, out strval, string.Empty))
            {
                try
                {
                    value = Convert.ToSingle(strval, System.Globalization.CultureInfo.InvariantCulture);
                    return true;
                }
                catch (FormatException)
                {
                }
                catch (OverflowException)
                {
                }
            }
            value = fallback;
            return false;
        }

        /// <summary>
        /// Tries to read int content of a attribute. If its not sucessfull will return fallback value
        /// and returns false. If it matches true is returnend.
        /// </summary>
        public static bool TryGetInt(XmlNode element, string attributeName, out int value, int fallback)
        {
            string strval;
            if (TryGetAttribute(element, attributeName, out strval, string.Empty))
            {
                try
                {
                    // Unlike the float readers, this uses the current culture. "1.5" raises
                    // FormatException and "3000000000" raises OverflowException, and both give the
                    // fallback.
                    value = Convert.ToInt32(strval);
                    return true;
                }
                catch (FormatException)
                {
                }
                catch (OverflowException)
                {
                }
            }
            value = fallback;
            return false;
        }

        /// <summary>
        /// Same as TryGetFloat, but the fallback, and so the output on failure, may be null.
        /// </summary>
        public static bool TryGetNullableFloat(XmlNode element, string attributeName, out float? value, float? fallback)
        {
            string strval;
            if (TryGetAttribute(element, attributeName, out strval, string.Empty))
            {
                try
                {
                    value = Convert.ToSingle(strval, System.Globalization.CultureInfo.InvariantCulture);
                    return true;
                }
                catch (FormatException)
                {
                }
                catch (OverflowException)
                {
                }
            }
            value = fallback;
            return false;
        }

        public static bool TryGetPercent(XmlNode element, string attributeName, out float? value, out bool hasPercent, float? fallback)
        {
            string strval;
            if (TryGetAttribute(element, attributeName, out strval, string.Empty))
            {
                try
                {
                    // A trailing percent sign is recorded, then all trailing '%' characters are
                    // stripped before parsing. "50%" gives 50 with hasPercent true, and "0.5"
                    // gives 0.5 with hasPercent false. On failure hasPercent is reset to false
                    // below.
                    hasPercent = strval.EndsWith("%");
                    value = Convert.ToSingle(strval.TrimEnd('%'), System.Globalization.CultureInfo.InvariantCulture);
                    return true;
                }
                catch (FormatException)
                {
                }
                catch (OverflowException)
                {
                }
            }

            hasPercent = false;
            value = fallback;
            return false;
        }

        public static bool TryGetBool(XmlNode element, string attributeName, out bool value, bool fallback)
        {
            string strval;
            if (TryGetAttribute(element, attributeName, out strval, string.Empty))
            {
                try
                {
                    // Convert.ToBoolean accepts "true" or "false" in any letter case; "1" or "yes"
                    // throw FormatException and return the fallback.
                    value = Convert.ToBoolean(strval);
                    return true;
                }
                catch (FormatException)
                {
                }
            }
            value = fallback;
            return false;
        }

        /// <summary>
        /// Resolves an attribute in four steps, stopping at the first non-empty value: the
        /// element's own attribute, the class style named by its styleName, the style for its
        /// element name, then the global rule. For &lt;mx:Label styleName="title"/&gt; reading
        /// "color", that is the attribute, then ClassStyles["title"]["color"], then
        /// MxStyles["mx:Label"]["color"], then GlobalStyles["color"]. The style steps are skipped
        /// when no document is loading; otherwise the fallback is returned with false.
        /// </summary>
        public static bool TryGetAttribute(XmlNode element, string attributeName, out String value, String fallback)
        {
            // search in attributs list of node
            if (null != element.Attributes)
            {
                // Matches the qualified name exactly, prefix included. Attributes is null for
                // non-element nodes such as text or comments, which the check above covers.
                var attr = element.Attributes.Cast<XmlAttribute>().FirstOrDefault(v => v.Name == attributeName);

                if (null != attr && !String.IsNullOrEmpty(attr.InnerText))
                {
                    value = attr.InnerText;
                    return true;
                }
            }

            if (null != m_style)
            {
                // search in class definition for current node
                if (null != element.Attributes)
                {
                    var style = element.Attributes.Cast<XmlAttribute>().FirstOrDefault(v => v.Name == "styleName");

                    if (style != null && !String.IsNullOrEmpty(style.InnerText))
                    {
                        Dictionary<String, String> rules;
                        String rule;

                        if (m_style.ClassStyles.TryGetValue(style.InnerText, out rules))
                        {
                            if (rules.TryGetValue(attributeName, out rule))
                            {
                                if (!String.IsNullOrEmpty(rule))
                                {
                                    value = rule;
                                    return true;
                                }
                            }
                        }
                    }
                }

                // search in node type definition for current node
                {
                    Dictionary<String, String> rules;
                    String rule;

                    if (m_style.MxStyles.TryGetValue(element.Name, out rules))
                    {
                        if (rules.TryGetValue(attributeName, out rule))
                        {
                            if (!String.IsNullOrEmpty(rule))
                            {
                                value = rule;
                                return true;
                            }
                        }
                    }
                }

                {
                    String rule;

                    // search in identifier for each global rule entry
                    if (m_style.GlobalStyles.TryGetValue(attributeName, out rule))
                    {
                        if (!String.IsNullOrEmpty(rule))
                        {
                            value = rule;
                            return true;
                        }
                    }
                }
            }

            // take over the fallback value
            value = fallback;
            return false;
        }

        /// <summary>
        /// Adds a factory ahead of all existing ones, so it can take over elements a built-in
        /// factory would otherwise create. A delegate equal to one already in the list is ignored,
        /// so registering twice does not duplicate it.
        /// </summary>
        public static void RegisterControlFactory(Func<State, XmlNode, Control> creator)
        {
            if (!m_creators.Any(v => v == creator))
            {
                m_creators.Insert(0, creator);
            }
        }

        public static void UnregisterControlFactory(Func<State, XmlNode, Control> creator)
        {
            // Removes the first equal delegate, including a built-in one; an unknown delegate is a
            // no-op.
            m_creators.Remove(creator);
        }

        /// <summary>
        /// Walks every child node of node, including text and comment nodes. Each node a factory
        /// accepts becomes a control that is attached to parent, and the walk then recurses into
        /// that child's own nodes. A child dropped by the condition check is skipped together with
        /// its entire subtree.
        /// </summary>
        private static void AddChildren(Control parent, XmlNode node, List<string> conditions)
        {
            foreach (XmlNode childNode in node)
            {
                Control child = null;
                var index = 0;
                // Stops at the first factory that returns a control; a node that no factory
                // accepts leaves child null.
                while (child == null && index < m_creators.Count)
                {
                    child = m_creators[index++](parent.GetState(), childNode);
                }

                if (child != null)
                {
                    child.RegisterTooltipStyle();
                    
                    // if the control has conditions, check if any of the conditions defined in the xml matches conditions in the conditions list
                    if (conditions != null && child.LoadConditions != null)
                    {
                        // Filtering applies only when both the caller's conditions and the
                        // control's LoadConditions exist, and then at least one entry must be
                        // equal. With conditions ["mobile"], LoadConditions ["mobile","tablet"]
                        // keeps the child, while ["desktop"] or an empty list drops it.
                        var conditionMatch = child.LoadConditions.Where(stateRequirement => conditions.Any(condition =>
                        {
                            return condition.Equals(stateRequirement);
                        })).FirstOrDefault();

                        if (string.IsNullOrEmpty(conditionMatch))
                        {
                            Global.LogCategoryMessage(LogCat.GUI, "condition doesnt match for: " + child.GetId());
                            continue;
                        }
                    }

                    Global.LogCategoryInfo(LogCat.GUI, "Create " + child);

                    // Attached before recursing, so grandchildren are added to a control that
                    // already has its parent.
                    parent.AddChild(child);

                    AddChildren(child, childNode, conditions);
                }
                else
                {
                    // Comment nodes are skipped silently; any other unhandled node, such as #text,
                    // is logged.
                    if(childNode.Name != "#comment")
                        Global.LogCategoryInfo(LogCat.GUI, "GuiReader.AddChildren: unsupported element ('" + childNode.Name + "') detected ");
                }
            }
        }

        /// <summary>
        /// Returns the raw text of a resource by trying each bundle folder. In the editor the file
        /// under Assets for the first folder is read and returned directly. Otherwise it tries the
        /// bundle asset folder/docName, then folder/dependency/docName for each configured
        /// dependency. Returns null when nothing is found.
        /// </summary>
        private static string ReadSource(State state, string docName)
        {
            string source = null;


            var resourceMappers = State.Get<ResourceMapper>().GetBundleFolders();
            var depObj = AppConfig2.GetSection<XmlAppSectionDependencies>();

            for (int i = 0; String.IsNullOrEmpty(source) && i < resourceMappers.Length; i++)
            {
                if (Application.isEditor)
                {
                    source = Global.ReadText("Assets/" + resourceMappers[i] + "/" + docName);
                    return source;
                }

                var mFile = AssetBundleManager.LoadAssetForOwner(state, resourceMappers[i] + "/" + docName) as TextAsset;
                if (mFile != null)
                {
                    source = mFile.text;
                    return source;
                }

                foreach (var dependency in depObj.Dependencies)
                {
                    mFile = AssetBundleManager.LoadAssetForOwner(state, resourceMappers[i] + "/" + dependency + "/" + docName) as TextAsset;

                    if (mFile != null)
                    {
                        source = mFile.text;
                        return source;
                    }
                }
            }

            return source;
        }

        /// <summary>
        /// Finds and parses a GUI document within one bundle folder, looking in the folder first
        /// and then in each dependency subfolder. The editor reads .mxml files from disk under
        /// Assets, and a player build loads .xml text assets from bundles. Returns null when none
        /// is found.
        /// </summary>
        private static XmlDocument LoadDocument(string locationPostfix, string docName)
        {
            var depObj = AppConfig2.GetSection<XmlAppSectionDependencies>();


            if(Application.isEditor)
            {
                XmlDocument doc = LoadXmlFile("Assets/" + locationPostfix + "/" + docName + ".mxml");

                if (doc == null)
                {
                    foreach (var dependency in depObj.Dependencies)
                    {
                        doc = LoadXmlFile("Assets/" + locationPostfix + "/" + dependency + "/" + docName +".mxml");

                        if (null != doc)
                            break;
                    }
                }

                return doc;
            }

            var mFile = AssetBundleManager.LoadAssetForOwner(null, locationPostfix + "/" + docName + ".xml") as TextAsset;
            if (mFile != null)
            {
                var doc = new XmlDocument();
                // With no XmlResolver, external DTDs and entities referenced by the document are
                // not fetched.
                doc.XmlResolver = null;
                doc.Load(new StringReader(mFile.text));

                // The parsed XmlDocument no longer needs the text asset, so it is released right
                // away.
                Resources.UnloadAsset(mFile);

                return doc;
            }


            foreach (var dependency in depObj.Dependencies)
            {
                mFile = AssetBundleManager.LoadAssetForOwner(null, locationPostfix + "/" + dependency + "/" + docName + ".xml") as TextAsset;

                if (mFile != null)
                {
                    var doc = new XmlDocument();
                    doc.XmlResolver = null;
                    doc.Load(new StringReader(mFile.text));

                    Resources.UnloadAsset(mFile);

                    return doc;
                }
            }
            return null;
        }

        /// <summary>
        /// Any failure, whether a missing file or malformed XML, becomes null, so the caller goes
        /// on to the dependency folders. FileShare.ReadWrite lets the file be read while another
        /// process has it open for writing.
        /// </summary>
        private static XmlDocument LoadXmlFile(string fileName)
        {
            try
            {
                var doc = new XmlDocument();
                doc.XmlResolver = null;

                doc.Load(new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite));

                return doc;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Searches the tree depth-first for the first fx:Style element with a non-empty source and
        /// returns its parsed, cached Styles, or null if there is none. Because FirstOrDefault is
        /// lazy, later subtrees are not visited once a match is found.
        /// </summary>
        private static Styles LoadStyles(State state,XmlNode node)
        {
            if (null != node)
            {
                if (null != node && node.Name == "fx:Style")
                {
                    string src;

                    if (TryGetAttribute(node, "source", out src, null) && !String.IsNullOrEmpty(src))
                    {
                        // substitute file extension
                        if (!Application.isEditor)
                        {
                            // Outside the editor the last ".css" is replaced, so "styles/main.css"
                            // becomes "styles/main.xml"; the editor keeps the .css path.
                            var index = src.LastIndexOf(".css");
                            if (index >= 0)
                            {
                                src = src.Substring(0, index);
                                src += ".xml";
                            }
                        }

                        Styles value;
                        if (!ms_stylesBySource.TryGetValue(src, out value))
                        {
                            // load and parse style definition
                            var content = ReadSource(state, src);
                            // A later fx:Style with the same resulting path reuses this Styles
                            // object without reading the source again.
                            ms_stylesBySource.Add(src, value = new Styles(content));
                        }
                        return value;
                    }
                }

                return node.Cast<XmlNode>().Select(v => LoadStyles(state, v)).FirstOrDefault(v => null != v);
            }

            return null;
        }

        /// <summary>
        /// Collects inline styles from element and all its descendants. The node's own Styles wins,
        /// and when it has none the first descendant result becomes the base and is modified in
        /// place. Class and element-name rules from later results are added only for keys not yet
        /// present, so the first definition in document order wins. Global rules are taken as a
        /// whole from the first result that has any.
        /// </summary>
        private static Styles ParseStyles(XmlNode element)
        {
            var result = Styles.FromNode(element);

            // recursively evaluate all childs
            var styles = element.Cast<XmlNode>().Select(v => ParseStyles(v)).Where(v => null != v);
            foreach (var entry in styles)
            {
                if (null == result)
                {
                    result = entry;
                    continue;
                }

                foreach (var item in entry.ClassStyles)
                {
                    if (result.ClassStyles.ContainsKey(item.Key) == false)
                    {
                        result.ClassStyles[item.Key] = item.Value;
                    }
                }


                foreach (var item in entry.MxStyles)
                {
                    if (result.MxStyles.ContainsKey(item.Key) == false)
                    {
                        result.MxStyles[item.Key] = item.Value;
                    }
                }

                if (result.GlobalStyles.Count == 0)
                {
                    result.GlobalStyles = entry.GlobalStyles;
                }
            }

            return result;
        }
    }
}
