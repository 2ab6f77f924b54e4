/*
 * Runs a packet connection over repeated GET requests with UnityEngine.WWW against a "mux?"
 * endpoint. Open resets the session and issues an open request; the caller then polls Update,
 * which in CONNECTING waits for an "open<id>" reply (at most five attempts) and in CONNECTED keeps
 * one send and one blocking receive outstanding. Outgoing packets carry sendSequence, may pass
 * through the crypto session, and are encoded into the URL. "data" replies hold length-prefixed
 * packets that are queued for Receive. Opened, failed and closed events are passed to the owner
 * State.
 */
using App.Configuration;
using App.Core;
using Http;
using AppConfig;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

namespace Networking
{
	///<summary>Connection over a polling web server, using WWW requests</summary>
	public class WwwConnection : Connection
	{
		/// <summary>
		/// Open must run before SendBinary or Receive, since it creates the queues they use.
		/// </summary>
		public WwwConnection (State parent)
		{
			owner = parent;
			SetConnectionState (ConnectionState.DISCONNECTED);
		}

        [System.Runtime.CompilerServices.SpecialName]
		public State GetOwner ()
		{
            return owner;
		}

        [System.Runtime.CompilerServices.SpecialName]
		public ConnectionState GetConnectionState ()
		{
            return state;
		}

        [System.Runtime.CompilerServices.SpecialName]
		private void SetConnectionState (ConnectionState newState) { state = newState; }

		///<summary>Open the connection to the given host.</summary>
		public void Open (string host, int index, bool use_tls, object data, object crypto)
		{
			this.host = host;
			this.index = index;
			cryptoData = data;
			// An object that is not a CryptoSession becomes null, which selects the plain "open"
			// path and skips the crypto steps.
			this.crypto = crypto as CryptoSession;

			SetConnectionState (ConnectionState.CONNECTING);
			sessionId = 0;
			sendSequence = 0;
			receiveSequence = 0;
			connectAttempts = 0;
			closeRequested = false;

			baseUrl = (use_tls ? "https://" : "http://") + this.host + "/" + "mux?";
			receivedPackets = new PacketQueue();
			sendQueue = new List<byte[]>();

			// Receive holds back packets until this time, which is pushed by the configured
			// simulated network delay.
			receiveReadyTime = Global.RealtimeSeconds() + Global.DialogSettings().GsSimulateNetworkDelay;

			StartConnect ();
		}

		///<summary>Close the connection.</summary>
		public void Cancel ()
		{
			closeRequested = true;
		}

		///<summary>Return next received packet or null if none is available,
		/// packets in same order as the send calls on the other end</summary>
		public byte[] Receive ()
		{
			// Returns null before the delay passes, even when packets are waiting.
			if (receiveReadyTime > Global.RealtimeSeconds ())
			{
				return null;
			}
			if (!receivedPackets.HasPackets ())
			{
				return null;
			}
			return receivedPackets.Dequeue ();
		}

		///<summary>Queue text to be sent when the pending send is done, send in same order</summary>
		public void SendText (string data)
		{
			byte[] bytes = System.Text.Encoding.UTF8.GetBytes (data);
			SendBinary (bytes);
		}

		///<summary>Queue data to be sent when the pending send is done, send in same order</summary>
		public void SendBinary (byte[] data)
		{
			// Only one send is in flight at a time: later data waits in sendQueue until UpdateSend
			// sees "ok".
			if (sendRequest != null)
			{
				sendQueue.Add (data);
			}
			else
			{
				SendPacket (data);
			}

			receiveReadyTime = Global.RealtimeSeconds () + Global.DialogSettings().GsSimulateNetworkDelay;
		}

		///<summary>Update the connection state, a sort of state machine.</summary>
		public bool Update()
		{
			// Only CONNECTING and CONNECTED do work; DISCONNECTED is idle, and the result is
			// always true.
			switch (GetConnectionState())
			{
				case ConnectionState.CONNECTING:
					UpdateConnecting();
					break;
				case ConnectionState.CONNECTED:
					UpdateConnected();
					break;
			}
			return true;
		}

		///<summary>Send the close request immediately.</summary>
		public void Close ()
		{
			SendClose ();
		}

