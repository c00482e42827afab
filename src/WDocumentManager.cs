/*
 * Builds the IWDocument for a file from the JSON profile kept with it: the "user.profile"
 * alternate stream first, then the backup profile when that read gives null or empty text. A
 * profile that fails to parse or map is logged as a warning.
 */
using System;
using Newtonsoft.Json.Linq;
using weldaVo.IWInterfaces;
using weldaVo.iwObjects;
using weldaVo.Utilities;

namespace Com.weldaVo.iwCommandUtilities
{
    public static class WDocumentManager
    {
        private const string ProfileStreamName = "user.profile";

        //!\brief The document for a file: its "user.profile" stream, else its backup profile, mapped to a WDocument.
        public static IWDocument GetWObjectFromPath(string filePath)
        {
            Log.TraceEnter();

            WDocument wDoc = null;
            string profile = WADSManager.ReadAlternateStream(filePath, ProfileStreamName)?.ToString();
            if (String.IsNullOrEmpty(profile))
            {
                profile = WADSManager.ReadBackupProfile(filePath, ProfileStreamName)?.ToString();
            }
            if (!String.IsNullOrEmpty(profile))
            {
                try
                {
                    wDoc = JObject.Parse(profile).ToObject<WDocument>();
                }
                catch (Exception exc)
                {
                    Log.PublishException(ExceptionType.Warning, exc, String.Format("Not valid profile for '{0}'", filePath));
                }
            }
            // Callers never get null: with no usable profile the document is empty except for
            // FilePath, which is set in every case.
            wDoc = wDoc ?? new WDocument();
            wDoc.FilePath = filePath;

            Log.TraceExit();
            return wDoc;
        }
    }
}
