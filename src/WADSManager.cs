using Microsoft.Win32.SafeHandles;
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using weldaVo.Utilities;

namespace Com.weldaVo.iwCommandUtilities
{
    [ComVisible(true)]
    [Guid("47DC28E2-2293-4F77-AC01-6B9A041CE261"),
     ClassInterface(ClassInterfaceType.None),
     ProgId("Com.weldaVo.iwCommandUtilities.WADSManager")]

    public class WADSManager
    {
        /// <summary>
        /// Serializes every stream read and write in this process, so a write cannot delete or
        /// recreate a stream while another thread is reading it. Backup-file access is not covered
        /// by this lock.
        /// </summary>
        static readonly object _lock = new object();

		/*!
		 \brief Write text (which could contain multiple lines) into a NTFS alternate stream.

		 Write text (which could contain multiple lines) into a NTFS alternate stream.
		 Make sure that the original file is not touched (i.e. original created/update/access time not changed).

		 \param currentfile		The original file which we don't want to touch
		 \param altStreamName	The alternate data stream name
		 \param text			The text that will be stored in the alernate stream
		 \return				true if the profile could only be written to the backup location

		 Example:

		 WADSManager.WriteAlternateStream("c:\temp\test.txt", "user.profile", "profile_id=1\nsite=2");
		*/
		public static bool WriteAlternateStream(string currentfile, string altStreamName, string text, bool createBackup = true)
        {
            bool ret = false;

            // Null or empty arguments, or a file that FileExists does not report as 1, return
            // false without touching anything.
            if (String.IsNullOrEmpty(currentfile) || FileUtil.FileExists(currentfile) != 1 || String.IsNullOrEmpty(altStreamName))
            {
                return ret;
            }
            // Empty text is treated as a request to delete, so the stream and its backup file are
            // removed instead of writing an empty stream.
            if (string.IsNullOrEmpty(text))
            {
                RemoveAlternateStream(currentfile, altStreamName);
                return ret;
            }
            Log.TraceEnter();
            lock (_lock)
            {
                // The "file:stream" path form addresses the named data stream of the file, for
                // example "c:\temp\test.txt:user.profile".
                string streamName = currentfile + ":" + altStreamName;
                IntPtr pBuff = IntPtr.Zero;
                IntPtr hStream = IntPtr.Zero;
                try
                {
                    // The parent's write time is captured before the stream is deleted, because
                    // deleting, creating and writing the stream would change the file's times.
                    DateTime writeTime = File.GetLastWriteTimeUtc(currentfile);
                    long fileTime = writeTime.ToFileTime();

                    // Then, delete any file that exists.
                    NativeMethods.DeleteFile(streamName);

                    // With onlyUpdateExistingProfile set to true, this only refreshes a backup
                    // file that already exists. It never creates a new one while the stream write
                    // is still expected to succeed.
                    WriteBackupProfile(currentfile, streamName, text, true);

                    // No need to write if file doesn't exist or access is denied.
                    hStream = NativeMethods.CreateFile(streamName, 0x40000000, 2, IntPtr.Zero, 2, 0, IntPtr.Zero); //GENERIC_WRITE, FILE_SHARE_DELETE, CREATE_ALWAYS
                    // ownsHandle is false, so this wrapper is used only for the IsInvalid check.
                    // The handle is closed by CloseHandle in the finally block.
                    SafeFileHandle securedHandle = new SafeFileHandle(hStream, false);
                    if (securedHandle.IsInvalid)
                    {
                        Marshal.ThrowExceptionForHR(Marshal.GetHRForLastWin32Error());
                    }
                    else
                    {
                        pBuff = Marshal.StringToHGlobalUni(text);
                       // 20220713 IManDG953112: Fixed iw file properties wizard Phase 1: For unicode string without null ending character, no need to increment the 'text length' by 1
                        uint len = (uint)text.Length;
                        uint dwBytesWrote;

                        // Text is UTF-16, so the byte count is two per char; "ab" writes 4 bytes.
                        // No terminating null is written, so readers must not expect one.
                        bool bWrote = NativeMethods.WriteFile(hStream, pBuff, 2 * len, out dwBytesWrote, null);
                        if (!bWrote)
                        {
                            // This check runs only after WriteFile has already failed, so a short
                            // write that returns true is not reported.
                            if (2 * len != dwBytesWrote)
                            {
                                throw new InvalidDataException(String.Format("Bytes written {0} should be {1} for file {2}.", dwBytesWrote, 2 * len, streamName));
                            }
                            throw new InvalidDataException("WriteFile() returned false");
                        }
                        // Set LAST_WRITE_TIME in null terminating stream to maintain the parent file's timestamp 
                        NativeMethods.FileInformation fileInfo = new NativeMethods.FileInformation();
                        // Only LastWriteTime is set. The other FILE_BASIC_INFO fields are left at
                        // zero, which this Win32 call treats as "leave unchanged".
                        fileInfo.FILE_BASIC_INFO.LastWriteTime = fileTime;
                        NativeMethods.SetFileInformationByHandle(hStream, NativeMethods.FileInformationClass.FileBasicInfo, ref fileInfo, Marshal.SizeOf(fileInfo.FILE_BASIC_INFO));

                    }

                    // The access time is set to the current local time, not restored to its
                    // earlier value.
                    File.SetLastAccessTime(currentfile, DateTime.Now);
                }
                catch (Exception e)
                {
                    // When any step fails, the text goes to the backup file beside the original,
                    // and true tells the caller that only the backup holds it; false when the
                    // backup was not written either.
                    if (createBackup == true)
                    {
                        Log.Info(e.Message + ".  Unable to write profile for '" + currentfile + "'.");
                        ret = WriteBackupProfile(currentfile, streamName, text, false);
                    }
                    else
                    {
                        Log.PublishException(ExceptionType.Critical, e, String.Format("Unable to write profile for '{0}'", currentfile));
                    }
                }
                finally
                {
                    // This runs even when CreateFile returned an invalid handle or the handle was
                    // never opened.
                    NativeMethods.CloseHandle(hStream);
                    hStream = IntPtr.Zero;
                    Marshal.FreeHGlobal(pBuff);
                }
            }

            Log.TraceExit();

            return ret;
        }