		///<summary>Drop the pending send request.</summary>
		public void ResetRetry ()
		{
			// Dropping the request does not advance sendSequence, so the next packet goes out
			// under the same number.
			sendRequest = null;
		}

		///<summary>Dispose all pending requests.</summary>
		public void Reset ()
        {
            // Disposes whichever requests exist; the references stay set.
            if (openRequest != null)
			    openRequest.Dispose ();
            if (receiveRequest != null)
                receiveRequest.Dispose ();
            if (sendRequest != null)
			    sendRequest.Dispose ();
		}

		public static void LogHexDump (string firstPrefix, string nextPrefix, byte[] buf)
		{
			LogHexDumpRange (firstPrefix, nextPrefix, buf, buf.Length);
		}

		///<summary>Log buffer as hex dump with an ascii column</summary>
		public static void LogHexDumpRange (string firstPrefix, string nextPrefix, byte[] buf, int len)
		{
			// Each row covers 16 bytes: an ASCII column, then hex with a space after every fourth
			// byte index.
			for (int i = 0; i < len; i += HexDumpWidth)
			{
				StringBuilder builder = new StringBuilder();
				builder.Append ((i == 0) ? firstPrefix : nextPrefix);

				for (int j = i; j < i + HexDumpWidth; ++j)
				{
					if (j >= len)
						builder.Append (" ");
					else
					{
						char c = (char)buf[j];
						if (c >= 32 && c <= 255)
							builder.Append (c);
						else
							builder.Append (".");
					}
				}
				builder.Append (" ");

				for (int j = i; j < i + HexDumpWidth; ++j)
				{
					if (j >= len)
						builder.Append ("  ");
					else
					{
						int c = buf[j] & 0xff;
						// Since HexDumpWidth is 16, division and remainder give the two nibbles:
						// 74 gives 4 and 10, printed "4A".
						builder.Append (HexDigits[c / HexDumpWidth]);
						builder.Append (HexDigits[c % HexDumpWidth]);
					}
					if ((j % 4) == 3)
						builder.Append (" ");
				}

				Global.LogCategoryInfo (LogCat.NETWORK_RAW, builder.ToString (), null);
			}
		}

		/// <summary>
		/// Server replies are recognised by ASCII prefix only: "close", "data", "ok" and "open".
		/// </summary>
		private static readonly byte[] CloseToken = new System.Text.ASCIIEncoding ().GetBytes ("close");

        private static readonly byte[] DataToken = new System.Text.ASCIIEncoding().GetBytes("data");

		private static readonly byte[] OkToken = new System.Text.ASCIIEncoding ().GetBytes ("ok");

		private static readonly byte[] OpenToken = new System.Text.ASCIIEncoding ().GetBytes ("open");

		/// <summary>
		/// Returns false when data is shorter than prefix; otherwise it compares the leading bytes.
		/// </summary>
		private static bool StartsWith (byte[] data, byte[] prefix)
		{
			var buffer = data;
			if (buffer.Length < prefix.Length)
			{
				return false;
			}
			return !prefix.Where ((t, i) => buffer [i] != t).Any ();
		}

		///<summary>Send the close request</summary>
		private void SendClose ()
		{
			// Only valid while CONNECTED. It replaces sendRequest, so an in-flight send is
			// abandoned, and UpdateSend then handles the reply to "close&<sessionId>".
			if (GetConnectionState() != ConnectionState.CONNECTED)
			{
				Global.Fail ("ScriptConnectionWww.Close: invalid state " + GetConnectionState());
				return;
			}

			sendTimeout = Global.RealtimeSeconds () + 120;
			sendRequest = new UnityEngine.WWW (baseUrl + "close" + "&" + sessionId);
			LogClosed ();
		}

		///<summary>Start get request</summary>
		private void StartReceive ()
		{
			// Only one receive may be outstanding. The 120-second deadline set here also covers
			// retries, because SendReceiveRequest does not reset it.
			if (receiveRequest != null)
			{
				Global.Fail ("ScriptConnectionWww.Receive: already receiving");
				SendClose ();
				return;
			}
			receiveCounter = 0;
			receiveTimeout = Global.RealtimeSeconds () + 120;
			SendReceiveRequest ();
		}

