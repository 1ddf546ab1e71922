using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using UglyToad.PdfPig;
using UglyToad.PdfPig.Content;

namespace DDEngine
{
    /// <summary>
    /// Recognises the text of images with the tesseract program, and finds the pictures inside
    /// documents so that their words can be classified too.
    /// </summary>
    public class OCR
    {
        private static readonly string[] PictureExtensions = { ".png", ".jpg", ".jpeg", ".gif", ".bmp", ".tif", ".tiff" };
        private static readonly byte[] PngSignature = { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A };
        private static readonly byte[] JpegStart = { 0xFF, 0xD8, 0xFF };
        private static readonly byte[] JpegEnd = { 0xFF, 0xD9 };

        /// <summary>
        /// Copies the image to a temp file, which is removed afterwards, and returns its text.
        /// </summary>
        public string OCRTesseract(Stream ImageStream, ref ErrorDetail ObjErrorDetail)
        {
            string TempFile = Path.GetTempFileName();
            try
            {
                using (FileStream output = new FileStream(TempFile, FileMode.Create))
                {
                    ImageStream.CopyTo(output);
                }
                return OCRTesseract(TempFile, ref ObjErrorDetail);
            }
            finally
            {
                File.Delete(TempFile);
            }
        }

        /// <summary>
        /// Runs "tesseract FILE stdout" and returns the text it prints. On a failure bIsSuccess
        /// becomes false, strErrorMessage gets the reason, and the text is empty.
        /// </summary>
        public string OCRTesseract(string ImagePath, ref ErrorDetail ObjErrorDetail)
        {
            try
            {
                ProcessStartInfo info = new ProcessStartInfo("tesseract", "\"" + ImagePath.Replace('\\', Path.DirectorySeparatorChar) + "\" stdout")
                {
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    CreateNoWindow = true
                };
                using (Process tesseract = Process.Start(info))
                {
                    var error = tesseract.StandardError.ReadToEndAsync();
                    string text = tesseract.StandardOutput.ReadToEnd();
                    tesseract.WaitForExit();
                    if (tesseract.ExitCode != 0)
                    {
                        ObjErrorDetail.bIsSuccess = false;
                        ObjErrorDetail.strErrorMessage = "tesseract exited with code " + tesseract.ExitCode + ": " + error.Result.Trim();
                        return string.Empty;
                    }
                    return text.Trim();
                }
            }
            catch (Exception ex)
            {
                ObjErrorDetail.bIsSuccess = false;
                ObjErrorDetail.strErrorMessage = ex.Message;
                return string.Empty;
            }
        }

        public List<Stream> GetImageFromWords(Stream DocumentStream)
        {
            return GetImages(DocumentStream);
        }

        public List<Stream> GetImageFromSlides(Stream DocumentStream)
        {
            return GetImages(DocumentStream);
        }

        public List<Stream> GetImageFromCells(Stream DocumentStream)
        {
            return GetImages(DocumentStream);
        }

        public List<Stream> GetImageFromNote(Stream DocumentStream)
        {
            return GetImages(DocumentStream);
        }

        /// <summary>
        /// Each page's images, as PNG where PdfPig can give one, else as their raw bytes.
        /// </summary>
        public List<Stream> GetImageFromPDF(Stream DocumentStream)
        {
            List<Stream> images = new List<Stream>();
            using (PdfDocument document = PdfDocument.Open(((MemoryStream)DocumentStream).ToArray()))
            {
                foreach (Page page in document.GetPages())
                {
                    foreach (IPdfImage image in page.GetImages())
                    {
                        byte[] png;
                        images.Add(new MemoryStream(image.TryGetPng(out png) ? png : image.RawMemory.ToArray()));
                    }
                }
            }
            return images;
        }

        /// <summary>
        /// The pictures in a document's bytes. A zip package gives its picture entries wherever
        /// they sit; other bytes give the PNG and JPEG images found by their signatures. The
        /// stream may be read to its end or closed, so its bytes are taken with ToArray.
        /// </summary>
        private List<Stream> GetImages(Stream DocumentStream)
        {
            byte[] bytes = ((MemoryStream)DocumentStream).ToArray();
            List<Stream> images = new List<Stream>();
            if (StartsWith(bytes, 0, new byte[] { 0x50, 0x4B, 0x03, 0x04 }))
            {
                using (ZipArchive zip = new ZipArchive(new MemoryStream(bytes), ZipArchiveMode.Read))
                {
                    foreach (ZipArchiveEntry entry in zip.Entries.Where(e => PictureExtensions.Contains(Path.GetExtension(e.FullName).ToLowerInvariant())))
                    {
                        MemoryStream image = new MemoryStream();
                        using (Stream entryStream = entry.Open())
                        {
                            entryStream.CopyTo(image);
                        }
                        image.Position = 0;
                        images.Add(image);
                    }
                }
                return images;
            }
            for (int i = 0; i < bytes.Length; i++)
            {
                int end = -1;
                if (StartsWith(bytes, i, PngSignature))
                {
                    end = PngEnd(bytes, i + PngSignature.Length);
                }
                else if (StartsWith(bytes, i, JpegStart))
                {
                    end = IndexOf(bytes, JpegEnd, i + JpegStart.Length);
                    end = end < 0 ? -1 : end + JpegEnd.Length;
                }
                if (end > i)
                {
                    images.Add(new MemoryStream(bytes, i, end - i, false));
                    i = end - 1;
                }
            }
            return images;
        }

        /// <summary>
        /// Walks the PNG chunks from the first one and returns the offset just past IEND, or -1.
        /// </summary>
        private static int PngEnd(byte[] bytes, int chunk)
        {
            while (chunk + 12 <= bytes.Length)
            {
                long length = (long)bytes[chunk] << 24 | (long)bytes[chunk + 1] << 16 | (long)bytes[chunk + 2] << 8 | bytes[chunk + 3];
                long next = chunk + 12 + length;
                if (next > bytes.Length)
                {
                    return -1;
                }
                if (bytes[chunk + 4] == 'I' && bytes[chunk + 5] == 'E' && bytes[chunk + 6] == 'N' && bytes[chunk + 7] == 'D')
                {
                    return (int)next;
                }
                chunk = (int)next;
            }
            return -1;
        }

        private static int IndexOf(byte[] bytes, byte[] pattern, int from)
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

        private static bool StartsWith(byte[] bytes, int at, byte[] prefix)
        {
            if (bytes.Length - at < prefix.Length)
            {
                return false;
            }
            for (int i = 0; i < prefix.Length; i++)
            {
                if (bytes[at + i] != prefix[i])
                {
                    return false;
                }
            }
            return true;
        }
    }
}
