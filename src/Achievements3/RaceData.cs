/*
 * Defines the protobuf-serialized race record and the player info it carries, and turns the record
 * into base64 text and back. CreateSerializedString stamps the current version, serializes the
 * object as its run-time type and base64-encodes the bytes, returning an empty string on failure.
 * TryCreateFromString reverses this and rejects a key that fails to decode, yields the wrong type
 * or carries a version below 1. Serialization callbacks on RaceData pass protobuf's before and
 * after events on to handlers declared by subclasses.
 */
using System;
using System.IO;
using ProtoBuf;
using Magic.Game.Common.User;
using Magic.Game.Common.Profile;
using App.Core;

namespace Achievements3
{
    [ProtoContract]
    public class SystemInfo2
    {
        /// <summary>
        /// Protobuf tags, not field order, fix the wire layout; changing a tag number makes strings
        /// that were serialized earlier unreadable.
        /// </summary>
        [ProtoMember(3)]
        public int SchemaVersion = 1;
        
        [ProtoMember(2)] //member id
        public string DeviceId = string.Empty;
        
        [ProtoMember(1)]
        public string OsName = string.Empty;

        /// <summary>The racer's name, country and flags (shown with the ghost, as in a ranking entry).</summary>
        [ProtoMember(4)]
        public string Nickname = string.Empty;

        [ProtoMember(5)]
        public string Country = string.Empty;

        [ProtoMember(6)]
        public int Flags;

        /// <summary>The same under the names that the race screens read.</summary>
        public string PlayerName { get { return Nickname; } set { Nickname = value; } }

        /// <summary>
        /// PlayerId and the other read-only aliases return the stored fields unchanged.
        /// </summary>
        public string PlayerId { get { return Nickname; } }

        public string CountryCode { get { return Country; } }

        public int Location { get { return Flags; } }
    }

    /// <summary>
    /// Race data container class
    /// </summary>
    [ProtoContract]
    public class RaceData
    {
        /// <summary>
        /// CreateSerializedString writes this into Version; CreateFromString rejects anything below
        /// 1.
        /// </summary>
        public const int CurrentVersion = 1;

        /// <summary>
        /// Values run from 0 for training to 6 for duel, with DATATYPE_QUANTITY at 7 as the count
        /// and -1 for none; the value is stored as an int in DataType2.
        /// </summary>
        public enum DataType
        {
            DATATYPE_NONE = -1,
            DATATYPE_TRAINING = 0,
            DATATYPE_QUALIFYING,
            DATATYPE_TOURNAMENT,
            DATATYPE_TOURNAMENT_CLOSED,
            DATATYPE_BROADCAST,
            DATATYPE_CASH,
            DATATYPE_DUEL,
            DATATYPE_QUANTITY
        };

        public RaceData()
        {
        }
        /// <summary>
        /// The enum is stored as its int value.
        /// </summary>
        public RaceData(DataType _dataType, int _credit, SystemInfo2 _info, PhysicsData _physics)
        {
            this.DataType2 = (int)_dataType;
            this.Credit = _credit;
            this.Info = _info;
            this.Physics = _physics;
        }

        private int ___Version;

        [ProtoMember(8)]
        public int Version
        {
            get { return ___Version; }
            protected set { ___Version = value; }

        }

        [ProtoMember(3)]
        public int OperatingSystem;

        [ProtoMember(1)]
        public int Credit;

        [ProtoMember(4)]
        public int PhysicsVersion;

        [ProtoMember(5)]
        public PhysicsData Physics;

        [ProtoMember(6)]
        public SystemInfo2 Info;

        [ProtoMember(7)]//member id
        public int DataType2;

        [ProtoMember(9)]
        public int OverallTime;

          
        /// <summary>
        /// Physics, Info and Version are left out of the text.
        /// </summary>
        public override String ToString()
        {
            var txt = "RaceData:";
            txt += " OperatingSystem=" + OperatingSystem;
            txt += " Credit=" + Credit;
            txt += " PhysicsVersion=" + PhysicsVersion;
            txt += " DataType=" + DataType2;
            txt += " OverallTime=" + OverallTime;
            return txt;
        }
        