        private const int TimeoutSeconds = 120;

        private const int MaxConnectAttempts = 5;

        private const string HexDigits = "0123456789ABCDEF";

        private const int HexDumpWidth = 16;

        private const int MaxPacketSize = 1024;

        ///<summary>How long to wait between ping attempts</summary>
		private const double PingIntervalSeconds = 30;

		///<summary>Start send request</summary>
		private void SendPacket (byte[] data)
		{
			if (GetConnectionState() != ConnectionState.CONNECTED)
			{
				Global.Fail ("ScriptConnectionWww.SendPacket: invalid state " + GetConnectionState());
				return;
			}

			// The limit applies to the caller's bytes before crypto and encoding; a larger packet
			// fails and closes the connection.
			if (data.Length > MaxPacketSize)
			{
				Global.Fail ("ScriptConnectionWww.SendPacket: packet size > " + MaxPacketSize);
				SendClose ();
				return;
			}

			StringBuilder builder = new StringBuilder (baseUrl, 65536);

			LogOutgoing (data);
			// LogOutgoing runs before crypto.A, so the raw log shows the bytes as the caller gave
			// them.
			if (crypto != null)
			{
				data = crypto.A (data, sendSequence);
			}

			// Example: sessionId 42 and sendSequence 7 give "send&42&7&*" followed by the encoded
			// bytes.
			builder.Append ("send" + "&");
			builder.Append (sessionId);
			builder.Append ("&");
			builder.Append (sendSequence);
			builder.Append ("&" + "*");

			AppendEncoded (builder, data, 0, data.Length);

			// The deadline is not moved by the retries in UpdateSend, so 120 seconds bounds the
			// whole send.
			sendTimeout = Global.RealtimeSeconds () + 120;
			sendRequest = new UnityEngine.WWW (builder.ToString ());
		}

		private static void AppendChar (StringBuilder builder, int c)
		{
			// Only the low six bits count. 0-9 map to digits, 10-35 to 'A'-'Z', 36-61 to 'a'-'z',
			// 62 to '.' and 63 to '-'.
			c &= 0x3f;
			if (c >= 0 && c <= 9)
			{
				builder.Append ((char)('0' + c));
			}
			else if (c >= 10 && c <= 35)
			{
				builder.Append ((char)('A' + (c - 10)));
			}
			else if (c >= 36 && c <= 61)
			{
				builder.Append ((char)('a' + (c - 36)));
			}
			else if (c == 62)
			{
				builder.Append ('.');
			}
			else
			{
				builder.Append ('-');
			}
		}

		///<summary>Base64 encode to specified builder</summary>
		private static void AppendEncoded (StringBuilder builder, byte[] array, int pos, int n)
		{
			// Three bytes become four characters with no padding; a remainder of 2 bytes gives 3
			// characters and 1 byte gives 2. Example: 01 02 03 gives 0, 16, 8, 3, that is "0G83".
			while (n >= 3)
			{
				int first = array[pos++] & 0xff;
				int second = array[pos++] & 0xff;
				int third = array[pos++] & 0xff;
				AppendChar (builder, first >> 0x2);
				AppendChar (builder, first << 4 | (second >> 4));
				AppendChar (builder, second << 2 | (third >> 6));
				AppendChar (builder, third);
				n -= 3;
			}

			if (n == 2)
			{
				int first = array[pos++] & 0xff;
				int second = array[pos] & 0xff;
				AppendChar (builder, first >> 0x2);
				AppendChar (builder, first << 4 | (second >> 4));
				AppendChar (builder, second << 2);
			}
			else if (n == 1)
			{
				int first = array[pos] & 0xff;
				AppendChar (builder, first >> 0x2);
				AppendChar (builder, first << 4);
			}
		}

		private void LogClosed ()
		{
			if (!Global.IsLogCategoryEnabled (LogCat.NETWORK_RAW))
			{
				return;
			}
			Global.LogCategoryInfo (LogCat.NETWORK_RAW, "CLOSED", null);
		}

