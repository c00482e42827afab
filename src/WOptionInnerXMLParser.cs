/*
 * Turns an option's inner XML text into a list of its top-level elements, reading it as a fragment
 * so several sibling roots are allowed. Malformed XML is logged as a warning and gives an empty
 * list instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Linq;
using weldaVo.Utilities;

namespace Com.weldaVo.iwCommandUtilities
{
    public static class WOptionInnerXMLParser
    {
        /// <summary>
        /// Reads an option's text as an XML fragment and returns one XElement per top-level
        /// element. Empty text, or text that is not XML, gives an empty list.
        /// </summary>
        public static List<object> Parse(string innerXml)
        {
            var objects = new List<object>();
            if (String.IsNullOrEmpty(innerXml))
            {
                return objects;
            }
            try
            {
                var settings = new XmlReaderSettings { ConformanceLevel = ConformanceLevel.Fragment };
                using (var reader = XmlReader.Create(new StringReader(innerXml), settings))
                {
                    // Skips leading whitespace, comments and processing instructions so the loop
                    // starts on content.
                    reader.MoveToContent();
                    while (!reader.EOF)
                    {
                        if (reader.NodeType == XmlNodeType.Element)
                        {
                            // ReadFrom consumes the whole element and leaves the reader on the
                            // next node, so no Read follows; "<a/>text<b/>" gives two elements.
                            objects.Add(XNode.ReadFrom(reader));
                        }
                        else
                        {
                            reader.Read();
                        }
                    }
                }
            }
            catch (XmlException exc)
            {
                Log.PublishException(ExceptionType.Warning, exc, "WOptionInnerXMLParser::Parse");
                // Drops elements read before the error, so malformed input never yields a partial
                // list.
                objects.Clear();
            }
            return objects;
        }
    }
}