        /// <summary>
        /// Returns null instead of throwing when T is not RaceData or a subtype, when the key is
        /// null or empty, when base64 or protobuf decoding throws (logged as a warning), when the
        /// result is not a T, or when Version is below 1.
        /// </summary>
        protected static T CreateFromString<T>(String key) where T : class
        {
            if (!typeof(RaceData).IsAssignableFrom(typeof(T)) || String.IsNullOrEmpty(key))
            {
                return null;
            }
            RaceData aObj;
            try
            {
                byte[] arry = Convert.FromBase64String(key);
                MemoryStream mStream = new MemoryStream(arry);
                aObj = ProtoBuf.Meta.RuntimeTypeModel.Default.Deserialize(mStream, null, typeof(T)) as RaceData;
            }
            catch (System.Exception ie)
            {
                Global.LogWarning(ie.Message, null);
                return null;
            }
            // cast not possible -> hacked byte key, check it
            T retObj = aObj as T;
            if (null == retObj)
            {
                Global.LogWarning("CreateFromString failed.", null);
                return null;
            }

            // A key written by CreateSerializedString carries Version 1 and passes; data without
            // tag 8 reads as 0 and fails.
            if (aObj.Version < 1)
            {
                Global.LogWarning("CreateFromString wrong version: "+aObj.Version, null);
                return null;
            }

            return retObj;
        }

        public static bool TryCreateFromString(String key, out RaceData inst)
        {
            inst = RaceData.CreateFromString<RaceData>(key);
            return (null != inst);
        }
        

        // protobuf-net 3 calls only the callbacks of a hierarchy's root (RaceData); protobuf-net 2, which the game was
        // written against, called the run-time type's own as well (RaceGameData keeps its ski settings through them)
        [ProtoBeforeSerialization]
        private void BeforeSerializationOfRunTimeType() { InvokeRunTimeTypeCallbacks(typeof(ProtoBeforeSerializationAttribute)); }

        [ProtoAfterDeserialization]
        private void AfterDeserializationOfRunTimeType() { InvokeRunTimeTypeCallbacks(typeof(ProtoAfterDeserializationAttribute)); }

        /// <summary>
        /// Walks from the run-time type up through its base classes, stopping before RaceData, and
        /// invokes each method declared at that level that carries the given attribute.
        /// Most-derived levels run first, and RaceData's own handlers are not reached, so they do
        /// not call themselves. For a plain RaceData the loop does nothing.
        /// </summary>
        private void InvokeRunTimeTypeCallbacks(Type callback)
        {
            for (Type type = GetType(); type != typeof(RaceData); type = type.BaseType)
                foreach (System.Reflection.MethodInfo method in type.GetMethods(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly))
                    if (method.IsDefined(callback, false)) method.Invoke(this, null);
        }

        public virtual String CreateSerializedString()
        {
            // Set before serializing so that the result passes the version check in
            // CreateFromString.
            Version = CurrentVersion;            
            try
            {
                using (var memoryStream = new MemoryStream())
                {
                    ProtoBuf.Meta.RuntimeTypeModel.Default.Serialize(memoryStream, (object)this);  // as the run-time type (a RaceGameData), as protobuf-net 2 wrote it
                    return Convert.ToBase64String(memoryStream.ToArray());
                }
            }
            catch (Exception ex)
            {
                Global.LogErrorWithException("RaceData.CreateSerializedString failed:", ex, null);
                if (ex.InnerException != null)
                {
                    Global.LogError("InnerException:\n" + ex.InnerException.Message, null);
                }
            }
            // The empty string returned on failure makes TryCreateFromString answer false.
            return string.Empty;
        }
    }
}
