/*
 * Gives each test fixture a fresh temporary folder, lets it write text files there, and deletes
 * the folder with its contents on disposal.
 */
using System;
using System.IO;

namespace Com.weldaVo.iwCommandUtilities.Tests
{
    /// <summary>A folder of its own for each test, removed afterwards.</summary>
    public abstract class TempFolder : IDisposable
    {
        /// <summary>
        /// The "N" format gives hyphen-free hex, so each instance gets its own path.
        /// </summary>
        protected readonly string Folder = Path.Combine(Path.GetTempPath(), "iwcu-" + Guid.NewGuid().ToString("N"));

        protected TempFolder()
        {
            Directory.CreateDirectory(Folder);
        }

        protected string NewFile(string name, string text = "content")
        {
            string path = Path.Combine(Folder, name);
            // Replaces any existing file of that name.
            File.WriteAllText(path, text);
            return path;
        }

        public void Dispose()
        {
            // Recursive, so files written by NewFile go with it.
            Directory.Delete(Folder, true);
        }
    }
}
