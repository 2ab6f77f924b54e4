/*
 * Declares P/Invoke bindings to the C library resolved by the name "c" for descriptor and stdio
 * stream I/O and select. Here select takes the read set as a plain int array, so callers pass
 * FdSet.Bits; TimeVal gives the timeout as seconds and microseconds.
 */
namespace Achievements
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    public class PosixNative
    {
        /// <summary>
        /// Flags for open, combined with bitwise OR; for example OpenWriteOnly | OpenCreate is
        /// 0x201.
        /// </summary>
        public const int OpenNonBlocking = 4;
        public const int OpenReadOnly = 0;
        public const int OpenReadWrite = 2;
        public const int OpenWriteOnly = 1;
        public const int OpenCreate = 0x200;

        [DllImport("c", EntryPoint="close")]
        public static extern int close(int fd);
        [DllImport("c", EntryPoint="fclose")]
        public static extern int fclose(IntPtr stream);
        [DllImport("c", EntryPoint="fdopen")]
        public static extern IntPtr fdopen(int fd, string mode);
        [DllImport("c", EntryPoint="fgets")]
        public static extern IntPtr fgets([Out] byte[] buffer, int size, IntPtr stream);
        [DllImport("c", EntryPoint="fwrite")]
        public static extern int fwrite(byte[] buffer, int size, int count, IntPtr stream);
        [DllImport("c", EntryPoint="open")]
        public static extern int open(string path, int flags);
        [DllImport("c", EntryPoint="select")]
        public static extern int select(int descriptorCount, [In] int[] readDescriptors, IntPtr writeDescriptors, IntPtr errorDescriptors, ref TimeVal timeout);
        [DllImport("c", EntryPoint="fflush")]
        public static extern int fflush(IntPtr stream);

        /// <summary>
        /// Holds one bit per descriptor in 32-bit words; SetBit, ClearBit and IsSet all index Bits,
        /// so Allocate must run first or they throw on a null array.
        /// </summary>
        public struct FdSet
        {
            private const int BitsPerWord = 0x20;
            public const int MaxDescriptors = 0x400;
            public int[] Bits;

            public void ClearBit(int fd)
            {
                this.Bits[fd / BitsPerWord] &= ~(1 << (fd % BitsPerWord));
            }

            public void Allocate()
            {
                this.Bits = new int[MaxDescriptors];
            }

            public int IsSet(int fd)
            {
                // Nonzero means set; for fd 40 the test reads word 1 with mask 1 << 8.
                return (this.Bits[fd / BitsPerWord] & (1 << (fd % BitsPerWord)));
            }

            public void SetBit(int fd)
            {
                this.Bits[fd / BitsPerWord] |= (1 << (fd % BitsPerWord));
            }
        }

        public struct TimeVal
        {
            public long Seconds;
            public long Microseconds;
        }
    }
}
