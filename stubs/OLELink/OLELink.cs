// Stand-in for the outside OLE-link assembly (iWovenDotNetAssembly.dll) that WOLELinkManager
// imports. It is not that assembly: it keeps only the names WOLELinkManager calls, and does their
// work on Office Open XML packages with the framework's System.IO.Packaging. The link is kept as
// UTF-8 text in a part of the package of its own.
using System;
using System.IO;
using System.IO.Packaging;

namespace Interwoven.Worksite.Common.OLELink
{
    public enum FileFormat
    {
        ffNone,
        ffOpenXML
    }

    public interface IWSLinkStream
    {
        string Stream { get; set; }
    }

    public class WSCompoundDocument : IWSLinkStream
    {
        static readonly Uri LinkPartUri = new Uri("/weldaVo/link.txt", UriKind.Relative);

        Package _package;

        /// <summary>Opens any existing file; OpenXMLPackage tells whether it is a package.</summary>
        public void Open(string path, bool forWriting)
        {
            if (!File.Exists(path))
            {
                throw new FileNotFoundException("File not found", path);
            }
            try
            {
                // Read-only first: Mono opens any file for writing as an empty package.
                _package = Package.Open(path, FileMode.Open, FileAccess.Read);
                if (forWriting)
                {
                    _package.Close();
                    _package = Package.Open(path, FileMode.Open, FileAccess.ReadWrite);
                }
            }
            catch (Exception)
            {
                _package = null;
            }
        }

        public void Close()
        {
            _package?.Close();
            _package = null;
        }

        public bool OpenXMLPackage => _package != null;

        public FileFormat FileFormat => OpenXMLPackage ? FileFormat.ffOpenXML : FileFormat.ffNone;

        /// <summary>The link kept in the package; "" when it holds none.</summary>
        public string Stream
        {
            get
            {
                if (!_package.PartExists(LinkPartUri))
                {
                    return string.Empty;
                }
                using (var reader = new StreamReader(_package.GetPart(LinkPartUri).GetStream(FileMode.Open, FileAccess.Read)))
                {
                    return reader.ReadToEnd();
                }
            }
            set
            {
                if (_package.PartExists(LinkPartUri))
                {
                    _package.DeletePart(LinkPartUri);
                }
                var part = _package.CreatePart(LinkPartUri, "text/plain");
                using (var writer = new StreamWriter(part.GetStream(FileMode.Create, FileAccess.Write)))
                {
                    writer.Write(value ?? string.Empty);
                }
            }
        }
    }
}
