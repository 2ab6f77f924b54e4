/*
 * Converts objects to and from XML with XmlSerializer. It uses types in its own assembly whose
 * names start with "Xml", and XML names taken from their XmlType attribute or else from the class
 * name. Initialize builds name lookups in both directions and collects XmlDynamicType-marked types
 * as extra serializer types. The static members reach that state through the instance registered
 * with ServiceLocator. In the editor, name lookups rescan the assembly instead of using the cached
 * maps. Loading parses text into an XmlDocument, removes elements whose xsi:type is unknown, picks
 * the root type from the root element name and deserializes. Saving writes CRLF-terminated XML to
 * a file or a string.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.Serialization;
using App.Core;
using AppConfig;

/// <summary>
/// Initialize adds each type carrying this marker to dynamicTypes, which every serializer built
/// here receives as extra types.
/// </summary>
public class XmlDynamicTypeAttribute : Attribute
{
}

public class XmlTools
{
	/// <summary>
	/// Filled once by Initialize and shared by every serializer built in GetSaver and
	/// CreateSerializer.
	/// </summary>
	private Type[] dynamicTypes;
	private readonly Dictionary<Type, XmlSerializer> savers = new Dictionary<Type, XmlSerializer>();  // .NET builds a serializer with extra types anew on each call
	/// <summary>
	/// Holds serializers for verbatim loads only, keyed by root type, with logging handlers already
	/// attached.
	/// </summary>
	private readonly Dictionary<Type, XmlSerializer> loaders = new Dictionary<Type, XmlSerializer>();
	private Dictionary<Type, string> xmlNamesByType;
	/// <summary>
	/// Initialize fills this by indexer, so if two types share an XML name, the one enumerated last
	/// wins.
	/// </summary>
	private Dictionary<string, Type> typesByXmlName;

	public XmlTools()
	{
		Initialize();
	}

	/// <summary>
	/// The instance is looked up through ServiceLocator on every access, so the static members fail
	/// if no XmlTools is registered.
	/// </summary>
	private static XmlTools Instance
	{
		get { return ServiceLocator.GetInstance().Get<XmlTools>(); }
	}

	/// <summary>
	/// This clones by serializing and deserializing. An empty string from a failed save becomes
	/// null, and loading with a null root type takes the type from the root element.
	/// </summary>
	public static TType Clone<TType>(TType obj) where TType : XmlSection
	{
		string xml = SaveXml((object)obj);
		return string.IsNullOrEmpty(xml) ? null : LoadXmlFromString(xml, null, true, null) as TType;
	}

	/// <summary>
	/// Example: XmlLod carries [XmlType("XmlLod")], so it maps to "XmlLod". A type outside the
	/// scanned set falls back to its class name.
	/// </summary>
	public static string GetXmlTypeName(Type t)
	{
		if (UnityEngine.Application.isEditor)
		{
			return GetXmlName(t);
		}
		string xmlName;
		if (Instance.xmlNamesByType.TryGetValue(t, out xmlName))
		{
			return xmlName;
		}
		return t.Name;
	}

	public static IEnumerable<string> GetXmlTypeNames()
	{
		if (UnityEngine.Application.isEditor)
		{
			return GetXmlTypes().Select(t => GetXmlName(t));
		}
		return Instance.typesByXmlName.Keys;
	}

	public static TType LoadXml<TType>(string fileName, bool logErrors = true) where TType : class
	{
		// logErrors is passed as the verbatim flag, so it also controls logging and serializer
		// choice inside the load.
		object loaded = LoadXml(fileName, typeof(TType), logErrors);
		if (loaded == null)
		{
			return null;
		}
		TType result = loaded as TType;
		if (result == null && logErrors)
		{
			Global.LogError("LoadXml(" + fileName + "): could not cast to " + typeof(TType).Name, null);
		}
		return result;
	}

	public static object LoadXml(string fileName, Type rootType = null, bool verbatim = true)
	{
		// A null result from ReadText returns null without an extra log entry here.
		string data = Global.ReadText(fileName);
		if (data == null)
		{
			return null;
		}
		object result = LoadXmlFromString(data, rootType, verbatim, "file " + fileName);
		if (result == null && verbatim)
		{
			Global.LogError("LoadXml(" + fileName + "): loading failed", null);
		}
		return result;
	}

	public static object LoadXml(XmlNode rootNode, Type rootType = null, bool verbatim = true, string metaInfo = null)
	{
		double startTime = Global.RealtimeSeconds();
		string typeName = null;
		try
		{
			List<XmlNode> skippedNodes = new List<XmlNode>();
			foreach (XmlNode node in rootNode.SelectNodes("//*"))
			{
				XmlAttribute typeAttribute = node.Attributes["xsi:type"];
				if (typeAttribute != null)
				{
					typeName = typeAttribute.Value;
					Type nodeType = FindXmlType(typeName);
					// A node without a parent cannot be removed, so it is left for the serializer.
					if (nodeType == null && node.ParentNode != null)
					{
						if (verbatim)
						{
							Global.LogWarning("LoadXml: skipping xsi:type '" + typeName + "'", null);
						}
						skippedNodes.Add(node);
					}
				}
			}
			foreach (XmlNode skipped in skippedNodes)
			{
				skipped.ParentNode.RemoveChild(skipped);
			}
			using (XmlReader reader = new XmlNodeReader(rootNode))
			{
				reader.MoveToContent();
				// typeName is shared with the finally block, which logs the last xsi:type seen or
				// the root element name.
				typeName = reader.Name;
				// A supplied rootType is kept only when its XML name equals the root element.
				// Example: passing XmlLodScene for a document rooted at <XmlLod> switches rootType
				// to XmlLod.
				if (rootType == null || !GetXmlTypeName(rootType).Equals(typeName))
				{
					rootType = FindXmlType(typeName);
					if (rootType == null)
					{
						if (verbatim)
						{
							Global.LogError("8" + typeName + "' is unknown", null);
						}
						return null;
					}
				}
				XmlSerializer serializer = CreateSerializer(rootType, verbatim, metaInfo);
				return serializer.Deserialize(reader);
			}
		}
		catch (Exception ex)
		{
			if (verbatim)
			{
				if (metaInfo != null)
				{
					// XmlSerializer usually wraps the real cause in InnerException, so that
					// exception is logged when present.
					Global.LogErrorWithException(metaInfo + ", LoadXmlFromString failed", ex.InnerException ?? ex, null);
				}
				else
				{
					Global.LogErrorWithException("LoadXmlFromString failed", ex.InnerException ?? ex, null);
				}
			}
			return null;
		}
		finally
		{
			// This runs on every exit path, including early returns and exceptions.
			double elapsed = Global.RealtimeSeconds() - startTime;
			Global.LogCategoryInfo(LogCat.PERFORMANCE, elapsed.ToString("0.00") + "s LoadXmlFromString(" + typeName + ")", null);
		}
	}

	public static object LoadXmlFromString(string data, Type rootType = null, bool verbatim = true, string metaInfo = null)
	{
		XmlDocument document = new XmlDocument();
		// With no resolver, external references in the data are not fetched.
		document.XmlResolver = null;
		try
		{
			document.Load(new StringReader(data));
		}
		catch (XmlException ex)
		{
			// A parse failure is only logged. The document, possibly empty, is still passed to
			// LoadXml.
			if (verbatim)
			{
				Global.LogErrorWithException("LoadXmlFromString: loading XmlDocument failed", ex, null);
			}
		}
		return LoadXml(document, rootType, verbatim, metaInfo);
	}

	public static void SaveXml(string fileName, object obj)
	{
		double startTime = Global.RealtimeSeconds();
		try
		{
			// The false argument means an existing file is overwritten rather than appended to.
			using (TextWriter writer = new StreamWriter(fileName, false))
			{
				writer.NewLine = "\r\n";
				// The serializer is chosen by the runtime type, so derived objects are written as
				// their own type.
				XmlSerializer serializer = GetSaver(obj.GetType());
				serializer.Serialize(writer, obj);
			}
		}
		catch (Exception ex)
		{
			Global.LogErrorWithException("Failed to save " + fileName, ex.InnerException ?? ex, null);
		}
		finally
		{
			double elapsed = Global.RealtimeSeconds() - startTime;
			Global.LogCategoryInfo(LogCat.PERFORMANCE, elapsed.ToString("0.00") + "s SaveXml(" + fileName + ")", null);
		}
	}

	public static string SaveXml(object obj)
	{
		double startTime = Global.RealtimeSeconds();
		try
		{
			try
			{
				using (StringWriter writer = new StringWriter())
				{
					writer.NewLine = "\r\n";
					XmlSerializer serializer = GetSaver(obj.GetType());
					serializer.Serialize(writer, obj);
					return writer.ToString();
				}
			}
			catch (Exception ex)
			{
				Global.LogErrorWithException("Failed to save " + obj.GetType().Name, ex.InnerException ?? ex, null);
				// Clone relies on this empty string to detect a failed save.
				return string.Empty;
			}
		}
		finally
		{
			double elapsed = Global.RealtimeSeconds() - startTime;
			Global.LogCategoryInfo(LogCat.PERFORMANCE, elapsed.ToString("0.00") + "s SaveXml(" + obj.GetType().Name + ")", null);
		}
	}

	/// <summary>
	/// Builds a serializer once per type and caches it in savers for later saves and non-verbatim
	/// loads.
	/// </summary>
	private static XmlSerializer GetSaver(Type type)
	{
		XmlSerializer serializer;
		if (!Instance.savers.TryGetValue(type, out serializer))
		{
			serializer = Instance.savers[type] = new XmlSerializer(type, Instance.dynamicTypes);
		}
		return serializer;
	}

	private static XmlSerializer CreateSerializer(Type rootType, bool verbatim, string metaInfo)
	{
		// Non-verbatim loads reuse the save serializer, which has no handlers, so unknown content
		// is ignored silently.
		if (!verbatim)
		{
			return GetSaver(rootType);
		}
		XmlSerializer serializer;
		if (Instance.loaders.TryGetValue(rootType, out serializer))
		{
			return serializer;
		}
		serializer = new XmlSerializer(rootType, Instance.dynamicTypes);
		if (verbatim)
		{
			// The handlers capture rootType, so each cached loader names its own type in log
			// messages.
			serializer.UnknownElement += (sender, e) =>
				Global.LogError(string.Format("LoadXml<{0}>: unknown element:{1}", rootType.Name, e.Element.Name), null);
			serializer.UnknownNode += (sender, e) =>
				// the type attribute is read by the serializer, as ReportUnknownAttribute knows
				{ if (!e.Name.Equals("xsi:type")) Global.LogError(string.Format("LoadXml<{0}>: unknown node:{1}\t{2}", rootType.Name, e.Name, e.Text), null); };
			serializer.UnknownAttribute += (sender, e) => ReportUnknownAttribute(rootType, sender, e);
		}
		Instance.loaders[rootType] = serializer;
		return serializer;
	}

	/// <summary>
	/// Returns null when no XML name matches. Callers treat null as an unknown type.
	/// </summary>
	private static Type FindXmlType(string xmlName)
	{
		if (UnityEngine.Application.isEditor)
		{
			return GetXmlTypes().FirstOrDefault(t => GetXmlName(t).Equals(xmlName));
		}
		Type type;
		if (Instance.typesByXmlName.TryGetValue(xmlName, out type))
		{
			return type;
		}
		return null;
	}

	private void Initialize()
	{
		typesByXmlName = new Dictionary<string, Type>();
		xmlNamesByType = new Dictionary<Type, string>();
		List<Type> dynamicTypeList = new List<Type>();
		foreach (Type type in GetXmlTypes())
		{
			string xmlName = GetXmlName(type);
			typesByXmlName[xmlName] = type;
			xmlNamesByType[type] = xmlName;
			// With inherit set to false, only a marker on the type itself counts, so subclasses
			// must carry it too.
			XmlDynamicTypeAttribute dynamicAttribute = type.GetCustomAttributes(typeof(XmlDynamicTypeAttribute), false).OfType<XmlDynamicTypeAttribute>().FirstOrDefault();
			if (dynamicAttribute != null)
			{
				dynamicTypeList.Add(type);
			}
		}
		dynamicTypes = dynamicTypeList.ToArray();
	}

	private static string GetXmlName(Type type)
	{
		XmlTypeAttribute typeAttribute = type.GetCustomAttributes(typeof(XmlTypeAttribute), false).OfType<XmlTypeAttribute>().FirstOrDefault();
		if (typeAttribute != null)
		{
			return typeAttribute.TypeName;
		}
		return type.Name;
	}

	private static IEnumerable<Type> GetXmlTypes()
	{
		Type[] types = Assembly.GetAssembly(typeof(XmlTools)).GetTypes();
		// Types are chosen by a class-name prefix alone, not by any attribute.
		return types.Where(t => t.Name.StartsWith("Xml"));
	}

	private static void ReportUnknownAttribute(Type type, object sender, XmlAttributeEventArgs e)
	{
		// xsi:type is read by the serializer to choose the derived type, so it is not reported as
		// unknown.
		if (e.Attr.Name.Equals("xsi:type"))
		{
			return;
		}
		Global.LogError(string.Format("LoadXml<{0}>: unknown attribute {1}='{2}'", type.Name, e.Attr.Name, e.Attr.Value), null);
	}
}
