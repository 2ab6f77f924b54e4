/*
 * Collects one profile's ad exposure and race results and turns them into a comma-separated
 * command string, or rebuilds them from one. Ad data is held either as per-slot samples (five time
 * and integral buckets) or as per-location view and click counts. Race results are kept as one
 * PlayerStats per key of track, tournament, weather, mode and race class. RecordSlot,
 * ImportIgaData and AddPlayerStats merge new data into a matching entry or append a new one. The
 * encoders first prune empty entries, then write a big-endian binary block with a trailing CRC32
 * as base64. Create reverses this through InitFromCommandString.
 */
using App.Core;
using Magic.Game.Common.User;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;

namespace AdGeometry
{
    /// <summary>
    /// The Stats that are collected for each track and reported to the IGA server.
    /// </summary>
    public class ProfileStats
    {
        /// <summary>
        /// Slots, locations and player stats all start empty; only the name and registration flag
        /// are set here.
        /// </summary>
        public ProfileStats(string profileName, bool isRegistered)
        {
            this.ProfileName = profileName;
            this.IsRegistered = isRegistered;
        }

        /// <summary>
        /// can only be called by Create() after string from server was extracted
        /// </summary>
        private ProfileStats()
        {
        }


        /// <summary>
        /// refresh the track stats for this profile
        /// </summary>
        /// <param name="track">the track</param>
        /// <param name="tournament">the tournament id</param>
        /// <param name="finishes">the finish count</param>
        public void AddPlayerStats(int track, int tournament, int weather, GameMode raceClass, RaceType raceType, int time, int meters, int starts, int finishes, int laps, int topSpeed, int maxJumpDistance, int crashes)
        {
            // The constructor derives Mode from raceType, so the key compared below is built from
            // the converted values.
            PlayerStats playerStats = new PlayerStats(track, tournament, weather, raceClass, raceType, time, meters, starts, finishes, laps, topSpeed, maxJumpDistance, crashes);
            // Only the first entry with the same key is merged, after which the method returns.
            // For example, two races on track 3, tournament -1, weather 0 with the same class and
            // mode, times 60 and 70, become one entry with Time 130.
            foreach (PlayerStats ps in PlayerStatsList.Where((PlayerStats candidate) => candidate.SameKeyAs(playerStats)))
            {
                ps.Merge(playerStats);
                return;
            }

            // Reached only when no entry shares the key, so each key appears at most once when all
            // entries come through this method.
            this.PlayerStatsList.Add(playerStats);
        }

        /// <summary>
        /// ProfileName and IsRegistered are kept, so the object can keep collecting for the same
        /// profile after a send.
        /// </summary>
        public void ClearAll()
        {
            this.PlayerStatsList.Clear();
            this.Slots.Clear();
            this.Locations.Clear();
        }

        /// <summary>
        /// Returns null whenever any part fails to decode, so a caller never gets a half-filled
        /// object.
        /// </summary>
        public static ProfileStats Create(string command)
        {
            ProfileStats ps = new ProfileStats();
            if (ps.InitFromCommandString(command)) { return ps; }
            return null;
        }

        /// <summary>
        /// Only location entries count here; slot and player stats are ignored.
        /// </summary>
        public bool HasLocations()
        {
            return Locations.Count > 0;
        }

        /// <summary>
        /// Layout is name, registration flag (1 or 0), base64 slot block, base64 player stats,
        /// stats version, as in "P1,1,&lt;slots&gt;,&lt;stats&gt;,2". ProfileName must not contain
        /// a comma, or InitFromCommandString sees more than five fields and rejects the string.
        /// </summary>
        public string ToSlotCommand()
        {
            string result = ProfileName + ",";
            if (IsRegistered)
            {
                Global.LogCategoryInfo(LogCat.DIGA, "player " + ProfileName + " is registered");
                result += "1,";
            }
            else
            {
                Global.LogCategoryInfo(LogCat.DIGA, "player " + ProfileName + " is not registered");
                result += "0,";
            }

            // EncodeSlotData removes empty slots and locations from the lists as a side effect, so
            // calling this changes the object.
            result += this.EncodeSlotData() + ",";
            result += this.EncodePlayerStats();
            result += "," + PlayerStatsVersion;
            return result;
        }

