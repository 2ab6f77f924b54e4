using System;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Linq;
using App.Configuration;
using App.Core;
using ProtoBuf;

/// <summary>
/// This holds entries as "k1:v1,k2:v2" text in both XML and protobuf. For example, "a:1,b:2" gives
/// a=1 and b=2.
/// </summary>
[ProtoContract]
public class XmlDictionary<TValue> : IXmlSerializable
{
    /// <summary>
    /// Both separators split alike, so a ',' or ':' inside a key or value shifts every later pair.
    /// </summary>
    private static char[] Sep = new [] { ',', ':' };

    public Dictionary<string, TValue> Dictionary
    {
        get { return entries; }
    }

    public TValue this[string key]
    {
        get
        {
            return entries[key];
        }
        set
        {
            entries[key] = value;
        }
    }

    [ProtoMember(1)]
    public string ProtoValue
    {
        get { return this_ToString(); }
        set
        {
            this_Deserialize(value);
        }
    }

    [ProtoMember(2)]
    public NullableValue<bool> OnlineSaved;

    protected Dictionary<string, TValue> entries = new Dictionary<string, TValue>();


    #region "IXmlSerializable"

    public XmlSchema GetSchema()
    {
        return null;
    }
    public void ReadXml(System.Xml.XmlReader reader)
    {
        var values = reader.GetAttribute("entries");
        this_Deserialize(values);
        values = reader.GetAttribute("OnlineSaved");
        // A missing or empty attribute clears OnlineSaved. Any other text except exactly "False"
        // sets it to true.
        if(String.IsNullOrEmpty(values))
        {
            OnlineSaved.Clear();
        }
        else
        {
            OnlineSaved.SetValue(values != Boolean.FalseString);
        }
        // This moves the reader past the element, which ReadXml must do before returning.
        reader.Read();
    }

    public void WriteXml(System.Xml.XmlWriter writer)
    {
        writer.WriteAttributeString("entries", this_ToString());
        if(OnlineSaved.HasValue())
        {
            // The attribute is written only when set, so an unset value reads back as cleared.
            writer.WriteAttributeString("OnlineSaved", OnlineSaved.GetRawValue().ToString());
        }
    }
    #endregion


    public static XmlDictionary<TValue> Deserialize(string s)
    {
        var result = new XmlDictionary<TValue>();
        // Null or empty input, or an odd token count, yields null, even though complete pairs were
        // parsed.
        if (!result.this_Deserialize(s))
        {
            return null;
        }
        return result;
    }


    public bool TryGetValue(string key, out TValue value)
    {
        return entries.TryGetValue(key, out value);
    }

    public override string ToString()
    {
        return this_ToString();
    }

    /// <summary>
    /// Only string and int are supported. int.Parse throws on non-numeric text.
    /// </summary>
    private object this_ConvertValue(string s)
    {
        if (typeof(TValue) == typeof(string))
        {
            return s;
        }
        if (typeof(TValue) == typeof(int))
        {
            return int.Parse(s);
        }

        Global.Fail("XmlDictionary supports only string and int values");

        return null;
    }

    private bool this_Deserialize(string s)
    {
        if (String.IsNullOrEmpty(s))
        {
            return false;
        }
        var result = true;
        var values = s.Split(Sep);
        var valuesCount = values.Length;
        // With an odd count, the last token is dropped. "a:1,b" stores a=1 but returns false.
        if (valuesCount % 2 != 0)
        {
            Global.LogError(GetType().Name + ": inconsistent attribute count, string = " + s, null);
            valuesCount--;
            result = false;
        }

        var i = 0;
        while (i < valuesCount)
        {
            var key = values[i++];
            var vStr = values[i++];
            var value = this_ConvertValue(vStr);
            // Existing entries are not cleared, and a repeated key keeps its last value.
            entries[key] = (TValue)value;
        }
        return result;
    }

    private string this_ToString()
    {
        // Offending pairs are only logged and are still written.
        foreach (var k in entries.Keys.Where(k => Sep.Any(c => (k + entries[k]).Contains(c))))
        {
            Global.LogInfo(string.Format(
                "{0}: key-value pair isn't allowed to contain delimiter elements ({1}:{2})",
                GetType().Name, k, entries[k]), null);
        }

        // {a:1,b:2} builds "a:1,b:2," before the trim. An empty dictionary gives "", which
        // this_Deserialize rejects.
        string s = entries.Keys.Aggregate(string.Empty, (current, k) => current + string.Format("{0}:{1},", k, entries[k]));
        return s.Trim(',');
    }
}
