// Stand-in for Windows' IFilter host (LoadIFilter in query.dll and the filter's text chunks),
// which needs COM and Windows. It returns the file's printable text runs, one run a line; for a
// zip container it does the same over each entry's unpacked bytes.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace IFilterHost
{
    public static class FilterReader
    {
        /// <summary>The text of the file at path. A file that cannot be read throws.</summary>
        public static string GetText(string path)
        {
            byte[] bytes = File.ReadAllBytes(path);
            List<string> runs = new List<string>();
            if (bytes.Length >= 4 && bytes[0] == 'P' && bytes[1] == 'K' && bytes[2] == 3 && bytes[3] == 4)
            {
                using (ZipArchive zip = new ZipArchive(new MemoryStream(bytes), ZipArchiveMode.Read))
                {
                    foreach (ZipArchiveEntry entry in zip.Entries)
                    {
                        using (Stream entryStream = entry.Open())
                        using (MemoryStream unpacked = new MemoryStream())
                        {
                            entryStream.CopyTo(unpacked);
                            byte[] entryBytes = unpacked.ToArray();
                            runs.AddRange(TextRuns.Find(entryBytes, 0, entryBytes.Length));
                        }
                    }
                }
            }
            else
            {
                runs = TextRuns.Find(bytes, 0, bytes.Length);
            }
            return string.Join(Environment.NewLine, runs);
        }
    }
}
