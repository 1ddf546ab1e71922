// Part of the stand-ins for Windows' IFilter host and for Aspose.Note: finds the printable text
// runs in raw bytes, the way a plain strings tool does.
using System.Collections.Generic;
using System.Text;

namespace IFilterHost
{
    internal static class TextRuns
    {
        private const int MinimumLength = 4;

        /// <summary>
        /// Runs of four or more printable ASCII characters, 8-bit or UTF-16LE, in file order,
        /// from start up to end.
        /// </summary>
        public static List<string> Find(byte[] bytes, int start, int end)
        {
            List<string> runs = new List<string>();
            int i = start;
            while (i < end)
            {
                int wide = 0;
                while (i + 2 * wide + 1 < end && IsPrintable(bytes[i + 2 * wide]) && bytes[i + 2 * wide + 1] == 0)
                {
                    wide++;
                }
                if (wide >= MinimumLength)
                {
                    runs.Add(Encoding.Unicode.GetString(bytes, i, 2 * wide));
                    i += 2 * wide;
                    continue;
                }
                int narrow = 0;
                while (i + narrow < end && IsPrintable(bytes[i + narrow]))
                {
                    narrow++;
                }
                if (narrow >= MinimumLength)
                {
                    runs.Add(Encoding.ASCII.GetString(bytes, i, narrow));
                    i += narrow;
                    continue;
                }
                i++;
            }
            return runs;
        }

        private static bool IsPrintable(byte b)
        {
            return (b >= 0x20 && b < 0x7F) || b == (byte)'\t';
        }
    }
}
