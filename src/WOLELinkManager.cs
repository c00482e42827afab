/*
 * Reads and writes the weldaVo link kept inside a document file, choosing the storage by the
 * document's IsCompoundFile flag: compound files hold it as a UTF-16 stream named by IMFile_LINKS,
 * opened through structured storage, while other files use WSCompoundDocument's link stream when
 * they are Open XML packages. The constructors settle _filePath and _wDoc first; GetLinksFromFile
 * reads the link, and ShouldUpdateLinks checks the path, the document's link flag, existence and
 * write access before writing the weldaVoLink additional property into the file.
 */
using System;
using System.Runtime.InteropServices;

//iWovenDotNetAssembly.dll
using Interwoven.Worksite.Common.OLELink;
using weldaVo.IWInterfaces;
using weldaVo.Utilities;

using System.Text;
using System.Runtime.InteropServices.ComTypes;

namespace Com.weldaVo.iwCommandUtilities
{
	public class WOLELinkManager : IWOLELinkManager
	{
		public WOLELinkManager(string strFileName)
		{
			_wDoc = WDocumentManager.GetWObjectFromPath(strFileName);
            _filePath = strFileName;
        }

        /// <summary>
        /// An explicit path wins, else the document's FilePath is used. A document with no FilePath
        /// gets checkout_path only when no path was found at all, otherwise the resolved path, so
        /// both fields end up equal.
        /// </summary>
        public WOLELinkManager(IWDocument doc, string strFileName = null)
        {
            _wDoc = doc;
            _filePath = strFileName;
            if (string.IsNullOrEmpty(_filePath))
            {
                _filePath = _wDoc.FilePath;
            }

            // JIRA [iManDG1498655] added for MS Outlook Plugin, where the wDoc does not
            // have FilePath but is pre-populated when made by WDocumentManager.CreateInstance(e-mail).
            if (string.IsNullOrEmpty(_wDoc.FilePath))
            {
                if (string.IsNullOrEmpty(_filePath) && !string.IsNullOrEmpty(_wDoc.checkout_path))
                {
                    _filePath = _wDoc.FilePath = _wDoc.checkout_path;
                }
                else
                {
                    _wDoc.FilePath = _filePath;
                }
            }
        }

		public IWDocument WDocument
		{
			get
			{
				return _wDoc;
			}
		}

        public string GetLinksFromFile()
        {
            if (_wDoc.IsCompoundFile)
            {
                return GetLinkFromCompoundFile();
            }

            Interwoven.Worksite.Common.OLELink.FileFormat fFileFormat;

            string strCustomXML = GetOpenXMLDocFileValues(out fFileFormat);
            // A file that is not an Open XML package, or whose link stream lacks the marker, gives
            // an empty string.
            if (fFileFormat == Interwoven.Worksite.Common.OLELink.FileFormat.ffNone || string.IsNullOrEmpty(strCustomXML))
            {
                return string.Empty;
            }

            return strCustomXML;
        }

        /*!
		\brief Double check if should update links during WDS call-back before create the link manager.
		       The wDoc should has linked to an weldaVo record if weldaVoLink value exists.
		 */
        public bool ShouldUpdateLinks()
        {
            if (string.IsNullOrEmpty(_filePath))
            {
                return false;
            }

            if (!_wDoc.HasweldaVoLink)
            {
                return false;
            }

            if (FileUtil.FileExists(_filePath) != 1)
            {
                return false;
            }

            if (FileUtil.IsReadOnly(_filePath))
            {
                return false;
            }

            if (!_wDoc.IsCompoundFile)
            {
                // The Open XML path returns true once the link is written.
                return ModifyOpenXMLFile();
            }

            // CFB
            return WriteWeldaVoStreamToCompoundFile();
        }

        private string GetOpenXMLDocFileValues(out Interwoven.Worksite.Common.OLELink.FileFormat lFileFormat)
        {
            var ret = string.Empty;
            bool bFileIsOpen = false;
            WSCompoundDocument comDoc = null;

            // Set before the try so every return and exception path leaves ffNone unless the
            // package check passes.
            lFileFormat = Interwoven.Worksite.Common.OLELink.FileFormat.ffNone;
            try
            {
                comDoc = new WSCompoundDocument();
                comDoc.Open(_filePath, false);
                bFileIsOpen = true;

                if (!comDoc.OpenXMLPackage)
                {
                    // Clearing the flag after closing keeps the finally block from closing the
                    // document a second time.
                    comDoc.Close();
                    bFileIsOpen = false;
                    return ret;
                }

                lFileFormat = comDoc.FileFormat;
                ret = ((IWSLinkStream)comDoc)?.Stream;

                // found URI Browser link
                if (ret.IndexOf("BrivaVo") > 0)
                {
                    return ret;
                }
            }
            catch (Exception exc)
            {
                Log.PublishException(ExceptionType.Warning, exc, "ModifyOpenXMLFile");
                // Unable to open new xml document
            }
            finally
            {
                if (bFileIsOpen && comDoc != null)
                {
                    comDoc.Close();
                }
            }

            return string.Empty;
        }

