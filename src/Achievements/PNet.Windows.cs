/*
 * Links to a parent process through two named pipes whose names come from -pipein and -pipeout,
 * with names resolved under the local pipe namespace. Reads are non-blocking: PeekNamedPipe checks
 * how many bytes are waiting, and ReadFile asks for no more than that. The output handle is opened
 * for overlapped I/O, so a write can return before it completes. A mPendingWrite flag and the
 * unmanaged OVERLAPPED block allow only one write in flight, and TryReadStatus polls it until it
 * finishes. TryWriteLine combines the two steps into a write that waits for completion.
 */
using System.Text;
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;


namespace Achievements {
/// <summary>
/// Here the command-line values are pipe names rather than numeric descriptors, so CheckReady does
/// no parsing.
/// </summary>
public class WindowsNamedPipeChannel : PipeClient {
  // pipe server names
  static private string SERVER_PREFIX = @"\\.\Pipe\";

  // pipe handle members
  private System.IntPtr mInHandle;
  private System.IntPtr mOutHandle;
  /// <summary>
  /// This is the unmanaged copy of mWriteOverlappedCheck that WriteFile and GetOverlappedResult
  /// receive. It must stay allocated while a write is pending.
  /// </summary>
  private System.IntPtr mWriteOverlapped;

  // true while an overlapped write action is pending
  private bool mPendingWrite;

  // write current-status checker
  private WinNative.Overlapped mWriteOverlappedCheck;

  override protected bool CheckReady() {
    bool retVal = base.CheckReady();
    if (!retVal) {
      return false;
    }
    string[] arguments = System.Environment.GetCommandLineArgs();
    
    string argPipeRead = null;
    string argPipeWrite = null;
    // Each flag is matched only when a value follows it, and its value is consumed before the same
    // index is tested for the other flag.
    for (int i = 0; i < arguments.Length - 1; ++i)
    {
      if (arguments[i].Equals("-pipein"))
      {
        ++i;
        argPipeRead = arguments[i];
      }
      if (arguments[i].Equals("-pipeout"))
      {
        ++i;
        argPipeWrite = arguments[i];
      }
    }
    if (!System.String.IsNullOrEmpty(argPipeRead) && !System.String.IsNullOrEmpty(argPipeWrite))
    {
      retVal = UsePipes(argPipeRead, argPipeWrite);
      if (retVal)
      {
        return true;
      }
    }
    else
    {
      App.Core.Global.LogMessage("no pipe args found.");
    }
    return false;
  }

  /// <summary>
  /// Read the data available on the input pipe (nothing waiting: an empty content).
  /// </summary>
  override protected bool TryReadLine(out string content) {
    content = System.String.Empty;
    byte[] peekBuffer;
    uint peeked = 0;
    uint available = 0;
    uint leftThisMessage = 0;
    // Peeking with a zero-size buffer reports the available byte count without taking any data.
    if (WinNative.PeekNamedPipe(mInHandle, out peekBuffer, 0, out peeked, out available, out leftThisMessage) == 0) {
      App.Core.Global.LogError("PeekNamedPipe error: " + System.Runtime.InteropServices.Marshal.GetLastWin32Error(), null);
      return false;
    }
    if (available > 0) {
      byte[] buffer = new byte[512];
      uint bytesRead = 0;
      // The request is capped at the bytes already waiting, so ReadFile returns without blocking.
      // Example: with 700 bytes waiting, 512 are read now and 188 on the next call.
      if (WinNative.ReadFile(mInHandle, buffer, (uint)System.Math.Min(available, 512u), out bytesRead, System.IntPtr.Zero) == 0) {
        App.Core.Global.LogError("could not read from pipe.", null);
        return false;
      }
      // The text ends where the data ends, not at a line end, so content may hold part of a line
      // or several lines.
      content += new System.Text.ASCIIEncoding().GetString(buffer, 0, (int)bytesRead);
    }
    return true;
  }

  /// <summary>
  /// Try to write a single message.
  /// If peding (progress) is true, do some updates (checkWrite) until we are finished
  /// Make sure to not overwrite any pending message
  /// </summary>
  override protected bool TryWriteLine(string msg) {
    bool pending;
    bool retVal = TrySendCommand(msg, out pending);
    // This polls in a loop until GetOverlappedResult reports completion or an error.
    while (retVal && pending) {
      retVal = TryReadStatus(out pending);
    }
    return retVal;
  }

