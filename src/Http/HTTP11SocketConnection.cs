/*
 * Performs a single HTTP/1.1 GET or POST over a raw TCP socket with the asynchronous Begin/End
 * socket calls, and reports the result through polling accessors. Start builds the request bytes
 * and a queue of endpoints; ConnectNext takes the next endpoint, and OnConnect, OnSend and
 * OnReceive then start each other as callbacks. Each received block is appended to one buffer, and
 * ProcessHeader parses the status line and headers once the blank line arrives. ProcessBody then
 * picks chunked, Content-Length or read-until-close framing. Every failure goes through SetError,
 * which also marks the request done, so callers poll IsDone and then read the body or the error.
 */
using App.Core;
using AppConfig;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Http
{
	///<summary>Create an asynchronous HTTP connection</summary>
	public class HttpRequest : Networking.ConnectionRequest
	{
		///<summary>Received data</summary>
		private byte[] received;

		///<summary>Read position in the chunked body</summary>
		private int chunkPos;

		/// <summary>
		/// Full request bytes, built once by BuildRequest and sent with a single BeginSend.
		/// </summary>
		private byte[] request;

		private byte[] body;

		/// <summary>
		/// Non-null once a connection attempt has begun; Start uses this to refuse a second start.
		/// </summary>
		private System.Net.Sockets.Socket socket;

		///<summary>Resolved ips in order of priority</summary>
		private List<System.Net.IPAddress> addresses;

		///<summary>Resolved port in order of priority</summary>
		private List<int> ports;

		/// <summary>
		/// Fixed 64 KiB block reused by every BeginReceive; OnReceive copies the new bytes out
		/// before issuing the next receive, which overwrites it.
		/// </summary>
		private byte[] receiveBuffer = new byte[65536];

		///<summary>Received chunks</summary>
		private List<byte[]> chunks;

		private string error;

		/// <summary>
		/// Holds the HTTP status for a non-200 response and -1 for every other failure.
		/// </summary>
		private int errorCode;

		private bool chunked;

		/// <summary>
		/// Set both by SetError and by successful completion; the socket callbacks write it while
		/// callers poll it.
		/// </summary>
		private bool done;

		private bool errorLogged;

		/// <summary>
		/// Set when the response has no Content-Length header; the body is then everything after
		/// the header once the server closes.
		/// </summary>
		private bool readUntilClose;

		/// <summary>
		/// Stays null until a complete header has been parsed; OnReceive uses this to know the
		/// header is still pending.
		/// </summary>
		private Dictionary<string, string> headers;

		/// <summary>
		/// Offset in received just past the blank line that ends the header.
		/// </summary>
		private int bodyStart;

		private System.UriBuilder uriBuilder;

		///<summary>Override ip which is tried before the uri host</summary>
		private string overrideIp = string.Empty;

		private int overridePort;

		public HttpRequest ()
		{
			AssetLoader.A (out overrideIp, out overridePort);
		}

		/// <summary>
		/// Null until the request completes without error.
		/// </summary>
		[System.Runtime.CompilerServices.SpecialName]
		public byte[] GetResponseBody ()
		{
			return body;
		}

		[System.Runtime.CompilerServices.SpecialName]
		public string GetErrorMessage ()
		{
			// The first read of the message also writes the raw received data to the log.
			LogErrorOnce ();
			return error;
		}

		[System.Runtime.CompilerServices.SpecialName]
		public int GetErrorCode ()
		{
			return errorCode;
		}

		[System.Runtime.CompilerServices.SpecialName]
		public bool IsDone ()
		{
			// Also triggers the one-time error logging, so a polling loop logs a failure only
			// once.
			LogErrorOnce ();
			return done;
		}

		///<summary>Start asynchronous HTTP request, POST if data is given</summary>
		public void Start (string uri, byte[] data)
		{
			uriBuilder = new System.UriBuilder (uri);
			// Only plain http is accepted, so an https uri ends immediately with error code -1 and
			// done set.
			if (!uriBuilder.Scheme.Equals ("http", StringComparison.OrdinalIgnoreCase))
			{
				SetError ("invalid uri scheme " + uri, -1);
				return;
			}

			BuildRequest (data);

			// A second Start on the same instance only logs and returns, leaving the first
			// connection running.
			if (socket != null)
			{
				Global.LogError ("request already started", null);
				return;
			}

			addresses = new List<System.Net.IPAddress> ();
			ports = new List<int> ();

			try
			{
				// The override endpoint is queued first, so it is tried before the uri host, and
				// the uri host is the fallback if it fails.
				if (!string.IsNullOrEmpty (overrideIp))
				{
					addresses.Add (System.Net.IPAddress.Parse (overrideIp));
					ports.Add (overridePort);
				}
				// IPAddress.Parse accepts only literal addresses, so a host name throws and ends
				// as an error with code -1 instead of being resolved.
				addresses.Add (System.Net.IPAddress.Parse (uriBuilder.Host));
				ports.Add (uriBuilder.Port);
			}
			catch (Exception ex)
			{
				SetError (ex.GetType ().Name + ": " + ex.Message, -1);
				return;
			}

			ConnectNext ();
		}

		///<summary>Start asynchronous HTTP GET</summary>
		public void Start (string hostname)
		{
			Start (hostname, null);
		}

		private void ConnectNext ()
		{
			// Pops the front of both lists together to keep each IP paired with its port;
			// OnConnect checks Count before calling this again.
			var ip = addresses [0];
			var port = ports [0];
			addresses.RemoveAt (0);
			ports.RemoveAt (0);

			var ep = new System.Net.IPEndPoint (ip, port);
			// Each attempt creates a new IPv4 socket and replaces the field.
			socket = new System.Net.Sockets.Socket (System.Net.Sockets.AddressFamily.InterNetwork, System.Net.Sockets.SocketType.Stream, System.Net.Sockets.ProtocolType.Tcp);
			socket.BeginConnect (ep, OnConnect, null);
		}

		///<summary>Check for consumable http header in read buffer</summary>
		private string ReadHeader ()
		{
            // Scans received from the start each time, so the header is found as soon as the blank
            // line arrives, however many receives it took.
            int posAttr = IndexOf("\r\n\r\n", received);
			if (posAttr < 0)
			{
				return null;
			}

			byte[] attrs = new byte[posAttr];
            Array.Copy(received, attrs, posAttr);
			// Adding 4 skips the CRLFCRLF; a blank line found at 120 puts the body at 124.
			bodyStart = posAttr + 4;

			return System.Text.Encoding.ASCII.GetString (attrs);
		}

		///<summary>Search array for first occurrence of a string</summary>
		private int IndexOf (string text, byte[] data, int pos = 0)
		{
			var needle = System.Text.Encoding.ASCII.GetBytes (text);
			// The loop stops at the last index where the whole needle still fits, so data shorter
			// than the needle returns -1; pos lets the chunk parser resume mid-buffer.
			for (int i = pos; i <= data.Length - needle.Length; ++i)
			{
				// Compares each needle byte with data at i+j, and a match is a position with no
				// mismatching byte.
				bool found = !needle.Where ((t, j) => data [i + j] != t).Any ();

				if (found)
				{
					return i;
				}
			}
			return -1;
		}

		///<summary>Build http request, with or without post data</summary>
		private void BuildRequest (byte[] postData)
		{
			System.Text.StringBuilder builder = new System.Text.StringBuilder ();
			if (postData == null)
			{
				builder.Append ("GET ");
				builder.Append (uriBuilder.Uri);
				builder.Append (" HTTP/1.1" + "\r\n" + "Host: ");
				builder.Append (uriBuilder.Host);
				if (uriBuilder.Port != 80)
				{
					builder.Append (":");
					builder.Append (uriBuilder.Port);
				}
				builder.Append ("\r\n"+"\r\n");

				byte[] send = System.Text.Encoding.ASCII.GetBytes (builder.ToString ());

				request = new byte[send.Length];
                Array.Copy(send, 0, request, 0, send.Length);
			}
			else
			{
				builder.Append ("POST ");
				builder.Append (uriBuilder.Uri);
				builder.Append (" HTTP/1.1" + "\r\n" + "Host: ");
				builder.Append (uriBuilder.Host);
				if (uriBuilder.Port != 80)
				{
					builder.Append (":");
					builder.Append (uriBuilder.Port);
				}
				builder.Append ("\r\n");
				// Post data is declared as form-urlencoded, with Content-Length set to its byte
				// count, and is appended unchanged after the blank line.
				builder.Append ("Content-Type: application/x-www-form-urlencoded" + "\r\n");
				builder.Append ("Content-Length: ");
				builder.Append (postData.Length);
				builder.Append ("\r\n" + "\r\n");

				byte[] send = System.Text.Encoding.ASCII.GetBytes (builder.ToString ());

				request = new byte[send.Length + postData.Length];
				Array.Copy (send, 0, request, 0, send.Length);
				Array.Copy (postData, 0, request, send.Length, postData.Length);
			}

            LogChunked(request);
		}

		///<summary>Log the error once, with the received data</summary>
		private void LogErrorOnce ()
		{
			// errorLogged ensures repeated polls log only once, and nothing is logged while error
			// is null.
			if (error != null && !errorLogged)
			{
				errorLogged = true;
				if (received != null)
				{
                    LogChunked(received);
				}
                Global.LogCategoryInfo(LogCat.NETWORK, "MagicWww request failed, error = " + error, null);
            }
		}

		///<summary>Debug print, limits line length to 512 characters.</summary>
        private static void LogChunked(byte[] data)
        {
            int pos = 0;
            // A 1200-byte array logs 512, 512 and 176 bytes; because of the do-while, an empty
            // array still logs one empty line.
            int line = 512;

            do
            {
                byte[] a512Chunk = new byte[line < data.Length - pos ? line : data.Length - pos];
                Array.Copy(data, pos, a512Chunk, 0, a512Chunk.Length);

                Global.LogCategoryMessage(LogCat.NETWORK_RAW, System.Text.Encoding.ASCII.GetString(a512Chunk));
                pos += line;
            } while (pos < data.Length);
        }

		///<summary>Callback from async connect dealing with connection state</summary>
		private void OnConnect (IAsyncResult t)
		{
			try
			{
                // EndConnect throws when the attempt fails, and the catch then tries the next
                // endpoint or sets the error once the queue is empty.
                socket.EndConnect(t);
				if (socket.Connected)
				{
                    socket.BeginSend(request, 0, request.Length, System.Net.Sockets.SocketFlags.None, OnSend, null);
				}
                else if (addresses.Count == 0)
                {
                    SetError("Unable to connect to host", -1);
				}
				else
				{
					ConnectNext ();
				}
			}
            catch (Exception e)
            {
                if (addresses.Count == 0)
                {
                    SetError("Unable to connect to host, " + e.GetType().Name + ": " + e.Message, -1);
                }
                else
                {
                    ConnectNext();
                }
			}
		}

		///<summary>Callback from async receive as a chain called from the other functions dealing with the stream</summary>
		private void OnReceive (IAsyncResult t)
		{
			try
			{
				// A count of 0 means the peer closed the connection.
				int count = socket.EndReceive (t);
				if (count > 0) // got more data
				{
					byte[] output;
					if (received == null)
					{
						output = new byte[count];
					}
					else
					{
						// With 100 bytes held and 50 new, a 150-byte array gets the old bytes at
						// 0..99 and the new ones at 100..149.
						output = new byte[received.Length + count];
                        Array.Copy(received, 0, output, 0, received.Length);
					}
                    Array.Copy(receiveBuffer, 0, output, output.Length - count, count);
                    received = output;

					// If the blank line has not arrived yet, headers stays null and the next
					// receive retries.
					if (headers == null) // deal with headers
					{
                        ProcessHeader();

						// An error stops the receive chain, because no further BeginReceive is
						// issued.
						if (error != null)
						{
							return;
						}
                    }

                    // deal with body as array, async until done
                    if (headers != null)
					{
						ProcessBody ();
					}

					if (!done)
					{
                        socket.BeginReceive(receiveBuffer, 0, receiveBuffer.Length, System.Net.Sockets.SocketFlags.None, OnReceive, null);
                    }
				}
				else if (!chunked && readUntilClose)
				{
					// After a close in read-until-close mode, every byte after the header becomes
					// the body.
					socket.Close ();

					body = new byte[received.Length - bodyStart];
					Array.Copy (received, bodyStart, body, 0, body.Length);
					done = true;
				}
				else if (error == null)
				{
					// A close in any other framing means the response is incomplete; an error that
					// is already set is kept.
					SetError ("not all data received", -1);
				}
			}
			catch (Exception e)
			{
				SetError ("Unable to receive from host, " + e.GetType ().Name + ": " + e.Message, -1);
			}
		}

		///<summary>Callback from async send</summary>
		private void OnSend (IAsyncResult t)
		{
			try
			{
				// deal with send message
				int posSize = socket.EndSend (t);
				// A partial send ends the request with an error instead of sending the remainder.
				if (posSize == request.Length) // managed to push the request
				{
					// expect receive
					socket.BeginReceive (receiveBuffer, 0, receiveBuffer.Length, System.Net.Sockets.SocketFlags.None, OnReceive, null);
				}
                else
                {
					SetError ("Not all data sent to host " + posSize + "/" + request.Length, -1);
				}
			}
			catch (Exception e)
			{
				SetError ("Unable to send to host, " + e.GetType ().Name + ": " + e.Message, -1);
			}
		}

		///<summary>Parse attributes </summary>
		private Dictionary<string, string> ParseHeaders (string header, int pos)
		{
			// Skips the status line. Any line that does not split into exactly two parts on ": "
			// makes the whole result null, a duplicate name makes Add throw into OnReceive's
			// catch, and keys are case-sensitive.
			string httpMsg = header.Substring (pos);

			Dictionary<string, string> attrs = new Dictionary<string, string> ();

			string[] tags = httpMsg.Split (new string[] { "\r\n" }, StringSplitOptions.None);
			foreach (string s in tags)
			{
				string[] kv = s.Split (new string[] { ": " }, StringSplitOptions.None);
				if (kv == null || kv.Length != 2)
				{
					return null;
				}
				attrs.Add (kv [0], kv [1]);
			}

			return attrs;
		}

		///<summary>Parse http response header</summary>
		private bool ParseStatusLine (string header, out int code, out int headersStart)
		{
			code = -1;
			headersStart = -1;

			// With "HTTP/1.1 200 OK\r\nA: b", the spaces are at 8 and 12, the code text is "200"
			// and headersStart is 17. A status line with no header lines after it has no CRLF
			// left, so it is rejected.
			if (!header.StartsWith ("HTTP/"))
			{
				return false;
			}

			int beginCode = header.IndexOf (' ');
			if (beginCode < 0)
			{
				return false;
			}

			int endCode = header.IndexOf (' ', beginCode + 1);
			if (endCode < 0)
			{
				return false;
			}

			if ((code = Global.ParseIntOrDefault (header.Substring (beginCode + 1, endCode - beginCode - 1), -1, 10)) < 0)
			{
				return false;
			}

			if ((headersStart = header.IndexOf ("\r\n", endCode + 1)) < 0)
			{
				return false;
			}

			headersStart = headersStart + 2;

			return true;
		}

		///<summary>Store fatal error on request thread</summary>
		private void SetError (string message, int code)
		{
			// A later call overwrites the earlier message; a non-null error is what distinguishes
			// failure from success once done is set.
			error = message;
			errorCode = code;
			done = true;
		}

		///<summary>Decode a byte range as ascii</summary>
		private string GetAscii (byte[] data, int pos, int n)
		{
			byte[] copy = new byte[n];
            Array.Copy(data, pos, copy, 0, n);
			return System.Text.Encoding.ASCII.GetString (copy);
		}

		///<summary>Deal with body part</summary>
		private void ProcessBody ()
		{
			if (chunked)
			{
				ProcessChunks ();
				return;
			}

			if (readUntilClose)
			{
				return;
			}

			string value_string;
			if (!headers.TryGetValue ("Content-Length", out value_string))
			{
				SetError ("missing http header Content-Length", -1);
				return;
			}

			int len = Global.ParseIntOrDefault (value_string, -1, 10);
			if (len < 0)
			{
				SetError ("invalid Content-Length", -1);
				return;
			}

			// Completes once received holds the header plus len bytes; the body copies everything
			// from bodyStart to the end of received.
			if (received.Length >= len + bodyStart)
			{
				socket.Close ();

				body = new byte[received.Length - bodyStart];
				Array.Copy (received, bodyStart, body, 0, body.Length);

				done = true;
			}
		}

		///<summary>Deal with chunked encoding part (no terminator support; check for chunk with content size zero)</summary>
		private void ProcessChunks ()
		{
			// The first call starts at bodyStart, and later calls resume after the last complete
			// chunk.
			if (chunks == null)
			{
				chunks = new List<byte[]> ();
				chunkPos = bodyStart;
			}

			while (true)
			{
				int beginSize = IndexOf ("\r\n", received, chunkPos);
				if (beginSize < 0)
				{
					return;
				}

				string ssize = GetAscii (received, chunkPos, beginSize - chunkPos);
				// The size line is hexadecimal, so "1a" gives 26.
				int size = Global.ParseIntOrDefault (ssize, -1, 16);
				// A zero-size chunk ends the body without waiting for the final CRLF or trailers.
				if (size == 0)
				{
					break;
				}
				if (size < 0)
				{
					// An unparsable size returns without an error and waits for more data.
					return;
				}

				// The 4 covers the CRLF after the size line and the one after the data. For
				// "5\r\n" at 200, beginSize is 201, the data is at 203..207, at least 210 bytes
				// are needed, and the next chunk starts at 210.
				if (beginSize + 4 + size > received.Length)
				{
					return;
				}

				byte[] chunk = new byte[size];
				Array.Copy (received, beginSize + 2, chunk, 0, size);
				chunks.Add (chunk);
				chunkPos = beginSize + size + 4;
			}

			socket.Close ();

			// Sums the chunk lengths, then concatenates the chunks in arrival order.
			int to = 0;
			foreach (byte[] r1 in chunks)
			{
				to += r1.Length;
			}

			body = new byte[to];

			int at = 0;
			foreach (byte[] r2 in chunks)
			{
                Array.Copy(r2, 0, body, at, r2.Length);
				at += r2.Length;
			}

			chunks = null;
			done = true;
		}

		///<summary>Parse the response header once it is complete</summary>
		private void ProcessHeader ()
		{
			string buf = ReadHeader ();
			if (buf == null)
			{
				return;
			}

			int code, ps;
			if (!ParseStatusLine (buf, out code, out ps))
			{
				SetError ("server response is no valid HTTP", -1);
				return;
			}

			// Any status other than 200, including other 2xx codes and redirects, fails with that
			// status as the error code.
			if (code != 200)
			{
				SetError ("http request failed " + code, code);
				return;
			}

			headers = ParseHeaders (buf, ps);
			if (headers == null)
			{
				SetError ("http request failed, could not parse attributes", -1);
				return;
			}

			// ProcessBody checks chunked first, so chunked framing takes precedence over
			// read-until-close.
			if (!headers.ContainsKey ("Content-Length"))
			{
				readUntilClose = true;
			}

			string value_string;
			if (headers.TryGetValue ("Transfer-Encoding", out value_string))
			{
				// The comparison is exact and case-sensitive.
				if (value_string.Equals ("chunked"))
				{
					chunked = true;
				}
			}
		}
	}
}