        /*!
         \brief Get the writable alternate data stream value.
         
         Get the writable alternate data stream value.

         \param currentfile		The original file which we don't want to touch
         \param altStreamName	The alternate data stream name

         \return				the file extension based on altStreamName
         */
        public static string GetWritableAltStreamName(string currentfile, string altStreamName)
        {
            // The backup name is the original file name plus the stream's extension. For example,
            // "c:\temp\test.txt" with "user.profile" gives "c:\temp\test.txt.profile".
            string pathname = Path.GetDirectoryName(currentfile);
            string filename = Path.GetFileName(currentfile);
            string extension = Path.GetExtension(altStreamName);
            string name = filename + extension;

            return Path.Combine(pathname, name);
        }

        /*!
         \brief Get the alternate stream content.
         
         Get the alternate stream content.

         \param currentfile		The original file which we don't want to touch
         \param altStreamName	The alternate data stream name

         \return				String containing the alternative stream content
         */
        public static StringBuilder ReadAlternateStream(string currentfile, string altStreamName) 
        {
            // Returns null for bad input, but an empty builder when the stream is missing or
            // unreadable. Callers can use this to tell the two cases apart.
            if (String.IsNullOrEmpty(currentfile) || String.IsNullOrEmpty(altStreamName) || FileUtil.FileExists(currentfile) != 1)
            {
                return null;
            }
            var extension = Path.GetExtension(currentfile);
            // These file types never carry a profile stream, so they are skipped. The comparison
            // is case-insensitive.
            if (string.Compare(extension, ".prf", true) == 0 ||
                string.Compare(extension, ".mhc", true) == 0 ||
                string.Compare(extension, ".ctx", true) == 0)
            {
                return null; // no alternate stream needed for profile or help file or context information file
            }

            lock (_lock)
            {
                Log.TraceEnter();

                IntPtr fileHandle = IntPtr.Zero;
                StringBuilder strRes = new StringBuilder();
                string streamName = currentfile + ":" + altStreamName;
                int bufferSize = 8192;
                IntPtr readBlock = IntPtr.Zero;

                try
                {
                    SafeFileHandle securedHandle = null;
                    // First check if the stream exists.  If so, read it.
                    if (NativeMethods.GetFileAttributes(streamName) != -1)
                    {
                        //Create read-only handle to alternate stream including opening the stream (GENERIC_READ=0x80000000, FILE_SHARE_READ=0x00000001, OPEN_EXISTING=3, 0=use default file attribute)
                        fileHandle = NativeMethods.CreateFile(streamName, 0x80000000, 1, IntPtr.Zero, 3, 0, IntPtr.Zero);
                        securedHandle = new SafeFileHandle(fileHandle, false);
                    }
                    if (securedHandle != null && !securedHandle.IsInvalid)
                    {
                        uint readResult = 0;

                        // An 8192-byte buffer holds up to 4096 UTF-16 chars per read. Longer
                        // streams are read over several loop passes.
                        readBlock = Marshal.AllocHGlobal(bufferSize);

                        do
                        {
                            // The buffer is cleared before each read, so stale bytes from the
                            // previous block cannot leak into a shorter final block.
                            NativeMethods.ZeroMemory(readBlock, bufferSize);

                            uint uiRead = 0;

                            // The return value is the Win32 BOOL, not a byte count. A non-zero
                            // value means success, and uiRead holds the byte count.
                            readResult = NativeMethods.ReadFile(fileHandle, readBlock, bufferSize, out uiRead, null);

                            if (readResult > 0)  //true
                            {
                                if (uiRead > 0)
                                {
                                    // Bytes are halved into chars: 10 bytes give 5 chars.
                                    // PtrToStringUni decodes as UTF-16 on every platform, which
                                    // matches how WriteAlternateStream stores the text.
                                    strRes.Append(Marshal.PtrToStringUni(readBlock, (int)uiRead / 2));
                                }
                                else
                                {
                                    // A zero-byte read marks end of file. It is reported as an
                                    // error only when nothing at all was read, meaning the stream
                                    // is empty.
                                    if (strRes.Length == 0)
                                    {
                                        throw new InvalidDataException("ReadFile() returned true but read zero bytes");
                                    }
                                    break;
                                }
                            }
                            else      //false
                            {
                                if (uiRead <= 0)
                                {
                                    throw new InvalidDataException("ReadFile() read zero bytes.");
                                }
                                throw new InvalidDataException("ReadFile() returned false");
                            }

                        } while (readResult > 0);
                    }
                }
                catch (Exception exc)
                {
                    // Failures are logged, and whatever was read before the failure is still
                    // returned.
                    Log.PublishException(ExceptionType.Warning, exc, String.Format("Unable to read profile for '{0}'", currentfile));
                }
                finally
                {
                    if (fileHandle != IntPtr.Zero)
                    {
                        NativeMethods.CloseHandle(fileHandle);
                        fileHandle = IntPtr.Zero;
                    }
                    if (readBlock != IntPtr.Zero)
                    {
                        Marshal.FreeHGlobal(readBlock);
                        readBlock = IntPtr.Zero;
                    }
                }

                Log.TraceExit();

                return strRes;
            }
        }