        /// <summary>
        /// Same five-field layout as ToSlotCommand, but the third field holds a location block at
        /// LocationDataVersion.
        /// </summary>
        public string ToLocationCommand()
        {
            string result = ProfileName + ",";
            if (IsRegistered)
            {
                Global.LogCategoryInfo(LogCat.DIGA, "player " + ProfileName + " is registered");
                result += "1,";
            }
            else
            {
                Global.LogCategoryInfo(LogCat.DIGA, "player " + ProfileName + " is not registered");
                result += "0,";
            }

            // Also prunes zero-count locations and empty slots before encoding.
            result += this.EncodeLocationData() + ",";
            result += this.EncodePlayerStats();
            result += "," + PlayerStatsVersion;
            return result;
        }

        public string GetProfileName()
        {
            return ProfileName;
        }

        /// <summary>
        /// True if at least one of the three lists holds an entry.
        /// </summary>
        public bool HasAnyData()
        {
            return !(PlayerStatsList.Count == 0 && Slots.Count == 0 && Locations.Count == 0);
        }

        /// <summary>
        /// Written as the last command field; InitFromCommandString rejects any other value there.
        /// </summary>
        public const int PlayerStatsVersion = 2;

        #region group data :SlotStats

        /// <summary>
        /// One entry per slot, group and banner triple. It holds five buckets of exposure time and
        /// integral from AdStatistics and the slot's ground position.
        /// </summary>
        public class SlotStats
        {
            public int SlotId;
            public int GroupId;
            public int BannerId;
            /// <summary>
            /// Exactly five buckets; every loop in construction, merge, encode, decode and pruning
            /// runs n from 0 to 4.
            /// </summary>
            public float[] Integrals = new float[5];

            public Vector2 Position;
            public float[] Times = new float[5];

            public SlotStats(AdSlotBase slot)
            {
                this.SlotId = slot.Id;
                this.GroupId = slot.AdGroup.Id;

                this.BannerId = slot.AdGroup.BannerId;
                // Vector2.y holds the world z coordinate, so the position is on the x/z plane.
                this.Position = new Vector2(slot.transform.position.x, slot.transform.position.z);

                AdStatistics ad = slot.CollectAdData();
                float integral = 0;
                // When CollectAdData returns null, both arrays stay zero and RemoveEmptyEntries
                // drops this entry before encoding.
                if (ad != null)
                {
                    for (int n = 0; n < 5; n++)
                    {
                        this.Integrals[n] = ad.GetIntegral(n);
                        this.Times[n] = ad.GetTime(n);
                        integral += ad.GetIntegral(n);
                    }
                }

                if (integral > 0)
                {
                    Global.LogCategoryInfo(LogCat.DIGA, string.Format("new data for slot {0} group {1} integral = {2}", SlotId, GroupId, integral));
                }
            }

            /// used for reading from command string
            public SlotStats()
            {
            }

            /// <summary>
            /// Adds the slot's current samples onto the stored buckets instead of replacing them.
            /// It returns false and changes nothing when the triple differs.
            /// </summary>
            public bool UpdateFrom(AdSlotBase slot)
            {
                if (this.SlotId == slot.Id && this.GroupId == slot.AdGroup.Id && this.BannerId == slot.AdGroup.BannerId)
                {
                    AdStatistics ad = slot.CollectAdData();
                    float integral = 0;
                    if (ad != null)
                    {
                        for (int n = 0; n < 5; n++)
                        {
                            this.Integrals[n] += ad.GetIntegral(n);
                            this.Times[n] += ad.GetTime(n);
                            integral += ad.GetIntegral(n);
                        }
                    }

                    if (integral > 0)
                    {
                        Global.LogCategoryInfo(LogCat.DIGA, string.Format("adding data for slot {0} group {1} banner {2} integral = {3}",
                            SlotId, GroupId, BannerId, integral));
                    }
                    return true;
                }
                return false;
            }

            /// <summary>
            /// Same triple test as UpdateFrom, without collecting data; RecordSlot uses it to pick
            /// the entry to update.
            /// </summary>
            public bool MatchesSlot(AdSlotBase slot)
            {
                return (slot.Id == SlotId && slot.AdGroup.Id == GroupId && slot.AdGroup.BannerId == BannerId);
            }
        }
        #endregion

        #region PlayerStats :PlayerStats
        /// <summary>
        /// Track, Tournament, Weather, RaceClass and Mode form the key. Time, Meters, Starts,
        /// Finishes, Laps and Crashes are summed on merge, while TopSpeed and MaxJumpDistance keep
        /// the larger value.
        /// </summary>
        public class PlayerStats
        {
            public int RaceClass;