        private bool ModifyOpenXMLFile()
		{
			bool bRet = false;
			bool bFileIsOpen = false;
			WSCompoundDocument comDoc = null;
			try
			{
				comDoc = new WSCompoundDocument();
				comDoc.Open(_filePath, true);
				bFileIsOpen = true;
                
                // nb: the file may not be open XML.  This is because WADS load plugin 
                // for xml file but we do not have logic to write to xml files yet.
                if (!comDoc.OpenXMLPackage)
				{
					comDoc.Close();
					bFileIsOpen = false;
					return bRet;
				}

				((IWSLinkStream)comDoc).Stream = _wDoc.AdditionalProperties?.ItemByName("weldaVoLink")?.Value;
				// Success is reported once the stream is assigned; a missing weldaVoLink property
				// assigns null.
				bRet = true;
			}
			catch (Exception exc)
			{
				Log.PublishException(ExceptionType.Warning, exc, "ModifyOpenXMLFile");
				// Unable to open new xml document
			}
			finally
			{
                if (bFileIsOpen && (comDoc != null))
				{
					comDoc.Close();
				}
			}

			return bRet;
		}

		private string GetLinkFromCompoundFile()
		{
			IStorage comp = null;
			try
			{
				// This guard tests the document's own FilePath, while the existence check and the
				// open use _filePath.
				if ((null == _wDoc || String.IsNullOrEmpty(_wDoc.FilePath)))
				{
					return string.Empty;
				}

				if (FileUtil.FileExists(_filePath) != 1)
				{
					return string.Empty;
				}
				NativeMethods.StgOpenStorage(_filePath, null, NativeMethods.STGM.SHARE_EXCLUSIVE,
					IntPtr.Zero, 0, out comp);
				if (comp != null)
				{
					IStream stream;
					comp.OpenStream(IMFile_LINKS, IntPtr.Zero, (uint)NativeMethods.STGM.SHARE_EXCLUSIVE, 0, out stream);

					string content = string.Empty;
					if (stream != null)
					{
						System.Runtime.InteropServices.ComTypes.STATSTG statstg; //STGTY_STREAM
						stream.Seek(0, 0, IntPtr.Zero);
						// Flag 1 tells Stat to leave out the element name, since only cbSize is
						// needed.
						stream.Stat(out statstg, 1);

						// Convert 64bit size to 32
						var streamSize = statstg.cbSize;
						// Keeps the low 32 bits of the size: for cbSize 0x100000014, highPart is
						// 0x100000000 and size is 20, which decodes below to 10 UTF-16 characters.
						long highPart = (streamSize >> 32) << 32;
                        int size = (int)(streamSize - highPart);
                        // Receives the byte count Read reports; it is freed right after the read
                        // without being consulted.
                        IntPtr readPosition = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(Int32)));

						byte[] result = new byte[size];
						stream.Read(result, result.Length, readPosition);
						Marshal.FreeCoTaskMem(readPosition);
                        content = Encoding.Unicode.GetString(result);
					}
					Marshal.ReleaseComObject(stream);
					stream = null;

					// Nulling comp after release keeps the finally block from releasing it again.
					Marshal.ReleaseComObject(comp);
					comp = null;

					return content;
				}
			}
			catch (Exception exc)
			{
				Log.PublishException(ExceptionType.Warning, exc, "GetLinkFromCompoundFile");
			}
			finally
			{
				// A file without the link stream throws above; the storage is released all the
				// same, so that it does not keep the file locked.
				if (comp != null)
				{
					Marshal.ReleaseComObject(comp);
				}
			}

			return string.Empty;
		}

		private bool WriteWeldaVoStreamToCompoundFile()
		{
			if (!_wDoc.HasweldaVoLink)
			{
				return false;
			}

			bool bRet = false;
			try
			{
				string inetlink = _wDoc.AdditionalProperties.ItemByName("weldaVoLink").Value;
				if (string.IsNullOrEmpty(inetlink))
				{
					return false;
				}

				Log.TraceEnter();
				IStorage comp = null;
				// Opened read-write with exclusive sharing, so this fails while the file is open
				// elsewhere.
				NativeMethods.StgOpenStorage(_filePath, null, NativeMethods.STGM.READWRITE | NativeMethods.STGM.SHARE_EXCLUSIVE,
					IntPtr.Zero, 0, out comp);
                if (comp != null)
				{
					IStream stream = null;
					try
					{
						comp.OpenStream(IMFile_LINKS, IntPtr.Zero, (uint)NativeMethods.STGM.SHARE_EXCLUSIVE, 0, out stream);
					}
					catch {
                        // Assume there is no such stream.
                    }

					// Only a missing stream is created and written; an existing link stream is
					// left as it is, and the method still returns true once the storage opened.
					if (stream == null)
					{
						comp.CreateStream(IMFile_LINKS, (uint)NativeMethods.STGM.READWRITE | 
                            (uint)NativeMethods.STGM.SHARE_EXCLUSIVE, 0, 0, out stream);
						if (stream != null)
						{
							// link value
							byte[] buffer = Encoding.Unicode.GetBytes(inetlink);
							// Written as UTF-16 bytes with no terminator, the same encoding
							// GetLinkFromCompoundFile decodes.
							stream.Write(buffer, buffer.Length, IntPtr.Zero);
						}
						// The storage is committed only after a new stream was created.
						comp.Commit((uint)NativeMethods.STGM.DIRECT);
					}

					if (stream != null)
					{
						Marshal.ReleaseComObject(stream);
						stream = null;
					}

					Marshal.ReleaseComObject(comp);
					comp = null;

					bRet = true;
				}
			}
			catch (Exception exc)
			{
				Log.PublishException(ExceptionType.Warning, exc, "WriteWeldaVoStreamToCompoundFile");
			}
			Log.TraceExit();
			return bRet;
		}

        IWDocument _wDoc;
        string _filePath;
        /// <summary>
        /// Stream name shared by the compound-file reader and writer.
        /// </summary>
        private const string IMFile_LINKS = "weldaVo_FileLinks";
    }
}