		private void LogIncoming (byte[] data)
		{
			if (!Global.IsLogCategoryEnabled (LogCat.NETWORK_RAW))
			{
				return;
			}
			LogHexDump (" IN ", "  + ", data);
		}

		private void LogOutgoing (byte[] data)
		{
			if (!Global.IsLogCategoryEnabled (LogCat.NETWORK_RAW))
			{
				return;
			}
			LogHexDump ("OUT ", "  + ", data);
		}

		private void NotifyClosed (bool force)
		{
			// The server-initiated close passes true; timeouts and unknown replies pass false.
			State.Get<StateConnectionManager>().RemoveByConnection (this);
			GetOwner().A (new ConnectionClosedEvent (force), true, true);
		}

		///<summary>Parse ascii integer at 'pos' until a non-digit</summary>
		private static long ParseLong (byte[] data, int pos)
		{
			long ret = 0;
			// Reads digits up to the first non-digit: "open123" from offset 4 gives 123. No digits
			// gives 0, which UpdateConnecting treats as a failed open.
			for (; pos < data.Length && (data[pos] >= '0' && data[pos] <= '9'); pos++)
			{
				ret *= 10;
				ret += (data[pos] - '0');
			}
			return (ret > 0) ? ret : 0;
		}

		///<summary>Start connecting to the target host</summary>
		private void StartConnect ()
		{
			// After five attempts, the sixth call reports ConnectionFailedEvent and disconnects
			// instead of retrying.
			if (connectAttempts >= 5)
			{
				GetOwner ().A (new ConnectionFailedEvent (), true, true);
				SetConnectionState (ConnectionState.DISCONNECTED);
				Global.LogCategoryError (LogCat.NETWORK, "ConnectionWww: connecting to " + host + " (Index " + index + ") failed", null);
				return;
			}
			++connectAttempts;
			// Also starts the idle timer that UpdateConnected uses for pings.
			lastActivityTime = Global.RealtimeSeconds ();

			var random = new System.Random ();
			long key = random.Next ();
			// Two Random.Next values form the high and low 32 bits: 1 and 2 give 4294967298.
			key = (key << 32) + random.Next ();

			if (key < 0)
				key = -key;

			StringBuilder builder = new StringBuilder (baseUrl, 65536);
			// The plain form is "open&<index>&<key>". The crypto form is
			// "cryptoopen&<index>&<key>", an optional "&<packet>", then "&$", after which crypto.A
			// gets the builder and cryptoData.
			if (crypto == null)
			{
				builder.Append ("open" + "&");
				builder.Append (index);
				builder.Append ("&");
				builder.Append (key);
			}
			else
			{
				string packet = crypto.A ();
				builder.Append ("cryptoopen" + "&");
				builder.Append (index);
				builder.Append ("&");
				builder.Append (key);
				if (packet != null)
				{
					builder.Append ("&");
					builder.Append (packet);
				}
				builder.Append ("&$");
				crypto.A (builder, cryptoData);
			}

			Global.LogCategoryInfo (LogCat.NETWORK, "ConnectionMux: opening connection: " + builder, null);
			openRequest = new UnityEngine.WWW (builder.ToString ());
		}

		///<summary>Start blocking receive request</summary>
		private void SendReceiveRequest ()
		{
			// Always "1"; the URL is "receive&<session>&<receiveSequence>&1&<counter>", and the
			// counter makes each retry's URL distinct.
			bool blocking = true;
			StringBuilder builder = new StringBuilder (baseUrl, 65536);
			builder.Append ("receive" + "&");
			builder.Append (sessionId);
			builder.Append ("&");
			builder.Append (receiveSequence);
			builder.Append ("&");
			builder.Append (blocking ? "1" : "0");
			builder.Append ("&" + receiveCounter++);

			if (Global.IsLogCategoryEnabled (LogCat.NETWORK_RAW))
				Global.LogCategoryInfo (LogCat.NETWORK_RAW, "REQUEST " + builder, null);

			receiveRequest = new UnityEngine.WWW (builder.ToString ());
		}

