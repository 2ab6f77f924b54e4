/*
 * Declares P/Invoke bindings to kernel32 for opening a file or named pipe with CreateFile, reading
 * and writing it with ReadFile and WriteFile, checking unread pipe data with PeekNamedPipe, and
 * completing overlapped operations through CreateEvent, the Overlapped structure and
 * GetOverlappedResult. The enums carry the Win32 flag values that CreateFile receives as 32-bit
 * unsigned integers. Every import sets SetLastError, so Marshal.GetLastWin32Error returns the
 * error code after a failing call.
 */
namespace Achievements
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    public class WinNative
    {
        /// <summary>
        /// Win32 error 997: an overlapped ReadFile or WriteFile returned zero because the operation
        /// is still running, not because it failed; its result is then collected with
        /// GetOverlappedResult.
        /// </summary>
        public const int IoPendingError = 0x3e5;

        [DllImport("kernel32.dll", CharSet=CharSet.Ansi, EntryPoint="CreateEvent", SetLastError=true)]
        public static extern IntPtr CreateEvent(IntPtr eventAttributes, bool manualReset, bool initialState, string name);
        [DllImport("Kernel32.dll", CharSet=CharSet.Ansi, EntryPoint="CreateFile", SetLastError=true)]
        public static extern IntPtr CreateFile(string fileName, [MarshalAs(UnmanagedType.U4)] FileAccessRights access, [MarshalAs(UnmanagedType.U4)] FileShareMode share, IntPtr securityAttributes, [MarshalAs(UnmanagedType.U4)] FileCreationMode creationDisposition, [MarshalAs(UnmanagedType.U4)] FileFlagsAttributes flagsAndAttributes, IntPtr templateFile);
        /// <summary>
        /// With wait true it blocks until the operation finishes; with false it returns zero and
        /// the last error reports that the operation is incomplete.
        /// </summary>
        [DllImport("kernel32.dll", CharSet=CharSet.Ansi, EntryPoint="GetOverlappedResult", SetLastError=true)]
        public static extern int GetOverlappedResult(IntPtr file, IntPtr overlapped, out uint bytesTransferred, bool wait);
        /// <summary>
        /// Reports how many bytes are waiting in the pipe without removing them, so a reader can
        /// check before a ReadFile that would otherwise block.
        /// </summary>
        [DllImport("kernel32.dll", CharSet=CharSet.Ansi, EntryPoint="PeekNamedPipe", SetLastError=true)]
        public static extern int PeekNamedPipe(IntPtr pipe, out byte[] buffer, int bufferSize, out uint bytesRead, out uint totalBytesAvailable, out uint bytesLeftThisMessage);
        /// <summary>
        /// Returns nonzero on success; pass IntPtr.Zero as overlapped for a blocking read, or a
        /// pointer to an Overlapped structure for a handle opened with OverlappedIo.
        /// </summary>
        [DllImport("kernel32.dll", CharSet=CharSet.Ansi, EntryPoint="ReadFile", SetLastError=true)]
        public static extern int ReadFile(IntPtr file, [Out] byte[] buffer, uint bytesToRead, out uint bytesRead, IntPtr overlapped);
        [DllImport("kernel32.dll", CharSet=CharSet.Ansi, EntryPoint="WriteFile", SetLastError=true)]
        public static extern int WriteFile(IntPtr file, byte[] buffer, int bytesToWrite, out uint bytesWritten, IntPtr overlapped);
        public enum FileCreationMode : uint
        {
            CreateNew = 1,
            CreateAlways = 2,
            OpenExisting = 3,
            OpenAlways = 4,
            TruncateExisting = 5
        }

        /// <summary>
        /// Attribute and flag bits are combined with OR; for example Normal | OverlappedIo is
        /// 0x40000080.
        /// </summary>
        [Flags]
        public enum FileFlagsAttributes : uint
        {
            Readonly = 1,
            Hidden = 2,
            SystemFile = 4,
            Directory = 0x10,
            Archive = 0x20,
            Device = 0x40,
            Normal = 0x80,
            Temporary = 0x100,
            SparseFile = 0x200,
            ReparsePoint = 0x400,
            Compressed = 0x800,
            Offline = 0x1000,
            NotContentIndexed = 0x2000,
            Encrypted = 0x4000,
            WriteThrough = 0x80000000,
            OverlappedIo = 0x40000000,
            NoBuffering = 0x20000000,
            RandomAccess = 0x10000000,
            SequentialScan = 0x8000000,
            DeleteOnClose = 0x4000000,
            BackupSemantics = 0x2000000,
            PosixSemantics = 0x1000000,
            OpenReparsePoint = 0x200000,
            OpenNoRecall = 0x100000,
            FirstPipeInstance = 0x80000
        }

        [Flags]
        public enum FileAccessRights : uint
        {
            Delete = 0x10000,
            ReadControl = 0x20000,
            WriteDac = 0x40000,
            WriteOwner = 0x80000,
            Synchronize = 0x100000,
            StandardRightsAll = 0xf0000,
            ReadAttributes = 0x20000,
            ReadExtendedAttributes = 0x20000,
            ReadData = 0x20000,
            AllAccess = 0x1f0000,
            SpecificRightsAll = 0xffff,
            AccessSystemSecurity = 0x1000000,
            MaximumAllowed = 0x2000000,
            GenericRead = 0x80000000,
            GenericWrite = 0x40000000,
            GenericExecute = 0x20000000,
            GenericAll = 0x10000000
        }

        [Flags]
        public enum FileShareMode : uint
        {
            ShareNone = 0,
            ShareRead = 1,
            ShareWrite = 2,
            ShareDelete = 4
        }

        /// <summary>
        /// Mirrors the native OVERLAPPED layout: Offset and Pointer share offset 8 as the native
        /// union does, and EventHandle holds an event from CreateEvent that the system signals when
        /// the operation completes.
        /// </summary>
        [StructLayout(LayoutKind.Explicit, Size=20)]
        public struct Overlapped
        {
            [FieldOffset(0)]
            public uint Internal;
            [FieldOffset(4)]
            public uint InternalHigh;
            [FieldOffset(8)]
            public uint Offset;
            [FieldOffset(8)]
            public IntPtr Pointer;
            [FieldOffset(12)]
            public uint OffsetHigh;
            [FieldOffset(0x10)]
            public IntPtr EventHandle;
        }
    }
}
