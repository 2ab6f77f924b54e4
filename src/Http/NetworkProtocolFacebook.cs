/*
 * DirectProtocol reads its state straight from the Connection, and its Update pumps the
 * Connection; Connect, Close, Open, Retry, Enqueue and ProcessResponse have empty bodies. Most of
 * the class is static serialization for a byte format: one prefix byte followed by UTF-8 fields
 * separated by 0xFF, where a lone 0xFE after the prefix stands for a single empty field. PackList
 * turns items into strings and passes them to Encode, and SplitFields reverses the process.
 * EncodeUtf8 and DecodeUtf8Range hand-code UTF-8 for one-, two- and three-byte sequences only.
 */
using System;
using System.Collections;
using Networking;

namespace Http {
    public class DirectProtocol : ProtocolBase {
        public DirectProtocol(Connection conn, string address, int port) :
            base(conn, address, port) {
        }

        public override void Connect() {
        }

        public override void Close() {
        }

        /// <summary>
        /// Any connection state other than the three listed throws ArgumentOutOfRangeException;
        /// MmxProtocol maps the same case to IDLE instead.
        /// </summary>
        public override ProtocolState GetState() {
            switch (Connection.GetConnectionState()) {
                case ConnectionState.DISCONNECTED:
                    return ProtocolState.IDLE;
                case ConnectionState.CONNECTING:
                    return ProtocolState.CONNECTING;
                case ConnectionState.CONNECTED:
                    return ProtocolState.CONNECTED;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        public override void ProcessResponse(byte[] buffer) {
        }

        public override void Open(bool login) {
        }

        public override void Retry() {
        }

        public override void Enqueue(BatchRequest request) {
        }

        public override void Update() {
            GetConnection().Update();
        }

        #region serialization

        /// <summary>
        /// Each item is turned into text with ToString, so a null item throws before encoding.
        /// </summary>
        public static byte[] PackList(byte pre, ArrayList items) {
            var messages = new string[items.Count];
            for (var i = 0; i < messages.Length; i++)
                messages[i] = items[i].ToString();
            return Encode(pre, messages);
        }

        /// <summary>
        /// Decodes bytes index to index+count-1. Example for two bytes: 0xC3 0xA9 gives ((0xC3
        /// &amp; 0x1F) &lt;&lt; 6) | (0xA9 &amp; 63) = 0xC0 | 0x29 = 0xE9, which is 'é'. Bytes that
        /// match none of the three patterns are skipped without output; this covers stray
        /// continuation bytes, four-byte lead bytes and a lead byte whose continuation bytes lie
        /// past the end of the range.
        /// </summary>
        public static string DecodeUtf8Range(byte[] utf8, int index, int count) {
            var text = new System.Text.StringBuilder();
            var num2 = index + count;
            for (var i = index; i < num2; i++) {
                var num4 = utf8[i] & 0xff;
                if (num4 <= 127) {
                    text.Append((char) num4);
                    continue;
                }

                if ((num4 & 0xe0) == 0xc0 && i + 1 < num2) {
                    var num5 = utf8[i + 1] & 0xff;
                    text.Append((char) (((num4 & 0x1f) << 6) | (num5 & 63)));
                    i++;
                    continue;
                }

                if ((num4 & 0xf0) == 0xe0 && i + 2 < num2) {
                    var num6 = utf8[i + 1] & 0xff;
                    var num7 = utf8[i + 2] & 0xff;
                    // Three-byte form: 4 bits from the lead byte and 6 bits from each of the two
                    // continuation bytes make one 16-bit char.
                    text.Append((char) (((num4 & 0xf) << 12) | (num6 & 63) << 6 | (num7 & 63)));
                    i += 2;
                }
            }

            return text.ToString();
        }

        /// <summary>
        /// Byte 0 is the prefix and is never decoded. The first pass counts 0xFF separators to size
        /// the array (n separators give n+1 fields), and the second pass decodes the span before
        /// each separator. Example: [pre, 'a', 0xFF, 'b'] gives {"a", "b"}.
        /// </summary>
        public static string[] SplitFields(byte[] data) {
            var n = data.Length;
            if (n < 2) return new string[0];
            // Mirrors Encode's special case, so [pre, 0xFE] means one empty string, while [pre]
            // alone gives no fields at all.
            if (n == 2 && data[1] == 0xfe) return new[] {string.Empty};
            var n3 = 1;
            for (var i = 1; i < n; i++)
                if (data[i] == 255)
                    n3++;
            var strings = new string[n3];
            n3 = 0;
            var num3 = 1;
            for (var i = 1; i < n; i++)
                if (data[i] == 255) {
                    strings[n3++] = DecodeUtf8Range(data, num3, i - num3);
                    num3 = i + 1;
                }

            // Decodes the field after the last separator, or the whole body when there is no
            // separator.
            strings[n3] = DecodeUtf8Range(data, num3, n - num3);
            return strings;
        }

        protected string AppendCommand(ClientCommand command) {
            return string.Empty;
        }

        /// <summary>
        /// Allocates 3 bytes per char, the most any single UTF-16 char needs here, then trims to
        /// the bytes actually written. Each char is encoded on its own, so a surrogate pair becomes
        /// two three-byte sequences. Example: 'é' (0xE9) gives 0xC3 0xA9.
        /// </summary>
        public static byte[] EncodeUtf8(string str) {
            var length = str.Length;
            var numArray = new byte[length * 3];
            var num2 = 0;
            for (var i = 0; i < length; i++) {
                var num4 = str[i];
                if (num4 <= 127) {
                    numArray[num2] = (byte) num4;
                    num2++;
                } else if (num4 <= 2047) {
                    numArray[num2] = (byte) (num4 >> 6 & 0x1f | 0xc0);
                    numArray[num2 + 1] = (byte) (num4 & 0x3f | 0x80);
                    num2 += 2;
                } else {
                    numArray[num2] = (byte) (num4 >> 12 & 0xf | 0xe0);
                    numArray[num2 + 1] = (byte) (num4 >> 6 & 0x3f | 0x80);
                    numArray[num2 + 2] = (byte) (num4 & 0x3f | 0x80);
                    num2 += 3;
                }
            }

            var dest = new byte[num2];
            Array.Copy(numArray, 0, dest, 0, num2);
            return dest;
        }

        /// <summary>
        /// With no messages the result is [pre]. A single empty message gives [pre, 0xFE], so it
        /// stays distinct from an empty list. Otherwise the first pass encodes each message and
        /// adds one separator byte between neighbours, and the second pass copies. Example: {"a",
        /// "b"} gives length 1+1+1+1 = 4: [pre, 0x61, 0xFF, 0x62].
        /// </summary>
        private static byte[] Encode(byte pre, string[] messages) {
            if (messages.Length == 0) return new[] {pre};
            if (messages.Length == 1 && messages[0].Length == 0) return new byte[] {pre, 0xfe};
            var numArray = new byte[messages.Length][];
            var num = 0;
            for (var i = 0; i < messages.Length; i++) {
                numArray[i] = EncodeUtf8(messages[i]);
                if (i != 0) num++;
                num += numArray[i].Length;
            }

            var buffer = new byte[1 + num];
            buffer[0] = pre;
            var destinationIndex = 1;
            for (var i1 = 0; i1 < messages.Length; i1++) {
                if (i1 != 0) {
                    buffer[destinationIndex] = 0xff;
                    destinationIndex++;
                }

                var length = numArray[i1].Length;
                Array.Copy(numArray[i1], 0, buffer, destinationIndex, length);
                destinationIndex += length;
            }

            return buffer;
        }

        #endregion
    }
}
