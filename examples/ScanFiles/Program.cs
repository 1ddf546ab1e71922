/*
 * Command-line driver that scans each named file and stores the result in a profile's cache. Every
 * file goes through GetObjectData.GetItemContentSP on one shared reader, which is disposed after
 * the last file. The file name, any error and the extracted text are wrapped in an escaped File
 * element. SPDbManager then writes that element to the profile's success or failed cache, and the
 * outcome, the cache path and the text are printed, in argument order.
 */
using System;
using System.IO;
using System.Linq;
using System.Security;
using DistributionServer;
using SharePointOTF;

namespace ScanFiles
{
    /// <summary>
    /// Scans files the way the SharePoint scanner scans library items:
    /// ScanFiles.exe [--ocr] PROFILE FILE...
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            // OCR is on only when the very first argument is exactly --ocr; anywhere else it
            // counts as the profile or a file name. With no arguments FirstOrDefault gives null,
            // so the flag stays false.
            bool bOCREnable = args.FirstOrDefault() == "--ocr";
            string[] rest = bOCREnable ? args.Skip(1).ToArray() : args;
            // A profile and at least one file are required; for example "--ocr p" leaves rest with
            // one element and ends with the usage line and exit code 2.
            if (rest.Length < 2)
            {
                Console.Error.WriteLine("usage: ScanFiles.exe [--ocr] PROFILE FILE...");
                return 2;
            }
            string profile = rest[0];
            using (GetObjectData reader = new GetObjectData())
            {
                foreach (string file in rest.Skip(1))
                {
                    string extension = Path.GetExtension(file).ToLowerInvariant();
                    SPErrorDetail detail = new SPErrorDetail();
                    string text = string.Empty;
                    // A file that cannot be opened throws out of Main here, so no later file is
                    // scanned.
                    using (FileStream stream = File.OpenRead(file))
                    using (MemoryStream copy = new MemoryStream(File.ReadAllBytes(file)))
                    {
                        // The item goes in twice, as an open file stream and as an in-memory copy
                        // of the same bytes; detail and text come back by ref.
                        reader.GetItemContentSP(extension, stream, ref detail, ref text, file, copy, bOCREnable);
                    }
                    // Escaping keeps names, messages or text containing <, & or quotes from
                    // breaking the XML. The Error element is added only when the scan failed.
                    string fragment = "<File Name=\"" + SecurityElement.Escape(Path.GetFileName(file)) + "\">"
                        + (detail.bIsSuccess ? "" : "<Error>" + SecurityElement.Escape(detail.strErrorMessage) + "</Error>")
                        + "<Text>" + SecurityElement.Escape(text) + "</Text></File>";
                    string cacheFile = detail.bIsSuccess
                        ? SPDbManager.LoadSPDataSuccessIntoFile(fragment, profile)
                        : SPDbManager.LoadSPDataFailedIntoFile(fragment, profile);
                    Console.WriteLine(Path.GetFileName(file) + ": " + (detail.bIsSuccess ? "OK" : detail.strErrorMessage));
                    Console.WriteLine("cache: " + cacheFile);
                    Console.WriteLine(text);
                }
            }
            return 0;
        }
    }
}
