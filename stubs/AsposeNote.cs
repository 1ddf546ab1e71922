// Stand-in for Aspose.Note, which NuGet does not serve here (a OneNote parser would outgrow its one
// caller). It reads the note's text runs and the files kept in its FileDataStoreObjects.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using IFilterHost;

namespace Aspose.Note
{
    public class Document
    {
        private static readonly byte[] StoreHeader = new Guid("BDE316E7-2665-4511-A4C4-8D4D0B7A9EAC").ToByteArray();
        private static readonly byte[] StoreFooter = new Guid("71FBA722-0F79-4A0B-BB13-899256426B24").ToByteArray();
        // Header GUID, 8-byte length, 4 unused and 8 reserved bytes come before the data.
        private const int StoreDataOffset = 16 + 8 + 4 + 8;

        private readonly byte[] bytes;
        // Start and end of each FileDataStoreObject, footer included, and the file it holds.
        private readonly List<Tuple<int, int, AttachedFile>> stores = new List<Tuple<int, int, AttachedFile>>();

        /// <summary>Reads all the bytes of the stream, from its start when it can seek.</summary>
        public Document(Stream stream)
        {
            if (stream.CanSeek)
            {
                stream.Position = 0;
            }
            using (MemoryStream copy = new MemoryStream())
            {
                stream.CopyTo(copy);
                bytes = copy.ToArray();
            }
            int header = IndexOf(StoreHeader, 0);
            while (header >= 0 && header + StoreDataOffset <= bytes.Length)
            {
                long length = BitConverter.ToInt64(bytes, header + 16);
                int dataStart = header + StoreDataOffset;
                if (length < 0 || length > bytes.Length - dataStart)
                {
                    break;
                }
                byte[] data = new byte[length];
                Array.Copy(bytes, dataStart, data, 0, data.Length);
                int footer = IndexOf(StoreFooter, dataStart + data.Length);
                int end = footer >= 0 ? footer + StoreFooter.Length : dataStart + data.Length;
                stores.Add(Tuple.Create(header, end, IsPicture(data) ? null : new AttachedFile(data, ExtensionOf(data))));
                header = IndexOf(StoreHeader, end);
            }
        }

        /// <summary>The note's text runs, one a line, leaving out the stored files.</summary>
        public string GetText()
        {
            List<string> runs = new List<string>();
            int start = 0;
            foreach (var store in stores)
            {
                runs.AddRange(TextRuns.Find(bytes, start, store.Item1));
                start = store.Item2;
            }
            runs.AddRange(TextRuns.Find(bytes, start, bytes.Length));
            return string.Join(Environment.NewLine, runs);
        }

        /// <summary>The attached files; any other node type gives an empty list.</summary>
        public List<T> GetChildNodes<T>()
        {
            // In this stub any type but AttachedFile gets an empty list, whereas the library's
            // GetChildNodes returns the document's nodes of the requested type.
            if (typeof(T) != typeof(AttachedFile))
            {
                return new List<T>();
            }
            return stores.Where(s => s.Item3 != null).Select(s => (T)(object)s.Item3).ToList();
        }

        private int IndexOf(byte[] pattern, int from)
        {
            for (int i = from; i <= bytes.Length - pattern.Length; i++)
            {
                if (StartsWith(bytes, i, pattern))
                {
                    return i;
                }
            }
            return -1;
        }

        private static bool StartsWith(byte[] data, int at, params byte[] prefix)
        {
            if (data.Length - at < prefix.Length)
            {
                return false;
            }
            for (int i = 0; i < prefix.Length; i++)
            {
                if (data[at + i] != prefix[i])
                {
                    return false;
                }
            }
            return true;
        }

        private static bool IsPicture(byte[] data)
        {
            return StartsWith(data, 0, 0x89, 0x50, 0x4E, 0x47) || StartsWith(data, 0, 0xFF, 0xD8, 0xFF)
                || StartsWith(data, 0, 0x47, 0x49, 0x46, 0x38) || StartsWith(data, 0, 0x42, 0x4D);
        }

        private static string ExtensionOf(byte[] data)
        {
            if (StartsWith(data, 0, 0x25, 0x50, 0x44, 0x46))
            {
                return ".pdf";
            }
            if (StartsWith(data, 0, 0x50, 0x4B, 0x03, 0x04))
            {
                try
                {
                    using (ZipArchive zip = new ZipArchive(new MemoryStream(data), ZipArchiveMode.Read))
                    {
                        foreach (var kind in new[] { Tuple.Create("word/", ".docx"), Tuple.Create("xl/", ".xlsx"), Tuple.Create("ppt/", ".pptx") })
                        {
                            if (zip.Entries.Any(e => e.FullName.StartsWith(kind.Item1)))
                            {
                                return kind.Item2;
                            }
                        }
                    }
                }
                catch (InvalidDataException)
                {
                }
            }
            return ".txt";
        }
    }

    /// <summary>A file attached to the note.</summary>
    public class AttachedFile
    {
        public AttachedFile(byte[] bytes, string extension)
        {
            Bytes = bytes;
            Extension = extension;
        }

        public byte[] Bytes { get; private set; }
        public string Extension { get; private set; }
    }
}
