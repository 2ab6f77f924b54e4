/*
 * Reads and writes protobuf-net data and maps asset file names to contract types.
 * EnsureTypesRegistered scans the assembly holding this class for [ProtoContract] types and
 * indexes them by contract Name. It also registers each contract subclass as a subtype of its
 * contract base in the default RuntimeTypeModel, so derived objects can be read through their
 * base. LoadAsset takes the file name from a "ProtoBuf/<Name>.protobuf.bytes" location, looks up
 * the type (registering on first use) and deserializes the bytes with that model. Deserialize and
 * LoadAsset log failures and return null instead of throwing.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using System.Reflection;
using ProtoBuf;
using ProtoBuf.Meta;
using System.Linq;
using System.Text.RegularExpressions;

namespace App.Core
{
  public class MagicSerializer
  {
    public const string FolderName = "ProtoBuf";
    public const string FolderPrefix = "ProtoBuf/";
    /// <summary>
    /// Maps each non-empty ProtoContract Name to its type; it stays null until
    /// EnsureTypesRegistered runs, and LoadAsset uses that null as its cue to register.
    /// </summary>
    static Dictionary<string, System.Type> typesByName;
    /// <summary>
    /// Set at the start of the first registration, so every later call returns true at once,
    /// whatever the first call reported.
    /// </summary>
    static bool typesRegistered;

    /// <summary>
    /// The text must be valid Base64; Convert.FromBase64String throws FormatException before
    /// Deserialize's try block is reached, so that error is not caught here.
    /// </summary>
    public static T DeserializeBase64<T>(string text)
      where T : class
    {
      return Deserialize<T>(System.Convert.FromBase64String(text));
    }

    /// <summary>
    /// Uses the generic protobuf-net Serializer, so T's own contract decides the layout; any
    /// exception is logged, with the inner exception's message when there is one, and becomes a
    /// null result.
    /// </summary>
    public static T Deserialize<T>(byte[] data)
      where T : class
    {
			try{
				MemoryStream stream = new MemoryStream(data);
				return Serializer.Deserialize<T>(stream);
			}
			catch(System.Exception ex){
				Global.LogErrorWithException("MagicSerializer.Deserialize<"+typeof(T).Name+">: deserialization failed:", ex);
				if(ex.InnerException != null){
					Global.LogError("InnerException:\n" + ex.InnerException.Message);
				}
				return null;
			}
    }

    /// <summary>
    /// Returns false when two contracts share a Name; the later type is then left out of the name
    /// index and skipped for leaf lookup in that pass. Subtype registration problems are only
    /// logged and do not change the result.
    /// </summary>
    public static bool EnsureTypesRegistered()
    {
      if (typesRegistered)
      {
        return true;
      }

      typesRegistered = true;
      bool failed = false;
			typesByName = new Dictionary<string, System.Type>();
      cachedStrings = new Dictionary<string, string>();
      // Only types in this assembly are scanned, and attributes are read without inheritance, so a
      // subclass needs its own [ProtoContract] to be found.
      System.Type[] types = Assembly.GetAssembly(typeof(MagicSerializer)).GetTypes();
      List<System.Type> contractTypes = types.Where(HasContractAttribute).ToList();
      List<System.Type> leafTypes = new List<System.Type>();
      foreach (System.Type type in contractTypes)
      {
        ProtoContractAttribute contract = GetContractAttribute(type);
        if (!string.IsNullOrEmpty(contract.Name))
        {
          System.Type existing;
          if (typesByName.TryGetValue(contract.Name, out existing))
          {
            Global.LogError(string.Format("proto serialization setup failure detected: The same name {0} is used for type {1} and {2}", contract.Name, existing.Name, type.Name));
            failed = true;
            continue;
          }
          else
          {
            typesByName.Add(contract.Name, type);
          }
        }
        // Each contract type contributes the type Global.FindMostDerivedType picks for it among
        // the contract types; leafTypes keeps each such type once.
        System.Type leaf = Global.FindMostDerivedType(type, contractTypes, false);
        if (!leafTypes.Contains(leaf))
        {
          leafTypes.Add(leaf);
        }
      }

      // Walks each leaf up its base chain and records every contract-bearing base with the type
      // directly beneath it on that path. Example: leaves D1 and D2 both deriving from Base give
      // subTypesByParent[Base] = [D1, D2]. The Contains checks stop duplicates when leaves share
      // ancestors.
      Dictionary<System.Type, List<System.Type>> subTypesByParent = new Dictionary<System.Type, List<System.Type>>();
      foreach (System.Type leafType in leafTypes)
      {
        System.Type child = leafType;
        System.Type parent = child.BaseType;
        while (parent != null && parent != typeof(object))
        {
          if (GetContractAttribute(parent) != null)
          {
            if (!subTypesByParent.ContainsKey(parent))
            {
              subTypesByParent.Add(parent, new List<System.Type>());
            }

            if (!subTypesByParent[parent].Contains(child))
            {
              subTypesByParent[parent].Add(child);
            }
          }

          child = parent;
          parent = child.BaseType;
        }
      }

      foreach (KeyValuePair<System.Type,List<System.Type>> pair in subTypesByParent)
      {
        System.Type parentType = pair.Key;
        List<System.Type> children = pair.Value;
        // Field numbers already taken under this parent, so two children cannot claim the same
        // one.
        Dictionary<int, System.Type> usedIds = new Dictionary<int, System.Type>();
        for (int index = 0; index < children.Count; index++)
        {
          SubTypeMatcher matcher = new SubTypeMatcher();
          matcher.ContractType = children[index];
          MetaType metaType = RuntimeTypeModel.Default[parentType];
          SubType[] subTypes = metaType.GetSubtypes();
          // Subtypes the model already knows are skipped, so registering against a model that
          // already holds them adds no duplicates.
          if (subTypes == null || (!subTypes.Any(matcher.MatchesDerivedType)))
          {
            // A lone child gets field 1000. With several children each must supply a positive
            // ProtoContractIds.IdForParent that is unique under this parent, and that id becomes
            // the field number. Example: D1 and D2 both returning 5 registers D1 at field 5, while
            // D2 is logged and skipped.
            int fieldNumber = 1000 + index;
            if (children.Count > 1)
            {
              ProtoContractAttribute childContract = GetContractAttribute(matcher.ContractType);

              if (ProtoContractIds.IdForParent(matcher.ContractType) <= 0)
              {
                Global.LogError(string.Format("InitProtoTypes AddSubType failed for ({0}).\nFound multiple childs for the parent but this type is missing a neccessary IdForParent.\nParent: ({1}), Child: ({0})", matcher.ContractType, parentType));
                continue;
              }

              if (usedIds.ContainsKey(ProtoContractIds.IdForParent(matcher.ContractType)))
              {
                Global.LogError(string.Format("InitProtoTypes AddSubType failed for ({0}).\nThe same IdForParent ({2}) is used for type ({0}) and ({1})", matcher.ContractType, usedIds[ProtoContractIds.IdForParent(matcher.ContractType)], ProtoContractIds.IdForParent(matcher.ContractType)));
                continue;
              }

              fieldNumber = ProtoContractIds.IdForParent(matcher.ContractType);
            }

            usedIds[fieldNumber] = matcher.ContractType;
            metaType.AddSubType(fieldNumber, matcher.ContractType);
          }
        }
      }

      return !failed;
    }

    /// <summary>
    /// The result is cast with "as", so a T that does not match the registered type yields null
    /// rather than an exception.
    /// </summary>
    public static T DeserializeAsset<T>(DataSource source)
      where T : class
    {
      return LoadAsset(source) as T;
    }

    public static object LoadAsset(DataSource source)
    {
      // A wrong extension returns null; the error is logged only when the source asks for it.
      if (!source.Location.EndsWith(".protobuf.bytes"))
      {
        if (source.LogErrors)
        {
          Global.LogError("deserialization of '" + source.Location + "' failed, expected file of type '.protobuf.bytes'");
        }

        return null;
      }
        
      // Captures the bare file name: "Data/ProtoBuf/Levels.protobuf.bytes" gives "Levels". The
      // name must follow "ProtoBuf/" directly and may contain no slash or backslash.
      Match match = Regex.Match(source.Location, @"ProtoBuf/([^\\/]*)\.protobuf\.bytes$");
      if (!(match.Success))
      {
        Global.Placeholder();
        return null;
      }

      if (typesByName == null)
      {
        EnsureTypesRegistered();
      }

      // The captured name must equal a contract's Name exactly, including case.
      string name = match.Groups[1].Value;
      System.Type type;
      if (!typesByName.TryGetValue(name, out type))
      {
        if (source.LogErrors)
        {
          Global.LogError("deserialization of '" + source.Location + "'failed, no correspondingly named [ProtoContract] found");
        }

        return null;
      }

      // Missing bytes give null without any log entry.
      byte[] bytes = source.GetBytes();
      if (bytes == null)
      {
        return null;
      }

      using (MemoryStream stream = new MemoryStream(bytes))
      {
        try
        {
          // Passing null as the instance makes the model create a new object of the looked-up
          // type.
          return RuntimeTypeModel.Default.Deserialize(stream, null, type);
        }
        catch (System.Exception ex)
        {
          Global.LogErrorWithException("failed to deserialize '" + source.Location + "', type '" + type.Name + "'", ex);
          return null;
        }
      }
    }

    /// <summary>
    /// Created here and replaced with an empty dictionary by the first registration call, so
    /// entries set before that call are discarded.
    /// </summary>
    static Dictionary<string, string> cachedStrings = new Dictionary<string, string>();

    /// <summary>
    /// Returns the dictionary's live Values view, which reflects later changes to the cache.
    /// </summary>
    public static IEnumerable<string> GetCachedStrings()
    {
      return cachedStrings.Values;
    }

    /// <summary>
    /// Returns null both for an unknown key and for a key stored with a null value.
    /// </summary>
    public static string GetCachedString(string key)
    {
      string value;
      if (!cachedStrings.TryGetValue(key, out value))
      {
        return null;
      }

      return value;
    }

    /// <summary>
    /// Overwrites any value already stored under the key.
    /// </summary>
    public static void SetCachedString(string key, string value)
    {
      cachedStrings[key] = value;
    }

    public static void LogSerialized(object value, string path)
    {
      // Writes the serialized bytes of the value to the path through Global.WriteFile2.
      Global.WriteFile2(path, Serialize(value));
    }

    /// <summary>
    /// Buffers the whole message in memory and returns it as a new array.
    /// </summary>
    public static byte[] Serialize(object value)
    {
      using (MemoryStream stream = new MemoryStream())
      {
        Serializer.Serialize(stream, value);
        return stream.ToArray();
      }
    }
       
    /// <summary>
    /// Returns the first ProtoContractAttribute declared directly on the type, or null; attributes
    /// on base types are not considered.
    /// </summary>
    static ProtoContractAttribute GetContractAttribute(System.Type type)
    {
      return type.GetCustomAttributes(typeof(ProtoContractAttribute), false).OfType<ProtoContractAttribute>().FirstOrDefault();
    }

    static bool HasContractAttribute(System.Type type)
    {
      return (GetContractAttribute(type) != null);
    }

    /// <summary>
    /// Holds the child type so the instance method can be passed to Any as a predicate when
    /// checking a parent's existing subtypes.
    /// </summary>
    sealed class SubTypeMatcher
    {
      internal bool MatchesDerivedType(SubType subType)
      {
        return (subType.DerivedType.Type == this.ContractType);
      }

      internal System.Type ContractType;
    }
  }
}
