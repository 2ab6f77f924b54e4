/*
 * Tests for the keyframe curves: how FloatCurve, Vector3Curve and ByteCurve store and sample keys,
 * how they write and read their packed byte streams, how Simplify marks keys, and which errors
 * they log on input they cannot encode.
 */
using System.Collections.Generic;
using System.Linq;
using Achievements;
using Achievements3;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>J17: keyframe curves record keys, sample between them and go through their byte streams.</summary>
    public class CurveTests
    {
        [Fact]
        public void CurveRecordsKeysAndSamplesBetweenThem()
        {
            var curve = new FloatCurve();
            curve.AddKey(10, 1f);
            // Keys are added out of order, and the assertion below shows they are kept sorted by
            // frame.
            curve.AddKey(0, 0f);
            curve.AddKey(20, 3f);
            Assert.Equal(new[] { 0, 10, 20 }, curve.Keys.Select(k => k.Frame));
            // Linear between neighbours: frame 5 is halfway from (0, 0) to (10, 1), so 0.5; frame
            // 15 is halfway from 1 to 3, so 2.
            Assert.Equal(0.5f, curve.Sample(5), 5);
            Assert.Equal(1f, curve.Sample(10));
            Assert.Equal(2f, curve.Sample(15), 5);
            // held at the first and last key outside the recording
            Assert.Equal(0f, curve.Sample(-5));
            Assert.Equal(3f, curve.Sample(40));
            var track = new Vector3Curve();
            track.AddKey(0, new Vec3(0f, 0f, 0f));
            track.AddKey(4, new Vec3(4f, -8f, 2f));
            // Frame 1 is a quarter of the way from frame 0 to frame 4, so Y is a quarter of -8,
            // which is -2.
            Assert.Equal(-2f, track.Sample(1).Y, 5);
            Assert.Equal(4f, track.Sample(9).X);
        }

        [Fact]
        public void StreamsRoundTripInHalfFloatAndByteAndByteValuesAreClamped()
        {
            var source = new Vector3Curve();
            source.AddKey(0, new Vec3(1.5f, -2.25f, 100f));
            source.AddKey(3, new Vec3(0.1f, 0f, -7f));
            var bytes = new byte[64];
            int times = 0;
            // Writes the frames first, then the values right after them; the position advances by
            // two, one byte per key.
            source.WriteTimes(ref bytes, ref times);
            int values = times;
            source.Write(ref bytes, ref values, KeyframeCurve.StreamType.ST_HALF);
            // Two time bytes, then 2 keys times 3 components times 2 bytes per half float, which
            // makes 14.
            Assert.Equal(2 + 2 * 3 * 2, values);
            var read = new Vector3Curve();
            // Reads the times from offset 0 and the values from offset 2, for two keys.
            read.ReadFrom(bytes, 0, times, 2, KeyframeCurve.StreamType.ST_HALF);
            Assert.Equal(3, read.Keys[1].Frame);
            Assert.Equal(-2.25f, read.GetKeyValue(0).Y);
            // A half float cannot hold 0.1 exactly, so the check allows a small difference, while
            // -2.25 comes back exact.
            Assert.Equal(0.1f, read.GetKeyValue(1).X, 3);

            var level = new FloatCurve();
            level.AddKey(0, -1f);
            level.AddKey(1, 0.5f);
            level.AddKey(2, 9f);
            var stream = new byte[3];
            int at = 0;
            level.Write(ref stream, ref at, KeyframeCurve.StreamType.ST_BYTE);
            // As a byte, -1 is clamped to 0 and 9 to 255, and 0.5 becomes 127.
            Assert.Equal(new byte[] { 0, 127, 255 }, stream);

            var flags = new ByteCurve();
            flags.AddKey(5, 7);
            flags.AddKey(2, 1);
            var packed = new byte[4];
            int pos = 0;
            flags.WriteTimes(ref packed, ref pos);
            flags.Write(ref packed, ref pos, KeyframeCurve.StreamType.ST_BYTE);
            // Times are written as differences from the previous key: frame 2, then 5 - 2 = 3,
            // followed by the values 1 and 7.
            Assert.Equal(new byte[] { 2, 3, 1, 7 }, packed);
            var back = new ByteCurve();
            back.ReadFrom(packed, 0, 2, 2, KeyframeCurve.StreamType.ST_BYTE);
            Assert.Equal(7, back.GetValue(5));
            // A byte curve holds the earlier key's value: frame 4 lies between the keys at 2 and
            // 5, so it reads 1.
            Assert.Equal(1, back.GetValue(4));
        }

        [Fact]
        public void SimplifyDropsKeysOnAStraightLineAndRepeatedBytes()
        {
            var line = new FloatCurve();
            for (int i = 0; i < 5; i++) line.AddKey(i * 2, i * 0.5f);
            line.Simplify(0.01f);
            // Interior keys on the straight line are marked removed, and the first and last keys
            // are kept.
            Assert.Equal(new[] { false, true, true, true, false }, line.Keys.Select(k => k.Removed));
            var bytes = new ByteCurve();
            foreach (var (frame, value) in new[] { (0, 1), (1, 1), (2, 4), (3, 4) }) bytes.AddKey(frame, (byte)value);
            bytes.Simplify(0f);
            // Only the repeat at frame 1 is removed; frame 3 repeats 4 but is the last key and is
            // kept.
            Assert.Equal(new[] { false, true, false, false }, bytes.Keys.Select(k => k.Removed));
        }

        [Fact]
        public void WritingABytesSignalAsHalfOrAGapOver255FramesLogsAnError()
        {
            var errors = new List<string>();
            System.Action<LogType, string> log = (kind, text) => { if (kind == LogType.Error) errors.Add(text); };
            // Removed in the finally, so the handler never outlives this test, even when a write
            // throws.
            EngineLoop.LogWritten += log;
            try
            {
                var curve = new ByteCurve();
                curve.AddKey(0, 1);
                curve.AddKey(300, 2);
                var bytes = new byte[4];
                int at = 0;
                curve.WriteTimes(ref bytes, ref at);
                curve.Write(ref bytes, ref at, KeyframeCurve.StreamType.ST_HALF);
            }
            finally
            {
                EngineLoop.LogWritten -= log;
            }
            // The gap from frame 0 to frame 300 does not fit the one-byte time difference, so an
            // error is logged.
            Assert.Contains(errors, e => e.Contains("delta[1] > 255 : 300"));
            Assert.Contains(errors, e => e.Contains("byte signal can only be encoded as byte"));
        }
    }
}
