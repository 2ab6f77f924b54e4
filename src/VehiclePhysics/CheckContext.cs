/*
 * Supplies per-run settings to the check runner: fixed credential strings, a run identifier
 * created on first read and then cached, and virtual hooks that subclasses override for setup,
 * teardown and the cancel-matching text. It also holds a static table of device serials, each
 * tagged with a kind.
 */
using System;

namespace VehiclePhysics
{
    public class CheckContext
    {
        private string package;
        public string Email
        {
            get { return "a@b.com"; }
        }
        public string Password
        {
            get { return "123456"; }
        }
        public string RunId
        {
            get
            {
                // The first read builds the id from the last ten digits of the current UTC tick
                // count, for example ticks "638400000012345678" give "RC_0012345678". The result
                // is cached in the field, so every later read returns the same id.
                if (string.IsNullOrEmpty(package))
                {
                    package = DateTime.UtcNow.Ticks.ToString();
                    package = "RC_" + package.Substring(package.Length - 10);
                }
                return package;
            }
        }

        /// <summary>
        /// CheckRunner.Update treats a non-null result as text to look for in the last logged
        /// error. A match cancels the run instead of failing it, and null turns that check off.
        /// </summary>
        public virtual string DescribeTarget()
        {
            return null;
        }
        public virtual void Teardown()
        {
        }
        public virtual void Setup()
        {
        }

        /// <summary>
        /// The first entry sets no Kind, so it takes the enum default, Unspecified.
        /// </summary>
        public static readonly DeviceEntry[] DeviceEntries = new[]
            {
                new DeviceEntry {Serial = "0280408142201297" },
                new DeviceEntry {Serial = "HT041PL12766", Kind = CheckContext.DeviceKind.First},
                new DeviceEntry {Serial = "0146B00002017008", Kind = CheckContext.DeviceKind.Second},
                new DeviceEntry {Serial = "4df1ba312a345f47", Kind = CheckContext.DeviceKind.Third},
                new DeviceEntry {Serial = "SH0BMRT04900", Kind = CheckContext.DeviceKind.Fourth}
            };

        public struct DeviceEntry
        {
            public DeviceKind Kind;
            public string Serial;
        }

        public enum DeviceKind
        {
            Unspecified,
            First,
            Second,
            Third,
            Fourth
        }
    }
}
