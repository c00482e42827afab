/*
 * Models the document a JSON profile maps onto, plus traits read from the file. JSON fields with
 * no member go into a WAdditionalProperties dictionary, which hands each back as a
 * WAdditionalProperty holding its text; HasweldaVoLink reads one of them. Both computed traits are
 * worked out anew on each read, IsCompoundFile by opening the file at FilePath.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using weldaVo.IWInterfaces;

namespace weldaVo.iwObjects
{
    public class WDocument : WObject, IWDocument
    {
        /// <summary>First eight bytes of every compound (OLE structured storage) file.</summary>
        static readonly byte[] CompoundFileSignature = { 0xD0, 0xCF, 0x11, 0xE0, 0xA1, 0xB1, 0x1A, 0xE1 };

        public long VersionNumber { get; set; }
        public long DocNum { get; set; }
        public string FilePath { get; set; }
        public string checkout_path { get; set; }

        // A profile's fields that no member takes, such as "weldaVoLink", are kept here.
        [JsonExtensionData]
        readonly WAdditionalProperties _additionalProperties = new WAdditionalProperties();

        public IWAdditionalProperties AdditionalProperties
        {
            get { return _additionalProperties; }
        }

        //!\brief true when the file at FilePath begins with the compound-file signature.
        public bool IsCompoundFile
        {
            get
            {
                if (!File.Exists(FilePath))
                {
                    return false;
                }
                var head = new byte[CompoundFileSignature.Length];
                using (var file = File.OpenRead(FilePath))
                {
                    // The whole signature must be read and must match, so a file shorter than
                    // eight bytes gives false.
                    return file.Read(head, 0, head.Length) == head.Length && head.SequenceEqual(CompoundFileSignature);
                }
            }
        }

        public bool HasweldaVoLink
        {
            // False both when the field is missing and when its text is empty.
            get { return !String.IsNullOrEmpty(AdditionalProperties.ItemByName("weldaVoLink")?.Value); }
        }
    }

    public class WAdditionalProperties : Dictionary<string, JToken>, IWAdditionalProperties
    {
        public IWAdditionalProperty ItemByName(string name)
        {
            JToken value;
            // A missing key gives null, so callers use ?. before Value; for a JSON string the
            // token's ToString gives its text without quotes.
            return TryGetValue(name, out value) ? new WAdditionalProperty(value?.ToString()) : null;
        }
    }

    public class WAdditionalProperty : IWAdditionalProperty
    {
        public WAdditionalProperty(string value)
        {
            Value = value;
        }

        public string Value { get; }
    }
}