            public int Mode;
            public int Track;
            /// <summary>
            /// Any value from the public constructor or from ReadFromString replaces this default.
            /// </summary>
            public int Tournament = -1;
            public int Weather;

            public int Time;
            public int Meters;
            public int Starts;
            public int TopSpeed;
            public int Crashes;

            public int Finishes;
            public int MaxJumpDistance;

            public int Laps;

            private PlayerStats() { }

            public PlayerStats(int track, int tournament, int weather, GameMode raceClass, RaceType raceType, int time, int meters, int starts, int finishes, int laps, int topSpeed, int maxJumpDistance, int crashes)
            {
                this.RaceClass = (int)raceClass;

                this.Track = track;
                this.Tournament = tournament;
                this.Weather = weather;

                this.Mode = 0;

                // Mode is 1 when raceType has the numeric value 0 or is UNDEFINED, and 0 for every
                // other race type, so race types collapse into two modes for the key.
                if((int)raceType == 0 || raceType== RaceType.UNDEFINED)
                {
                    this.Mode = 1;
                }

                this.Time = time;
                this.Meters = meters;

                this.Starts = starts;
                this.Finishes = finishes;

                this.Laps = laps;

                this.TopSpeed = topSpeed;
                this.MaxJumpDistance = maxJumpDistance;

                this.Crashes = crashes;

                Global.LogCategoryInfo(LogCat.DIGA, "creating player stats track=" + track + " tournament=" + tournament + " weather=" + this.Weather + " raceClass=" + raceClass + " mode=" + this.Mode + " time=" + time + " meters=" + meters + " starts=" + starts + " finishes=" + finishes + " laps=" + laps + " topspeed=" + topSpeed + " maxjumpdist=" + maxJumpDistance + " crashes=" + crashes);
            }

            /// <summary>
            /// Returns false and leaves this entry untouched when keys differ. For example, Starts
            /// 2 merged with 1 gives 3, and TopSpeed 180 merged with 170 stays 180.
            /// </summary>
            public bool Merge(PlayerStats other)
            {
                if (!other.SameKeyAs(this)) { return false; }

                this.Time += other.Time;
                this.Meters += other.Meters;

                this.Starts += other.Starts;
                this.Finishes += other.Finishes;
                this.Laps += other.Laps;
                this.Crashes += other.Crashes;

                if (other.TopSpeed > this.TopSpeed) { this.TopSpeed = other.TopSpeed; }
                if (other.MaxJumpDistance > this.MaxJumpDistance) { this.MaxJumpDistance = other.MaxJumpDistance; }

                Global.LogCategoryInfo(LogCat.DIGA, "adding player stats time=" + this.Time + " meters=" + this.Meters + " starts=" + this.Starts + " finishes=" + this.Finishes + " laps=" + this.Laps + " crashes=" + this.Crashes + " topspeed=" + this.TopSpeed + " maxjumpdist=" + this.MaxJumpDistance);
                return true;
            }

            /// <summary>
            /// create a new PlayerStats from string s.
            /// </summary>
            /// <returns>new PlayerStats if successfull; else null.</returns>
            /// <param name="s">string to decode</param>
            public static PlayerStats Parse(string s)
            {
                // Uses the private constructor, so fields hold defaults until ReadFromString
                // overwrites them.
                PlayerStats stats = new PlayerStats();
                if (stats.ReadFromString(s)) { return stats; }
                return null;
            }

            /// <summary>
            /// Writes 13 semicolon-separated integers in the order ReadFromString reads them, for
            /// example "3;-1;0;2;1;95;4200;1;1;3;210;12;0". Changing the order or count here
            /// requires the same change there.
            /// </summary>
            public string ToCommandString()
            {
                string result = String.Empty;

                result += this.Track + ";";
                result += this.Tournament + ";";
                result += this.Weather + ";";

                result += this.RaceClass + ";";
                result += this.Mode + ";";

                result += this.Time + ";";
                result += this.Meters + ";";

                result += this.Starts + ";";
                result += this.Finishes + ";";
                result += this.Laps + ";";

                result += this.TopSpeed + ";";
                result += this.MaxJumpDistance + ";";
                result += this.Crashes.ToString();

                return result;
            }


