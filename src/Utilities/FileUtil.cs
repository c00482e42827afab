using System;
using System.IO;
using System.Linq;

namespace weldaVo.Utilities
{
    public static class FileUtil
    {
        //!\brief 1 when the path names an existing file, else 0.
        public static int FileExists(string path)
        {
            return File.Exists(path) ? 1 : 0;
        }

        public static bool IsReadOnly(string path)
        {
            return (File.GetAttributes(path) & FileAttributes.ReadOnly) == FileAttributes.ReadOnly;
        }

        //!\brief true when the text is not empty and holds only the digits 0 to 9.
        public static bool IsNumeric(string text)
        {
            return !String.IsNullOrEmpty(text) && text.All(c => c >= '0' && c <= '9');
        }
    }
}
