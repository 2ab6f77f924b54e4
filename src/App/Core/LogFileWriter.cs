/*
 * Writes log lines to one process-wide file through a static writer that Open creates and Close
 * releases. Each write flushes at once and does nothing while no writer is open. Escape stands
 * apart and marks special characters with a pipe prefix.
 */
using System;
using System.IO;

namespace App.Core
{
	public class LogFileWriter
	{
		private static TextWriter writer = null;

		static public string Escape(string str) {
			if(str == null) { return null; }
			string str2 = str; 
		    // The pipe is doubled first; doing it later would also double the pipes added by the
		    // replacements below. For example, a'b becomes a|'b.
		    str2 = str2.Replace("|", "||");
		    str2 = str2.Replace("'", "|'");
		    str2 = str2.Replace("\r", "|r");
		    str2 = str2.Replace("\n", "|n");
		    str2 = str2.Replace("[", "|[");
		    str2 = str2.Replace("]", "|]");
		    str2 = str2.Replace("\x0085", "|x");
		    str2 = str2.Replace("\u2028", "|l");
		    str2 = str2.Replace("\u2029", "|p");
		    return str2;
		}
		
		public static void Close()
		{
			if (writer != null)
			{
				writer.Close();
				writer = null;
			}
		}
		
		public static void WriteError(string log)
		{
			if(writer != null) 
			{
				writer.WriteLine("(Error)" + log);
				writer.Flush();
			}
		}

		public static void WriteLine(string log)
		{
			if(writer != null) 
			{
				writer.WriteLine(log);
				writer.Flush();
			}
		}
		
		public static void WriteWarning(string log)
		{
			if (writer != null)
			{
				writer.WriteLine("(Warning)" + log);
				writer.Flush();
			}
		}
		
		public static void Open(string logFileDirectory, bool isAppend = false)
		{
			// Without append, the StreamWriter creates or overwrites the file at the given path.
			// With append, the file is opened at its end and other readers may still open it.
			if (!isAppend) 
			{
				writer = new StreamWriter(logFileDirectory);
			}
			else
			{
				FileStream fileHandle = File.Open(logFileDirectory, FileMode.Append, FileAccess.Write, FileShare.Read);
		        writer = new StreamWriter(fileHandle);
			}
		}
	}
}