  override protected bool TrySendCommand(string msg, out bool pending) {
    // simple sanity: only write one msg at once
    if (mPendingWrite) {
      App.Core.Global.LogError("WriteOverlapped failed - still a writing progress pendign.", null);
      pending = false;
      return false;
    }
      
    // encode msg into bytearray
    msg += "\n";
    System.Text.ASCIIEncoding encoding = new System.Text.ASCIIEncoding();
    byte[] encodedMsg = encoding.GetBytes(msg);
    uint bytesWritten = 0;

    // writing data - if successfull, do some additional checks
    int retVal = WinNative.WriteFile(mOutHandle, encodedMsg, encodedMsg.Length, out bytesWritten, mWriteOverlapped);
    App.Core.Global.LogMessage("Written: " + msg + " bytes=" + bytesWritten);

    if (retVal == 0) {
      int err = System.Runtime.InteropServices.Marshal.GetLastWin32Error();
      if (err == 997) {
	// ERROR_IO_PENDING, overlapped = true
        mPendingWrite = true;
        pending = true;
        return true;
      }
      // Error codes other than ERROR_IO_PENDING are only logged. The method then takes the
      // non-pending return below.
      App.Core.Global.LogMessage("Error: " + err);
    }


    pending = false;
    return true;
  }

  /// <summary>
  /// Checks if a writing procedue (Async == true) was finished
  /// resets mPendingWrite if the process was finished
  /// </summary>
  override protected bool TryReadStatus(out bool pending) {
    pending = false;

    // check pending writing
    if (mWriteOverlapped.ToInt64() > 0 && mPendingWrite) {
      uint bytesTransferred = 0;
      // The final false means this does not wait, so an unfinished write shows up as error 996.
      int retVal = WinNative.GetOverlappedResult(mOutHandle, mWriteOverlapped, out bytesTransferred, false);
      if (retVal == 0) {
	// bad: check why
	int err = System.Runtime.InteropServices.Marshal.GetLastWin32Error();
	if (err == 996) {
	  // ERROR_IO_INCOMPLETE
	  pending = true;
	  return true;
	}
	App.Core.Global.LogError("WriteOverlappedCheck.GetOverlappedResult: error " + err, null);
	return false;
      }
      else {
	// finished
	mPendingWrite = false;
	App.Core.Global.LogMessage("WriteOverlappedCheck.bytesTransferred: " + bytesTransferred);
	return true;
      }
    }
    else {
      App.Core.Global.LogError("WriteOverlappedCheck error: no writing in progres.", null);
    }

    return false;
  }

  private bool UsePipes(string inPipeName, string outPipeName) {
    // read
    string inName = SERVER_PREFIX + inPipeName;
    App.Core.Global.LogMessage("CreateFile " + inName);
    // The read end is opened without overlapped I/O. TryReadLine makes its reads non-blocking by
    // peeking first.
    mInHandle = WinNative.CreateFile(inName, WinNative.FileAccessRights.GenericRead, WinNative.FileShareMode.ShareRead, System.IntPtr.Zero, WinNative.FileCreationMode.OpenExisting, WinNative.FileFlagsAttributes.Normal, System.IntPtr.Zero);
    App.Core.Global.LogMessage("CreateFile done " + mInHandle.ToInt64());
    // A negative handle matches INVALID_HANDLE_VALUE (-1), which CreateFile returns on failure.
    if (mInHandle.ToInt64() < 0) {
      return false;
    }

    // write
    string outName = SERVER_PREFIX + outPipeName;
    App.Core.Global.LogMessage("CreateFile " + outName);
    // OverlappedIo is what lets TrySendCommand's WriteFile report ERROR_IO_PENDING.
    mOutHandle = WinNative.CreateFile(outName, WinNative.FileAccessRights.GenericWrite, WinNative.FileShareMode.ShareNone, System.IntPtr.Zero, WinNative.FileCreationMode.OpenExisting, WinNative.FileFlagsAttributes.Normal | WinNative.FileFlagsAttributes.OverlappedIo, System.IntPtr.Zero);
    App.Core.Global.LogMessage("CreateFile done " + mOutHandle.ToInt64());
    if (mOutHandle.ToInt64() < 0) {
      return false;
    }

    // create overlapped struct and event
    mWriteOverlappedCheck.EventHandle = WinNative.CreateEvent(System.IntPtr.Zero, true, true, null);
    App.Core.Global.LogMessage("CreateEvent done " + mWriteOverlappedCheck.EventHandle.ToInt64());

    // success: continue with initialization
    if (mWriteOverlappedCheck.EventHandle.ToInt64() < 0) {
      return false;
    }
    
    // The block is sized from the managed struct. Changes to mWriteOverlappedCheck after the copy
    // below do not reach mWriteOverlapped.
    mWriteOverlapped = System.Runtime.InteropServices.Marshal.AllocHGlobal(System.Runtime.InteropServices.Marshal.SizeOf(mWriteOverlappedCheck));

    System.Runtime.InteropServices.Marshal.StructureToPtr(mWriteOverlappedCheck, mWriteOverlapped, true);

    return true;
  }
}
}