		///<summary>Update the connection state, a sort of state machine.</summary>
		private void UpdateConnected ()
		{
			// The ping is an empty packet sent after 30 seconds with no acknowledged send, and
			// only when no send is in flight.
			byte[] ping = new byte[0];
			double current = Global.RealtimeSeconds () - lastActivityTime;

			if ((current > PingIntervalSeconds) && sendRequest == null)
			{
				if (Global.IsLogCategoryEnabled (LogCat.NETWORK_RAW))
					Global.LogCategoryInfo (LogCat.NETWORK_RAW, "sending ping", null);
				SendBinary (ping);
			}

			// Each frame does at most one of these. An in-flight send comes first, a close waits
			// until no send is pending, and queued data goes out FIFO.
			if (sendRequest != null)
			{
				UpdateSend ();
			}
			else if (closeRequested)
			{
				SendClose ();
			}
			else if (sendQueue.Count > 0)
			{
				SendPacket (sendQueue.First ());
				sendQueue.RemoveAt (0);
			}

			// Keeps a blocking receive outstanding at all times while connected.
			if (receiveRequest == null)
				StartReceive ();

			UpdateReceive ();
		}

		///<summary>Update state while connecting</summary>
		private void UpdateConnecting ()
		{
			// A transport error counts as an attempt and retries through StartConnect.
			if (openRequest.error != null)
			{
				Global.LogCategoryWarning (LogCat.NETWORK, "connecting attempt " + connectAttempts + " of " + 5 + " failed, error " + openRequest.error + ", url=" + openRequest.url, null);
				StartConnect ();
				return;
			}

			if (openRequest.isDone)
			{
				var web = openRequest;

				byte[] data = web.bytes;
				LogIncoming (data);

				// Success needs a reply that starts with "open" and a nonzero session id, such as
				// "open57".
				if (data != null && StartsWith (data, OpenToken))
				{
					if (  (sessionId = ParseLong (data, OpenToken.Length)) != 0)
					{
						// good
						Global.LogCategoryInfo (LogCat.NETWORK, "ConnectionMux: open succeeded", null);
						GetOwner().A (new ConnectionOpenedEvent (), true, true);
						SetConnectionState (ConnectionState.CONNECTED);
						openRequest = null;
						return;
					}
				}

				// bad
				openRequest = null;

				SetConnectionState (ConnectionState.DISCONNECTED);
				GetOwner().A (new ConnectionFailedEvent (), true, true);

				Global.LogCategoryError (LogCat.NETWORK, "ConnectionWww: connecting to " + host + " (Index " + index + ") failed, invalid response", null);
			}
		}

		///<summary>Update the pending receive request; check timeout and store received packets</summary>
		private void UpdateReceive ()
		{
			// The deadline is checked before the request state, so a request that never finishes
			// still ends the connection.
			if (receiveTimeout < Global.RealtimeSeconds ())
			{
				receiveRequest = null;
				Global.LogCategoryError (LogCat.NETWORK, "receive request timed out", null);
				NotifyClosed (false);
				SetConnectionState (ConnectionState.DISCONNECTED);
				return;
			}

			if (receiveRequest.error != null)
			{
				Global.LogCategoryInfo (LogCat.NETWORK, "request '" + receiveRequest.url + "' failed: " + receiveRequest.error + ", trying again", null);
				// Retries with a new request and the same receiveSequence; the old reference is
				// replaced.
				SendReceiveRequest ();
				return;
			}

			if (!receiveRequest.isDone)
			{
				return;
			}

			byte[] data = receiveRequest.bytes;
			if (data != null && StartsWith (data, CloseToken))
			{
				Global.LogCategoryError (LogCat.NETWORK, "closed by server", null);
				SetConnectionState (ConnectionState.DISCONNECTED);
				NotifyClosed (true);
				return;
			}

            if (data != null && StartsWith(data, DataToken))
			{
				int pos = DataToken.Length;
				while (true)
                {
					if (pos + 2 > data.Length)
						break;
					// Records are a 2-byte little-endian length and then the payload: "data"
					// followed by 03 00 'a' 'b' 'c' gives one 3-byte packet. A truncated trailing
					// record is ignored.
					int sz = ((int)data[pos + 0] & 0xff) + ((int)data[pos + 1] & 0xff) * 256;
					if (pos + 2 + sz > data.Length)
						break;
					var buf = new byte[sz];
					for (int i = 0; i < sz; ++i)
						buf[i] = data[pos + 2 + i];
					if (crypto != null)
						buf = crypto.a (buf, receiveSequence);
					LogIncoming (buf);
					receivedPackets.Enqueue (buf);
					// receiveSequence counts every packet taken; the next receive URL sends it,
					// and crypto.a gets it per packet.
					++receiveSequence;
					pos += 2 + sz;
				}

				// Clearing the request lets the next UpdateConnected start a new receive; a bare
				// "data" reply yields no packets.
				receiveRequest = null;
				return;
			}

			Global.LogCategoryError (LogCat.NETWORK, "unknown server response", null);
			SetConnectionState (ConnectionState.DISCONNECTED);
			NotifyClosed (false);
		}

