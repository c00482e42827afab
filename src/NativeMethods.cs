/*
 * Declares the Win32 and OLE entry points used for file, stream and compound-storage work, with
 * the structures and flags they take. The file calls set the last error, so after a failure
 * Marshal.GetLastWin32Error gives the cause; ZeroMemory and StgOpenStorage don't. StgOpenStorage
 * hands back an IStorage, whose streams and sub-storages are then reached through its own methods.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Threading;

namespace Com.weldaVo.iwCommandUtilities
{
    /// <summary>
    /// The Windows entries that WADSManager and WOLELinkManager call. Off Windows the dllmap in
    /// Com.weldaVo.iwCommandUtilities.dll.config points both DLLs at the stand-in in stubs/win32.
    /// </summary>
    internal static class NativeMethods
    {
        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        internal static extern bool DeleteFile(string lpFileName);

        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        internal static extern IntPtr CreateFile(string lpFileName, uint dwDesiredAccess, uint dwShareMode,
            IntPtr lpSecurityAttributes, uint dwCreationDisposition, uint dwFlagsAndAttributes, IntPtr hTemplateFile);

        [DllImport("kernel32.dll", SetLastError = true)]
        internal static extern bool WriteFile(IntPtr hFile, IntPtr lpBuffer, uint nNumberOfBytesToWrite,
            out uint lpNumberOfBytesWritten, [In] NativeOverlapped[] lpOverlapped);

        /// <summary>
        /// Declared with a uint result rather than bool: nonzero means the read succeeded, zero
        /// means it failed.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        internal static extern uint ReadFile(IntPtr hFile, IntPtr lpBuffer, int nNumberOfBytesToRead,
            out uint lpNumberOfBytesRead, [In] NativeOverlapped[] lpOverlapped);

        [DllImport("kernel32.dll", SetLastError = true)]
        internal static extern bool CloseHandle(IntPtr hObject);

        /// <summary>
        /// Gives the attribute bits, or -1 when the path can't be reached.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        internal static extern int GetFileAttributes(string lpFileName);

        [DllImport("kernel32.dll", EntryPoint = "RtlZeroMemory")]
        internal static extern void ZeroMemory(IntPtr dest, int size);

        /// <summary>
        /// dwBufferSize must be the size of the structure passed; for FileBasicInfo that is four
        /// longs and a uint, 36 bytes padded to 40 by sequential layout, which is what
        /// Marshal.SizeOf reports.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        internal static extern bool SetFileInformationByHandle(IntPtr hFile, FileInformationClass fileInformationClass,
            ref FileInformation lpFileInformation, int dwBufferSize);

        internal enum FileInformationClass
        {
            FileBasicInfo = 0
        }

        /// <summary>
        /// The times are FILETIME ticks of 100 nanoseconds; in a set call a time of zero leaves
        /// that time as it was.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        internal struct FILE_BASIC_INFO
        {
            public long CreationTime;
            public long LastAccessTime;
            public long LastWriteTime;
            public long ChangeTime;
            public uint FileAttributes;
        }

        /// <summary>
        /// The basic info sits at offset 0, so passing this struct by reference hands the call the
        /// same bytes as FILE_BASIC_INFO.
        /// </summary>
        [StructLayout(LayoutKind.Explicit)]
        internal struct FileInformation
        {
            [FieldOffset(0)]
            public FILE_BASIC_INFO FILE_BASIC_INFO;
        }

        /// <summary>
        /// DIRECT and READ are both zero and add nothing when or-ed in; READ | SHARE_EXCLUSIVE
        /// gives 0x10 and READWRITE | SHARE_EXCLUSIVE gives 0x12.
        /// </summary>
        [Flags]
        internal enum STGM : uint
        {
            DIRECT = 0x00000000,
            READ = 0x00000000,
            WRITE = 0x00000001,
            READWRITE = 0x00000002,
            SHARE_EXCLUSIVE = 0x00000010
        }

        /// <summary>
        /// With the default PreserveSig the HRESULT comes back as the int result instead of as an
        /// exception; zero means ppstgOpen holds the opened root storage.
        /// </summary>
        [DllImport("ole32.dll")]
        internal static extern int StgOpenStorage([MarshalAs(UnmanagedType.LPWStr)] string pwcsName, IStorage pstgPriority,
            STGM grfMode, IntPtr snbExclude, uint reserved, out IStorage ppstgOpen);
    }

    /// <summary>The COM IStorage interface, in its method order up to Commit.</summary>
    [ComImport]
    [Guid("0000000B-0000-0000-C000-000000000046")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IStorage
    {
        void CreateStream([MarshalAs(UnmanagedType.LPWStr)] string pwcsName, uint grfMode, uint reserved1, uint reserved2, out IStream ppstm);
        void OpenStream([MarshalAs(UnmanagedType.LPWStr)] string pwcsName, IntPtr reserved1, uint grfMode, uint reserved2, out IStream ppstm);
        void CreateStorage([MarshalAs(UnmanagedType.LPWStr)] string pwcsName, uint grfMode, uint reserved1, uint reserved2, out IStorage ppstg);
        void OpenStorage([MarshalAs(UnmanagedType.LPWStr)] string pwcsName, IStorage pstgPriority, uint grfMode, IntPtr snbExclude, uint reserved, out IStorage ppstg);
        void CopyTo(uint ciidExclude, [MarshalAs(UnmanagedType.LPArray)] Guid[] rgiidExclude, IntPtr snbExclude, IStorage pstgDest);
        void MoveElementTo([MarshalAs(UnmanagedType.LPWStr)] string pwcsName, IStorage pstgDest, [MarshalAs(UnmanagedType.LPWStr)] string pwcsNewName, uint grfFlags);
        void Commit(uint grfCommitFlags);
    }
}