            /// <summary>
            /// Only the five key fields are compared; counters and maxima are ignored.
            /// </summary>
            public bool SameKeyAs(PlayerStats other)
            {
                return (Track == other.Track && Tournament == other.Tournament &&
                    Weather == other.Weather &&
                    Mode == other.Mode    &&
                    RaceClass == other.RaceClass);
            }

            public bool ReadFromString(string s)
            {
                string[] numbers = s.Split(new char[] { ';' });
                // Anything other than exactly 13 parts is rejected before any field is touched.
                if (numbers.Length != 13)
                {
                    Global.LogCategoryError(LogCat.DIGA, "PlayerStats:ReadFromString: could not parse string, wrong element count.");
                    return false;
                }

                bool result = true;

                // The && chain stops at the first failed TryParse, so later fields keep their
                // earlier values. Parse then returns null and the object is dropped.
                result = result && Int32.TryParse(numbers[0], out this.Track);
                result = result && Int32.TryParse(numbers[1], out this.Tournament);
                result = result && Int32.TryParse(numbers[2], out this.Weather);

                result = result && Int32.TryParse(numbers[3], out this.RaceClass);
                result = result && Int32.TryParse(numbers[4], out this.Mode);

                result = result && Int32.TryParse(numbers[5], out this.Time);
                result = result && Int32.TryParse(numbers[6], out this.Meters);

                result = result && Int32.TryParse(numbers[7], out this.Starts);
                result = result && Int32.TryParse(numbers[8], out this.Finishes);
                result = result && Int32.TryParse(numbers[9], out this.Laps);

                result = result && Int32.TryParse(numbers[10], out this.TopSpeed);
                result = result && Int32.TryParse(numbers[11], out this.MaxJumpDistance);
                result = result && Int32.TryParse(numbers[12], out this.Crashes);

                if(!result)
                {
                    Global.LogCategoryError(LogCat.DIGA, "9");
                }

                Global.LogCategoryInfo(LogCat.DIGA, "creating player stats track=" + Track + " tournament=" + Tournament + " weather=" + Weather + "raceClass=" + RaceClass + " mode=" + this.Mode + " time=" + Time + " meters=" + Meters + " starts=" + Starts + " finishes=" + Finishes + " laps=" + Laps +" topspeed=" + TopSpeed + " maxjumpdist=" + MaxJumpDistance + " crashes=" + Crashes);
                return result;
            }
        }

        #endregion

        #region sects data: LocationStats

        /// <summary>
        /// View and click counts for one location and resource pair, summed across imports.
        /// </summary>
        public class LocationStats
        {
            public int LocationId;
            public int ResourceId;

            public int ViewCount;
            public int ClickCount;

            public LocationStats()
            {
            }

            /// <summary>
            /// ImportIgaData stores copies, so later merges into the profile's entry leave the
            /// object from the ad manager's list unchanged.
            /// </summary>
            public LocationStats(LocationStats other)
            {
                this.LocationId = other.LocationId;
                this.ResourceId = other.ResourceId;
                this.ViewCount = other.ViewCount;
                this.ClickCount = other.ClickCount;
            }

            /// <summary>
            /// Refuses, with an error log, to add counts from a different location or resource
            /// pair, and then changes nothing.
            /// </summary>
            public bool Merge(LocationStats other)
            {
                if (!this.SameLocationAs(other))
                {
                    Global.LogError("trying to add IGA data for a wrong location/resource id");
                    return false;
                }

                this.ViewCount += other.ViewCount;
                this.ClickCount += other.ClickCount;

                return true;
            }

            /// <summary>
            /// Both ids must match; counts are not compared.
            /// </summary>
            public bool SameLocationAs(LocationStats other)
            {
                return (LocationId == other.LocationId && ResourceId == other.ResourceId);
            }

        }
        #endregion

        /// <summary>
        /// Refresh the performance counters of the block whose AD source is the
        /// object passed to us.
        /// </summary>
        /// <param name="slot">The AD we want to refresh statistics on</param>
        public void HideGroup(AdSlotBase slot) { RecordSlot(slot); }