		///<summary>Update the pending send request; check timeout and retry until it is acknowledged</summary>
		private void UpdateSend ()
		{
			if (sendTimeout < Global.RealtimeSeconds ())
			{
				sendRequest = null;
				Global.LogCategoryError (LogCat.NETWORK, "send request timed out", null);
				NotifyClosed (false);
				SetConnectionState (ConnectionState.DISCONNECTED);
				return;
			}

			if (sendRequest.error != null)
			{
				// Resends the same URL, with the same sequence, without moving sendTimeout.
				sendRequest = new UnityEngine.WWW (sendRequest.url);
				Global.LogCategoryInfo (LogCat.NETWORK, "request failed '" + sendRequest.error + "', trying again", null);
				return;
			}

			if (!sendRequest.isDone)
			{
				return;
			}

            byte[] data = sendRequest.bytes;
			if (data != null && StartsWith (data, OkToken))
			{
				// Only "ok" advances sendSequence and the idle timer; "close" or any other reply
				// ends the connection.
				++sendSequence;

				sendRequest = null;
				lastActivityTime = Global.RealtimeSeconds ();
				return;
			}
			else if (data != null && StartsWith (data, CloseToken))
			{
				Global.LogCategoryError (LogCat.NETWORK, "connection closed by server", null);
			}
			else
			{
				Global.LogCategoryError (LogCat.NETWORK, "unknown server response", null);
			}

			SetConnectionState (ConnectionState.DISCONNECTED);
			NotifyClosed (false);
		}

		///<summary>Growable packet queue</summary>
		private class PacketQueue
        {
			private byte[][] packets;
			private int count;

			public PacketQueue ()
			{
				// FIFO on an array that starts at 10 slots and doubles when full. Dequeue shifts
				// every entry down, and callers check HasPackets first.
				packets = new byte[10][];
				count = 0;
			}

			public void Enqueue (byte[] data)
			{
				if (count >= packets.Length)
				{
					var narray = new byte[packets.Length * 2][];
					for (int i = 0; i < packets.Length; ++i)
						narray[i] = packets[i];
					packets = narray;
				}
				packets[count++] = data;
			}

			public byte[] Dequeue ()
			{
				var ret = packets [0];
				for (int i = 0; i < count - 1; ++i)
					packets [i] = packets [i + 1];
				count--;
				return ret;
			}

			public bool HasPackets ()
			{
				return (count > 0);
			}
		}

		private CryptoSession crypto;
		private object cryptoData;
		private int connectAttempts;
		private double lastActivityTime;
		/// <summary>
		/// Zero until the open reply is parsed, and reset by Open.
		/// </summary>
		private long sessionId;

		private UnityEngine.WWW openRequest;
		private string host;
		private int index;

		private UnityEngine.WWW receiveRequest;
		private double receiveTimeout;
		private int receiveSequence;
		/// <summary>
		/// Reset per StartReceive and incremented for each receive URL, retries included.
		/// </summary>
		private int receiveCounter;

		private UnityEngine.WWW sendRequest;
		private List<byte[]> sendQueue;
		private int sendSequence;
		private double sendTimeout;

		private double receiveReadyTime;

		private string baseUrl;
		private PacketQueue receivedPackets;

		/// <summary>
		/// Set by Cancel; UpdateConnected sends the close only once no send is in flight.
		/// </summary>
		private bool closeRequested;

		private State owner;

		private ConnectionState state;
	}
}