        /*!
         \brief Get the alternate stream from backup file.
         
         Get the alternate stream from backup file.

         \param currentfile		The original file which we don't want to touch
         \param altStreamName	The alternate data stream name

         \return				String containing the alternative stream content
         
         */
        public static StringBuilder ReadBackupProfile(string currentfile, string altStreamName)
        {
            if (String.IsNullOrEmpty(currentfile) || String.IsNullOrEmpty(altStreamName) || FileUtil.FileExists(currentfile) != 1)
            {
                return null;
            }

            var extension = Path.GetExtension(currentfile);
            if (string.Compare(extension, ".prf", StringComparison.OrdinalIgnoreCase) == 0 ||
                string.Compare(extension, ".mhc", StringComparison.OrdinalIgnoreCase) == 0 ||
                string.Compare(extension, ".ctx", StringComparison.OrdinalIgnoreCase) == 0)
            {
                return null; // no alternate stream needed for profile or help file or context information file
            }

           StringBuilder strRes = new StringBuilder();
            string writableProfileName = GetWritableAltStreamName(currentfile, altStreamName);

            //Check if backup profile exists
            if (FileUtil.FileExists(writableProfileName) == 1)
            {
                Log.Debug("read profile from backup location: " + writableProfileName);
                // The backup file is read as text by File.OpenText (UTF-8 unless the file has a
                // byte-order mark). This differs from the stream's UTF-16 form.
                using (var file = File.OpenText(writableProfileName))
                {
                    strRes.Append(file.ReadToEnd());
                }
            }

            return strRes;
        }

