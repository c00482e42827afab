// Example caller of the library: writes a profile into a file's "user.profile" stream, reads it
// back, then has WOLELinkManager store the profile's weldaVoLink in the file and read it again.
using System;
using System.IO;
using Com.weldaVo.iwCommandUtilities;

namespace ProfileExample
{
    static class Program
    {
        static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("usage: mono ProfileExample.exe FILE PROFILE.json");
                return 2;
            }
            string file = Path.GetFullPath(args[0]);

            WADSManager.WriteAlternateStream(file, "user.profile", File.ReadAllText(args[1]));
            Console.WriteLine("profile: " + WADSManager.ReadAlternateStream(file, "user.profile"));

            var linkManager = new WOLELinkManager(file);
            Console.WriteLine("ShouldUpdateLinks: " + linkManager.ShouldUpdateLinks());
            Console.WriteLine("link: " + linkManager.GetLinksFromFile());
            return 0;
        }
    }
}
