/*
 * Talks to a parent process over two POSIX pipe descriptors passed as -pipein and -pipeout,
 * sending and receiving newline-terminated ASCII lines through stdio streams. CheckReady parses
 * the numbers and UsePipes wraps them with fdopen. Reads poll with select before calling fgets,
 * and writes call fwrite and then fflush. IsAvailable frees everything and resets the fields
 * before returning the base result. Sending is synchronous, so no write is ever left pending.
 */
namespace Achievements { public class UnixPipeChannel : PipeClient {
  private System.IntPtr outputFileHandle;
  private System.IntPtr inputFileHandle;
  private int inputPipeFD = -1;
  private int outputPipeFD = -1;

  /// <summary>
  /// Close the handles and descriptors.
  /// </summary>
  override public bool IsAvailable() {
    // Null handles are detected by comparing ToInt64 with zero. Closed resources are reset so
    // later calls skip them.
    if (inputFileHandle.ToInt64() != 0) {
      PosixNative.fclose(inputFileHandle);
      inputFileHandle = System.IntPtr.Zero;
    }
    if (outputFileHandle.ToInt64() != 0) {
      PosixNative.fclose(outputFileHandle);
      outputFileHandle = System.IntPtr.Zero;
    }
    if (inputPipeFD >= 0) {
      PosixNative.close(inputPipeFD);
      inputPipeFD = -1;
    }
    if (outputPipeFD >= 0) {
      PosixNative.close(outputPipeFD);
      outputPipeFD = -1;
    }
    return base.IsAvailable();
  }

  /// <summary>
  /// Use the pipes owned by the backend.
  /// </summary>
  override protected bool CheckReady() {
    bool retVal = base.CheckReady();
    if (!retVal) {
      return false;
    }
    string[] arguments = System.Environment.GetCommandLineArgs();

    int inputFD;
    int outputFD;
    string argPipeRead = null;
    string argPipeWrite = null;
    // Indexes stop one short of the end so every matched flag has a value to consume. Example:
    // "app -pipeout 9 -pipein 4" yields argPipeWrite "9" and argPipeRead "4".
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
      retVal = System.Int32.TryParse(argPipeRead, out inputFD);
      // Both strings are parsed, and one failure makes retVal false.
      retVal &= System.Int32.TryParse(argPipeWrite, out outputFD);
      if (!retVal)
      {
        App.Core.Global.LogMessage("could not parse pipe argument.");
        return false;
      }
      retVal = UsePipes(inputFD, outputFD);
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
  /// Read the data available on the input pipe.
  /// </summary>
  override protected bool TryReadLine(out string content) {
    content = System.String.Empty;

    // function variables
    PosixNative.FdSet readFDs = new PosixNative.FdSet();
    readFDs.Allocate();
    // Only the input descriptor is marked, so select reports on that pipe alone.
    readFDs.SetBit(inputPipeFD);
    PosixNative.TimeVal timeout = new PosixNative.TimeVal();

    // check the input pipe
    int readyFDs = PosixNative.select(inputPipeFD + 1, readFDs.Bits, System.IntPtr.Zero, System.IntPtr.Zero, ref timeout);

    // check error cases
    if (readyFDs < 0) {
      App.Core.Global.LogError("select error: " + readyFDs, null);
      return false;
    }

    if (readyFDs > 0) {
      byte[] buffer = new byte[512];
      // fgets copies at most 511 bytes plus a terminating NUL, stopping early after a newline.
      System.IntPtr result = PosixNative.fgets(buffer, 512, inputFileHandle);
      
      // message handling
      if (result.ToInt64() == 0) {
        App.Core.Global.LogError("could not read from pipe.", null);
        return false;
      }
      else {
        System.Text.ASCIIEncoding encoding = new System.Text.ASCIIEncoding();
        string retData = encoding.GetString(buffer);

        // The NUL position gives the text length. If it is 511, the buffer filled before a line
        // end and the rest of the line stays in the pipe for the next call.
        int indexOfZero = retData.IndexOf('\0');
        if (indexOfZero >= 0)
        {
          retData = retData.Substring(0, indexOfZero);
          if (indexOfZero >= 511)
          {
            App.Core.Global.LogWarning("pipe data reached limit -> the data might be capped and/or turn up some the next time we read", null);
          }
        }

        content += retData;
      }
    }

    return true;
  }

  override protected bool TryWriteLine(string msg) {
    // encode to ascii and write the data
    msg += "\n";
    System.Text.ASCIIEncoding encoding = new System.Text.ASCIIEncoding();
    // ASCIIEncoding writes a '?' for any character outside ASCII.
    byte[] encodedMsg = encoding.GetBytes(msg);

    // The item size is 1, so writtenItems counts bytes.
    int writtenItems = PosixNative.fwrite(encodedMsg, 1, encodedMsg.Length, outputFileHandle);

    // handle the error cases
    if (writtenItems < 0) {
      App.Core.Global.LogError("Error writing pipe: " + writtenItems, null);
      return false;
    }

    // finalize msg sending
    PosixNative.fflush(outputFileHandle);
    return true;
  }

  override protected bool TrySendCommand(string msg, out bool pending) {
    pending = false;
    // The write completes here, so pending is always false.
    return TryWriteLine(msg);
  }

  override protected bool TryReadStatus(out bool pending) {
    pending = false;
    return false;
  }

  private bool UsePipes(int inputFD, int outputFD) {
    // get the file handles from the pipes
    if (inputFD < 0 && outputFD < 0)
    {
      App.Core.Global.LogError("pipes are wrong.", null);
      return false;
    }

    // The descriptors are kept before fdopen, so IsAvailable can close them even if a stream fails
    // to open.
    inputPipeFD = inputFD;
    outputPipeFD = outputFD;

    inputFileHandle = PosixNative.fdopen(inputFD, "r");
    outputFileHandle = PosixNative.fdopen(outputFD, "w");

    // handle file handle errors
    if (inputFileHandle.ToInt64() == 0 || outputFileHandle.ToInt64() == 0)
    {
      App.Core.Global.LogError("fdopen failed.", null);
      return false;
    }

    return true;
  }
}
}
