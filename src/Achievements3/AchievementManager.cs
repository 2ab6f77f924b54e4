/*
 * Keeps achievement progress in the current offline profile as a protocol-buffer message, stored
 * as a Base64 string. AchievementData holds three lists under protobuf field numbers 1 to 3. Load
 * decodes the profile's string into a new instance. Save encodes the instance back into the
 * profile, marks the profile as having received achievements, and asks the profile manager to
 * persist it. Both methods catch and log exceptions instead of throwing them.
 */
using System;
using System.Collections.Generic;
using System.IO;

using App.Core;
using Achievements;

using ProtoBuf;

using UnityEngine;

namespace Achievements3
{
    /// <summary>
    /// The achievement data stored in the offline profile
    /// </summary>
    [ProtoContract]
    public class AchievementData
    {
        /// <summary>
        /// The track achievements
        /// </summary>
        [ProtoMember(1)]
        public List<TrackAchievement> Progress = new List<TrackAchievement>();

        /// <summary>
        /// The triggered achievements
        /// </summary>
        [ProtoMember(2)]
        public List<TriggeredAchievement> Records = new List<TriggeredAchievement>();

        /// <summary>
        /// The level achievements
        /// </summary>
        [ProtoMember(3)]
        public List<LevelAchievement> Items = new List<LevelAchievement>();

        /// <summary>
        /// Clears the complete data
        /// </summary>
        public void ClearAll()
        {
            // The lists are emptied in place rather than replaced, so existing references to them
            // see the cleared contents.
            this.Progress.Clear();
            this.Items.Clear();
            this.Records.Clear();
        }

        /// <summary>
        /// Reads the data from the profile, deserializes them, and returns a converted achievements.
        /// </summary>
        /// <returns>a new achievements object which holds the data from the profile.</returns>
        public static AchievementData Load()
        {
            // The profile lookup sits outside the try, so a failure here reaches the caller
            // instead of producing empty data.
            string encodedAchievements = State.Get<OfflineProfileManager>().CurrentProfile.Achievements.Encoded;
            try
            {
                AchievementData achievements = null;
                // A null or empty string means nothing has been stored yet, so a new instance with
                // three empty lists is returned without decoding.
                if (string.IsNullOrEmpty(encodedAchievements))
                    return new AchievementData();

                // Malformed Base64 throws here and ends in the catch below.
                byte[] data = Convert.FromBase64String(encodedAchievements);

                using (MemoryStream stream = new MemoryStream(data))
                {
                    achievements = ProtoBuf.Serializer.Deserialize<AchievementData>(stream);
                }
                Global.LogCategoryMessage(LogCat.ACHIEVEMENTS, "Successfully loaded achievements from profile");

                return achievements;
            }
            catch (Exception e)
            {
                Global.LogCategoryErrorWithException(LogCat.ACHIEVEMENTS, "Achievements.Load(): deserialization failed:", e, null);
                // Logs the inner exception's message when there is one, otherwise the outer
                // message.
                Global.LogCategoryError(LogCat.ACHIEVEMENTS, "Achievements:\n" + (e.InnerException != null ? e.InnerException.Message : e.Message), null);
                Global.LogCategoryMessage(LogCat.ACHIEVEMENTS, "returning empty Achievements");
                // Any decode or deserialization failure yields empty data, and saving that result
                // would overwrite the stored string.
                return new AchievementData();
            }
        }

        /// <summary>
        /// Serialize the data and saves them to the profile.
        /// </summary>
        public void Save()
        {
            try
            {
                using (MemoryStream stream = new MemoryStream())
                {
                    ProtoBuf.Serializer.Serialize(stream, this);

                    // ToArray copies only the bytes written, not the stream's whole internal
                    // buffer.
                    byte[] data = stream.ToArray();

                    string encodedString = Convert.ToBase64String(data);

                    Global.LogCategoryMessage(LogCat.ACHIEVEMENTS, "saving achievements to profile");
                    // The encoded string and the flag are set before the manager's Save so the
                    // persisted profile holds both.
                    State.Get<OfflineProfileManager>().CurrentProfile.Achievements.Encoded = encodedString;
                    State.Get<OfflineProfileManager>().CurrentProfile.ReceivedAchievements = true;
                    State.Get<OfflineProfileManager>().Save();
                }
            }
            catch (Exception ex)
            {
                // If serialization fails, the profile keeps its previous encoded value. Exceptions
                // from the profile save itself are also only logged.
                Global.LogCategoryErrorWithException(LogCat.ACHIEVEMENTS, "AchievementManager.CreateSerializedString failed:", ex, null);
                Global.LogCategoryError(LogCat.ACHIEVEMENTS, "InnerException:\n" + (ex.InnerException != null ? ex.InnerException.Message : ex.Message), null);
            }
        }
    }
}
