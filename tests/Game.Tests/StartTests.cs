/*
 * Checks start-up helpers without the engine loop: a device-quality section read from XML, the
 * choice of culture, the log ring buffer and the log file writer.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml.Serialization;
using App.Core;
using Xunit;

namespace Game.Tests
{
    /// <summary>J3–J5: configuration sections, culture and the log's ring buffer and file.</summary>
    public class StartTests
    {
        [Fact]
        public void DeviceQualitySectionIsReadFromXmlAndPicksByDeviceThenSpecs()
        {
            const string xml = @"<AppSectionDeviceQuality>
  <Devices><Device Model='Nexus 7'><Quality Level='2' FpsLimit='30' /></Device></Devices>
  <Specs><Spec Cpu='armv7' Width='800' Height='480'><Quality Level='1' /></Spec></Specs>
</AppSectionDeviceQuality>";
            var section = (XmlAppSectionDeviceQuality)new XmlSerializer(typeof(XmlAppSectionDeviceQuality)).Deserialize(new StringReader(xml));

            // The model name matches regardless of case: "NEXUS 7" finds 'Nexus 7'.
            Assert.Equal(30, section.GetQualityByDevice("NEXUS 7").FpsLimit);
            Assert.Null(section.GetQualityByDevice("unknown"));
            // A 1024 by 768 armv7 screen gets the 800 by 480 spec's level 1; a 320 by 240 one gets
            // no spec.
            Assert.Equal(1, section.GetQualityBySpecs("armv7", 0, 1024, 768).Level);
            Assert.Null(section.GetQualityBySpecs("armv7", 0, 320, 240));
        }

        [Fact]
        public void CultureFollowsTheNameThenTheLanguageCodeThenEnglish()
        {
            Assert.Equal("fr-CA", CultureProvider.GetCulture("fr-CA", "de").Name);
            // With no name the language code "de" gives de-DE; an empty name with the unknown code
            // "xx" falls back to en-GB.
            Assert.Equal("de-DE", CultureProvider.GetCulture(null, "de").Name);
            Assert.Equal("en-GB", CultureProvider.GetCulture("", "xx").Name);
        }

        [Fact]
        public void RingBufferKeepsTheNewestLinesAndGroupsRepeats()
        {
            // the buffer keeps the capacity it had when it was first used (200 unless set before)
            LogRingBuffer.IsEnabled = true;
            LogRingBuffer.Reset();
            // Four records, two of them the same line in a row.
            foreach (string line in new[] { "a\r\n", "b\r\n", "b\r\n", "c\r\n" }) LogRingBuffer.Record(line);

            Assert.Equal(4, LogRingBuffer.TotalAdded);
            // The last three lines, with the final line's line break left off.
            Assert.Equal("b\r\nb\r\nc", LogRingBuffer.DumpRecent(3, false));
            // Grouping folds the repeated b into one entry "2x >> b", so three entries reach back
            // to a.
            Assert.Equal("a\r\n2x >> b\r\nc", LogRingBuffer.DumpRecent(3, true));
            // The buffer is static, so it is switched off again for other tests.
            LogRingBuffer.IsEnabled = false;
        }

        [Fact]
        public void LogFileHoldsTheLinesWithTheirKind()
        {
            string path = Path.Combine(Path.GetTempPath(), "game-log-" + Path.GetRandomFileName());
            LogFileWriter.Open(path);
            LogFileWriter.WriteLine("started");
            LogFileWriter.WriteWarning("slow");
            LogFileWriter.WriteError("failed");
            LogFileWriter.Close();
            // Reopened with true, the file keeps its first three lines and the new one is added
            // after them.
            LogFileWriter.Open(path, true);
            // Escape puts '|' before each '[', ']' and '|': "[x]|y" becomes "|[x|]||y".
            LogFileWriter.WriteLine(LogFileWriter.Escape("[x]|y"));
            LogFileWriter.Close();

            Assert.Equal(new[] { "started", "(Warning)slow", "(Error)failed", "|[x|]||y" }, File.ReadAllLines(path));
            File.Delete(path);
        }
    }
}
