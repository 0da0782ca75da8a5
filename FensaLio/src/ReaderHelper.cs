/*
 * Helpers for reading map XML: one turns a data element's base64 text, gzip-compressed or not,
 * into a BinaryReader, and one tests whether the reader sits on a given element's closing tag.
 */
using System;
using System.Xml;
using System.IO;
using System.IO.Compression;

namespace FensaLio
{
    public class ReaderHelper
    {
        public static BinaryReader GetDataReader(int width, int height, XmlReader childReader)
        {
            string encoding = childReader.GetAttribute("encoding");
            string compression = childReader.GetAttribute("compression");
            BinaryReader dr = null;

            // Only base64 data is read; any other encoding returns null, and the caller must
            // handle that.
            if (encoding == "base64")
            {
                // get the data out as a base64 string
                string text = childReader.ReadElementContentAsString().Trim();
                byte[] data = Convert.FromBase64String(text);

                Stream input;
                Stream rawInput = new MemoryStream(data, true);
                // Only "gzip" is decompressed; any other compression value reads the decoded bytes
                // as they are.
                if (compression == "gzip")
                { input = new GZipStream(rawInput, CompressionMode.Decompress); }
                else
                { input = rawInput; }

                // The reader owns the stream chain, so disposing it is up to the caller.
                dr = new BinaryReader(input);
            }

            return dr;
        }

        // Converts all the end tag crap into something that isn't 81 characters long, omg.
        public static bool AtEndTagFor(XmlReader xmlReader, string elementName)
        {
            // IsStartElement first moves the reader to content, skipping whitespace and comments,
            // so this call can advance the reader. A closing tag of the wanted name returns true.
            return !xmlReader.IsStartElement() && xmlReader.Name == elementName;
        }
    }

}