        /// <summary>
        /// Updates the first stored entry matching the slot's triple, or appends a new one.
        /// </summary>
        internal void RecordSlot(AdSlotBase slot)
        {
            bool found = false;

            // slot.AdGroup is tested as a Unity object before MatchesSlot dereferences it. Slots
            // without a group are never matched or added.
            foreach (SlotStats ad in Slots.Where(candidate => slot.AdGroup && candidate.MatchesSlot(slot)))
            {
                ad.UpdateFrom(slot);
                found = true;
                break;
            }

            if (!found && slot.AdGroup)
            {
                // A new entry copies the current samples; later calls add onto them through
                // UpdateFrom.
                this.Slots.Add(new SlotStats(slot));
            }

            // Runs even when nothing was recorded. Because UpdateFrom adds, samples left here
            // would be counted again on the next call.
            slot.ResetAdSamples();
        }

        /// <summary>
        /// fetch location information from the ad manager
        /// </summary>
        internal void ImportIgaData()
        {
            Global.LogCategoryInfo(LogCat.DIGA, "fetching data for profile '" + this.ProfileName + "'");
            AdManagerIga adManager = State.GetInstance<AdManagerIga>();
            // Every entry returned here is merged into Locations by location and resource id.
            List<LocationStats> iroList = adManager.GetLocations();

            foreach (LocationStats newIro in iroList)
            {
                bool found = false;
                foreach (LocationStats existing in this.Locations)
                {
                    // Linear search; at most one existing entry is merged per imported item
                    // because of the break.
                    if (newIro.SameLocationAs(existing))
                    {
                        existing.Merge(newIro);
                        found = true;
                        break;
                    }
                }
                if (!found)
                {
                    this.Locations.Add(new LocationStats(newIro));
                }
            }

            // Called only after the loop, so everything GetLocations returned has already been
            // folded into Locations.
            adManager.ClearAdContents();
        }

        /// <summary>
        /// First int of a slot block; DecodeSlotData accepts only this value.
        /// </summary>
        public const int SlotVersion = 4;
        /// <summary>
        /// Block versions below this go to the slot decoder; this exact value is the location
        /// format.
        /// </summary>
        public const int IgaSwitchVersion = 10;

        private string EncodeSlotData()
        {
            this.RemoveEmptyEntries();

            // Capacity is 12 header bytes (version, count, CRC) plus 60 bytes per slot: 3 ints and
            // 12 floats. For example, 2 slots give 132 bytes, or 176 base64 characters.
            List<Byte> sfix = new List<Byte>(12 + this.Slots.Count * (3 * sizeof(Int32) + 12 * sizeof(float)));
            int num = this.Slots.Count;

            sfix.AddRange(this.IntToBytes(SlotVersion)); // block version number
            sfix.AddRange(this.IntToBytes(num)); // number of elements
            Global.LogCategoryMessage(LogCat.DIGA, "saving " + num + " elements for profile '" + ProfileName + "'");

            foreach (SlotStats dl in this.Slots)
            {
                sfix.AddRange(this.IntToBytes(dl.SlotId));
                sfix.AddRange(this.IntToBytes(dl.GroupId));
                sfix.AddRange(this.IntToBytes(dl.BannerId));

                sfix.AddRange(this.FloatToBytes(dl.Position.x));
                sfix.AddRange(this.FloatToBytes(dl.Position.y));

                // These sums are used only in the log line below.
                float quattro = 0;
                float pers = 0;
                for (int n = 0; n < 5; n++)
                {
                    sfix.AddRange(this.FloatToBytes(dl.Times[n]));
                    sfix.AddRange(this.FloatToBytes(dl.Integrals[n]));
                    quattro += dl.Times[n];
                    pers += dl.Integrals[n];
                }

                Global.LogCategoryInfo(LogCat.DIGA, "slot " + dl.SlotId + " group " + dl.GroupId + " banner " + dl.BannerId + " time " +
                    quattro + " integral " + pers);
            }
            // The CRC covers every byte written so far and is appended big-endian. Decoders read
            // it from the last four bytes.
            crc32 crc = new crc32();
            Int32 y = (Int32)crc.Compute(sfix.ToArray());
            sfix.AddRange(this.IntToBytes(y));
            return Convert.ToBase64String(sfix.ToArray());
        }