        /*!
		 \brief Remove alternate stream.

		 Remove alternate stream.

		 \param currentfile		The original file which we don't want to touch
		 \param altStreamName	The alternate data stream name

		 Example:

		 WADSManager.RemoveAlternateStream("c:\temp\test.txt", "user.profile");
		*/
		public static void RemoveAlternateStream(string currentfile, string altStreamName)
        {
            // Both the stream and the backup file are removed. Any failure is swallowed, so this
            // method never throws.
            if (string.IsNullOrEmpty(currentfile) || string.IsNullOrEmpty(altStreamName) || (FileUtil.FileExists(currentfile) != 1))
            {
                return;
            }
            Log.TraceEnter();
            try
            {
                string streamName = currentfile + ":" + altStreamName;
                // The stream is deleted only when GetFileAttributes shows that it exists, under
                // the lock that readers and writers of the stream hold.
                lock (_lock)
                {
                    if (NativeMethods.GetFileAttributes(streamName) != -1)
                    {
                        NativeMethods.DeleteFile(streamName);
                    }
                }
                string backupProfileName = GetWritableAltStreamName(currentfile, altStreamName);
                if (File.Exists(backupProfileName))
                {
                    File.Delete(backupProfileName); 
                }
            }
            catch { }

            Log.TraceExit();
        }

        /*!
		 \brief Check to see if the alternate stream exists.

		 Check to see if the alternate stream exists.

		 \param currentfile		The original file which we don't want to touch
		 \param altStreamName	The alternate data stream name
		 \return				true if the alternate stream exists

		 Example:

		 WADSManager.DefaultAlternateStreamExists("c:\temp\test.txt", "user.profile");
		*/
		public static bool DefaultAlternateStreamExists(string currentfile, string altStreamName)
        {
            if (string.IsNullOrEmpty(currentfile) || string.IsNullOrEmpty(altStreamName) || FileUtil.FileExists(currentfile) != 1)
            {
                return false;
            }
            string streamName = currentfile + ":" + altStreamName;
            // Only the stream is checked. A backup file alone does not count as existing.
            return !(NativeMethods.GetFileAttributes(streamName) == -1);
        }

        /*!
         \brief Write the profile text to the backup file beside the original file.
         
         Write the profile text to the backup file beside the original file.

         \param currentfile		The original file which we don't want to touch
         \param altStreamName	The alternate data stream name the backup file name is based on
         \param text			The text that will be stored in the backup file
         \param onlyUpdateExistingProfile	Only write when a backup file already exists
         \return				true if the backup file was written
         */
        public static bool WriteBackupProfile(string currentfile, string altStreamName, string text, bool onlyUpdateExistingProfile = false)
        {
            try
            {
                if (String.IsNullOrEmpty(text))
                {
                    return false;
                }
                // When this is called from WriteAlternateStream, altStreamName is the full
                // "file:stream" path. Path.GetExtension still returns the stream's extension, so
                // the backup name comes out the same.
                string writableProfileName = GetWritableAltStreamName(currentfile, altStreamName);
                // Writes when a backup already exists, or when the caller allows creating a new
                // one.
                if (FileUtil.FileExists(writableProfileName) == 1 || !onlyUpdateExistingProfile)
                {
                    if (FileUtil.FileExists(writableProfileName) == 1)
                    {
                        var previousProfile = ReadBackupProfile(currentfile, altStreamName);
                        if (previousProfile != null && previousProfile.Length > 0)
                        {
                            try
                            {
                                // An existing backup is replaced only if it parses as a JSON
                                // object. If it is not valid JSON, the file is left as it is and
                                // false is returned.
                                Newtonsoft.Json.Linq.JObject.Parse(previousProfile.ToString());
                                File.Delete(writableProfileName);
                            }
                            catch
                            {
                                return false;
                            }
                        }
                    }
                    Log.Debug(String.Format("write profile to backup location: {0}", writableProfileName));

                    // File.CreateText overwrites the file and writes UTF-8.
                    using (var outputFile = File.CreateText(writableProfileName))
                    {
                        if (outputFile != null)
                        {
                            outputFile.Write(text);
                        }
                    }
                    return true;
                }
            }
            catch (Exception exc)
            {
                Log.PublishException(ExceptionType.Warning, exc, "Unable to write profile to backup location");
            }
            return false;
        }
	}
}
