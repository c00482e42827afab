/*
 * Checks WOLELinkManager on an Office Open XML package, a file starting with the compound-file
 * signature and a plain text file, each built in the folder from TempFolder. A manager given a
 * linked document asks ShouldUpdateLinks, and a later manager with an empty WDocument reads back
 * what the file then holds.
 */
using System;
using System.IO;
using System.IO.Packaging;
using Newtonsoft.Json.Linq;
using weldaVo.iwObjects;
using Xunit;

namespace Com.weldaVo.iwCommandUtilities.Tests
{
    public class OLELinkTests : TempFolder
    {
        const string Link = "iwl:BrivaVo=DB!12.3";

        static WDocument LinkedDocument()
        {
            return JObject.Parse("{\"weldaVoLink\":\"" + Link + "\"}").ToObject<WDocument>();
        }

        string NewPackage(string name)
        {
            string path = Path.Combine(Folder, name);
            using (var package = Package.Open(path, FileMode.Create))
            {
                var part = package.CreatePart(new Uri("/word/document.xml", UriKind.Relative), "application/xml");
                using (var writer = new StreamWriter(part.GetStream()))
                {
                    writer.Write("<document/>");
                }
            }
            return path;
        }

        [Fact]
        public void OpenXmlPackage_WriteThenReadLink()
        {
            string path = NewPackage("letter.docx");
            // The new package holds no link yet.
            Assert.Equal("", new WOLELinkManager(LinkedDocument(), path).GetLinksFromFile());

            // True here also means the link was written, as the next read shows.
            Assert.True(new WOLELinkManager(LinkedDocument(), path).ShouldUpdateLinks());

            Assert.Equal(Link, new WOLELinkManager(new WDocument(), path).GetLinksFromFile());
        }

        [Fact]
        public void CompoundFile_WriteThenReadLink()
        {
            string path = Path.Combine(Folder, "letter.doc");
            // The eight CompoundFileSignature bytes and four zero bytes, enough for IsCompoundFile
            // to be true.
            File.WriteAllBytes(path, new byte[] { 0xD0, 0xCF, 0x11, 0xE0, 0xA1, 0xB1, 0x1A, 0xE1, 0, 0, 0, 0 });
            Assert.Equal("", new WOLELinkManager(LinkedDocument(), path).GetLinksFromFile());

            Assert.True(new WOLELinkManager(LinkedDocument(), path).ShouldUpdateLinks());
            Assert.Equal(Link, new WOLELinkManager(new WDocument(), path).GetLinksFromFile());

            var other = JObject.Parse("{\"weldaVoLink\":\"other\"}").ToObject<WDocument>();
            // A different link still gives true, yet the read expects the first link, so the
            // stored one stays.
            Assert.True(new WOLELinkManager(other, path).ShouldUpdateLinks());
            Assert.Equal(Link, new WOLELinkManager(new WDocument(), path).GetLinksFromFile());
        }

        [Fact]
        public void PlainFile_HasNoLinkAndTakesNone()
        {
            string path = NewFile("plain.txt");

            Assert.False(new WOLELinkManager(LinkedDocument(), path).ShouldUpdateLinks());
            Assert.Equal("", new WOLELinkManager(LinkedDocument(), path).GetLinksFromFile());
            // A plain file takes no link and keeps its text.
            Assert.Equal("content", File.ReadAllText(path));
        }

        [Fact]
        public void DocumentWithoutLink_WritesNothing()
        {
            string path = NewPackage("letter.docx");

            Assert.False(new WOLELinkManager(new WDocument(), path).ShouldUpdateLinks());
            // A document without a link, or a path to a missing file, gives false.
            Assert.False(new WOLELinkManager(LinkedDocument(), Path.Combine(Folder, "missing.docx")).ShouldUpdateLinks());
        }
    }
}