        private string EncodeLocationData()
        {
            this.RemoveEmptyEntries();

            // 12 header bytes plus 16 bytes per location: id, resource, views and clicks.
            List<Byte> data = new List<Byte>(12 + this.Locations.Count * 4 * sizeof(Int32));
            int num = this.Locations.Count;

            data.AddRange(this.IntToBytes(LocationDataVersion)); // block version number
            data.AddRange(this.IntToBytes(num)); // number of elements
            Global.LogCategoryMessage(LogCat.DIGA, "saving " + num + " elements for profile '" + ProfileName + "'");

            foreach (LocationStats location in this.Locations)
            {
                data.AddRange(this.IntToBytes(location.LocationId));
                data.AddRange(this.IntToBytes(location.ResourceId));
                data.AddRange(this.IntToBytes(location.ViewCount));
                data.AddRange(this.IntToBytes(location.ClickCount));

                Global.LogCategoryInfo(LogCat.DIGA, "location " + location.LocationId + " resource " + location.ResourceId + " viewcount " +
                    location.ViewCount + " clickcount " + location.ClickCount);
            }
            crc32 crc = new crc32();
            Int32 y = (Int32)crc.Compute(data.ToArray());
            data.AddRange(this.IntToBytes(y));
            return Convert.ToBase64String(data.ToArray());
        }

        /// <summary>
        /// Entries are joined with commas and then base64-encoded, so those commas cannot clash
        /// with the outer command separators. An empty list gives an empty string, which
        /// DecodePlayerStats reads back as no entries.
        /// </summary>
        private string EncodePlayerStats()
        {
            string result = string.Empty;
            for (int n = 0; n < PlayerStatsList.Count; n++)
            {
                PlayerStats stats = PlayerStatsList[n];
                result += stats.ToCommandString();
                if (n < PlayerStatsList.Count - 1)
                {
                    result += ",";
                }
            }
            string stringToBase64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(result));
            return stringToBase64;
        }

        /// <summary>
        /// Removes all slot blocks whose time and integral are zero, and all
        /// locations without views or clicks.
        /// </summary>
        private void RemoveEmptyEntries()
        {
            // The index advances only when an entry is kept, because RemoveAt shifts the next
            // entry into position n.
            int n = 0;
            while (n < this.Slots.Count)
            {
                float di = 0;
                float pers = 0;
                for (int o = 0; o < 5; o++)
                {
                    di += this.Slots[n].Times[o];
                    pers += this.Slots[n].Integrals[o];
                }

                // A slot is dropped only when both its total time and its total integral are zero.
                if (di == 0 && pers == 0)
                {
                    this.Slots.RemoveAt(n);
                }
                else
                {
                    n++;
                }
            }

            n = 0;
            while (n < this.Locations.Count)
            {
                // A location is dropped only when views and clicks are both zero.
                if (Locations[n].ViewCount == 0 && Locations[n].ClickCount == 0)
                {
                    this.Locations.RemoveAt(n);
                }
                else
                {
                    n++;
                }
            }
        }

        /// <summary>
        /// Filled by RecordSlot or DecodeSlotData and pruned by RemoveEmptyEntries before each slot
        /// encode.
        /// </summary>
        protected List<SlotStats> Slots = new List<SlotStats>();

        private bool DecodeSlotData(string encoded)
        {
            bool success = true;

            // Convert.FromBase64String throws FormatException on invalid base64 instead of letting
            // this method return false.
            byte[] bytes = Convert.FromBase64String(encoded);
            // The stored CRC is the last four bytes; the reference CRC is computed over all bytes
            // before them.
            UInt32 storedCrc = (UInt32)this.ReadInt(bytes, bytes.Length - 4);
            crc32 crc = new crc32();
            UInt32 refcrc = crc.Compute(bytes, bytes.Length - 4);

            if (refcrc != storedCrc)
            {
                Global.LogCategoryError(LogCat.DIGA, "DecodeDigaData: crc32 does not match " + storedCrc + " , " + refcrc);
                return false;
            }
            // After the CRC check, the block is read from the start: version, count, then
            // fixed-size entries.
            int ptr = 0;
            int vers = this.ReadInt(bytes, ptr);
            ptr += 4;
            if (vers != SlotVersion)
            {
                Global.LogCategoryError(LogCat.DIGA, "DecodeDigaData: version does not match");
                return false;
            }

            int count = this.ReadInt(bytes, ptr);
            ptr += 4;
            Global.LogCategoryInfo(LogCat.DIGA, "loading " + count + " elements for profile '" + ProfileName + "'");
            // The count comes from the data, and each entry consumes 60 bytes in the same order
            // EncodeSlotData wrote them.
            for (int n = 0; n < count; n++)
            {
                SlotStats iro = new SlotStats();
                iro.SlotId = this.ReadInt(bytes, ptr);
                ptr += 4;
                iro.GroupId = this.ReadInt(bytes, ptr);
                ptr += 4;
                iro.BannerId = this.ReadInt(bytes, ptr);

                ptr += 4;
                // Position.y receives the saved world z value, matching the SlotStats constructor.
                iro.Position.x = this.ReadFloat(bytes, ptr);
                ptr += 4;
                iro.Position.y = this.ReadFloat(bytes, ptr);
                ptr += 4;

                float f = 0.0f;
                float pers = 0;
                for (int o = 0; o < 5; o++)
                {
                    iro.Times[o] = this.ReadFloat(bytes, ptr);
                    ptr += 4;
                    iro.Integrals[o] = this.ReadFloat(bytes, ptr);
                    ptr += 4;
                    f += iro.Times[o];
                    pers += iro.Integrals[o];

                }
                Global.LogCategoryInfo(LogCat.DIGA, "slot " + iro.SlotId + " group " + iro.GroupId + " banner " + iro.BannerId + " time " +
                    f + " integral " + pers);
                // Decoded entries are appended, so existing slots remain in the list.
                this.Slots.Add(iro);
            }

            return success;
        }

        /// <summary>
        /// InitFromCommandString always starts here, and blocks in either the slot or the location
        /// format are accepted.
        /// </summary>
        private bool DecodeLocationData(string encoded)
        {
            bool success = true;

            byte[] bytes = Convert.FromBase64String(encoded);
            UInt32 storedCrc = (UInt32)this.ReadInt(bytes, bytes.Length - 4);
            crc32 crc = new crc32();
            UInt32 refcrc = crc.Compute(bytes, bytes.Length - 4);

            if (refcrc != storedCrc)
            {
                Global.LogCategoryError(LogCat.DIGA, "DecodeDigaData: crc32 does not match " + storedCrc + " , " + refcrc);
                return false;
            }
            int ptr = 0;
            int vers = this.ReadInt(bytes, ptr);
            ptr += 4;
            // A slot block such as version 4 is handed to DecodeSlotData with the original string,
            // which decodes and checks the CRC again. This is how Create reads output of
            // ToSlotCommand.
            if (vers < IgaSwitchVersion)
            {
                Global.LogInfo("found DIGA version " + vers + " which precedes IGA switch version " + IgaSwitchVersion);
                return DecodeSlotData(encoded);
            }

            // Versions above IgaSwitchVersion are rejected.
            if (vers != IgaSwitchVersion)
            {
                Global.LogCategoryError(LogCat.DIGA, "DecodeDigaData: version does not match");
                return false;
            }

            int count = this.ReadInt(bytes, ptr);
            ptr += 4;
            Global.LogCategoryInfo(LogCat.DIGA, "loading " + count + " elements for profile '" + ProfileName + "'");
            // Each entry is 16 bytes in the order EncodeLocationData wrote them.
            for (int n = 0; n < count; n++)
            {
                LocationStats iro = new LocationStats();
                iro.LocationId = this.ReadInt(bytes, ptr);
                ptr += 4;
                iro.ResourceId = this.ReadInt(bytes, ptr);
                ptr += 4;
                iro.ViewCount = this.ReadInt(bytes, ptr);

                ptr += 4;
                iro.ClickCount = this.ReadInt(bytes, ptr);
                ptr += 4;

                Global.LogCategoryInfo(LogCat.DIGA, "locationId " + iro.LocationId + " resourceId " + iro.ResourceId + " viewCount " +
                    iro.ViewCount + " clickCount " + iro.ClickCount);
                this.Locations.Add(iro);
            }

            return success;
        }


        /// <summary>
        /// Reverses the four stored bytes before BitConverter, turning the big-endian data into
        /// little-endian order. For example, bytes 00 00 00 04 become 04 00 00 00, which ReadInt
        /// reads as 4 on a little-endian machine.
        /// </summary>
        private float ReadFloat(byte[] kr, int adC)
        {
            var buffer = new byte[4];
            for (int n = 0; n < 4; n++)
            {
                buffer[(3 - n)] = kr[adC + n];
            }
            var value = BitConverter.ToSingle(buffer, 0);

            return value;
        }

        /// <summary>
        /// Same byte reversal as ReadFloat, for 32-bit integers.
        /// </summary>
        private int ReadInt(byte[] kr, int adC)
        {
            var buffer = new byte[4];
            for (int n = 0; n < 4; n++)
            {
                buffer[(3 - n)] = kr[adC + n];
            }
            var value = BitConverter.ToInt32(buffer, 0);

            return value;
        }

        /// <summary>
        /// decode the player stats string, and fill the player stats list with statistics read.
        /// </summary>
        /// <returns><c>true</c>, if string was decoded sucessfully, <c>false</c> otherwise.</returns>
        /// <param name="encoded">base64 encoded string</param>
        private bool DecodePlayerStats(string encoded)
        {
            bool success = true;

            // Existing player stats are replaced, not merged with the decoded ones.
            this.PlayerStatsList.Clear();

            string decodedstring = Encoding.UTF8.GetString(Convert.FromBase64String(encoded));
            // Entries are separated by commas, and fields inside an entry by semicolons.
            string[] pss = decodedstring.Split(new char[] { ',' });


            Global.LogCategoryInfo(LogCat.DIGA, "loading " + pss.Length + " player stats");
            foreach (string p in pss)
            {
                // Empty pieces and unparsable entries are logged and skipped, and the method still
                // returns true.
                if (p.Length > 0)
                {
                    PlayerStats stats = PlayerStats.Parse(p);
                    if (stats != null)
                    {
                        this.PlayerStatsList.Add(stats);
                    }
                    else
                    {
                        Global.LogCategoryInfo(LogCat.DIGA, "could not create player stats object");
                    }
                }
                else
                {
                    Global.LogCategoryInfo(LogCat.DIGA, "player stats string is empty");
                }
            }

            return success;
        }

        /// <summary>
        /// Mirror of ReadFloat: native bytes reversed into big-endian order.
        /// </summary>
        private byte[] FloatToBytes(float value)
        {
            Byte[] Obj = new Byte[4];

            Byte[] Ln = BitConverter.GetBytes(value);
            for (int n = 0; n < 4; n++)
            {
                Obj[n] = Ln[(3 - n)];
            }

            return Obj;
        }

        /// <summary>
        /// For example, 4 gives 04 00 00 00 from GetBytes on a little-endian machine, which is
        /// reversed to 00 00 00 04.
        /// </summary>
        private byte[] IntToBytes(Int32 value)
        {
            Byte[] Obj = new Byte[4];

            Byte[] Ln = BitConverter.GetBytes(value);
            for (int n = 0; n < 4; n++)
            {
                Obj[n] = Ln[(3 - n)];
            }

            return Obj;
        }

        /// <summary>
        /// Written as the first command field; commas in it would break parsing.
        /// </summary>
        protected string ProfileName;
        protected bool IsRegistered;

        protected List<PlayerStats> PlayerStatsList = new List<PlayerStats>();

        /// <summary>
        /// Equals IgaSwitchVersion, so DecodeLocationData accepts blocks written with it.
        /// </summary>
        public const int LocationDataVersion = 10;
        protected List<LocationStats> Locations = new List<LocationStats>();

        private bool InitFromCommandString(string command)
        {
            bool success = true;

            // Expects name, flag, ad block, player stats and version.
            string[] num = command.Split(new char[] { ',' });
            if (num.Length != 5)
            {
                Global.LogCategoryError(LogCat.DIGA, "ProfileStats:InitFromCommandString: wrong element count");
                return false;
            }

            Global.LogCategoryInfo(LogCat.DIGA, "loading profile stats for profile '" + num[0] + "'");

            int num2;
            if (!int.TryParse(num[4], out num2))
            {
                Global.LogCategoryError(LogCat.DIGA, "ProfileStats:InitFromCommandString: could not parse player stats version '" + num[4] + "'");
                return false;
            }
            // The literal 2 equals PlayerStatsVersion; any other stats version rejects the whole
            // string.
            if (num2 != 2)
            {
                Global.LogCategoryError(LogCat.DIGA, "ProfileStats:InitFromCommandString: player stats versions do not match");
                return false;
            }

            this.ProfileName = num[0];
            // Any value other than "1" means not registered.
            this.IsRegistered = num[1] == "1";
            if (this.IsRegistered)
            {
                Global.LogCategoryInfo(LogCat.DIGA, "player is registered");
            }

            // The && chain skips player stats decoding once the ad block fails; Create then
            // discards the object.
            success = success && this.DecodeLocationData(num[2]);
            success = success && this.DecodePlayerStats(num[3]);

            return success;
        }
    }
}
