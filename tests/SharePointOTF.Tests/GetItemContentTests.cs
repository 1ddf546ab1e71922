/*
 * Drives GetObjectData.GetItemContentSP end to end through Scan, with every input built in memory.
 * The inputs are zipped Office Open XML and OpenDocument packages, OneNote-like bytes holding
 * FileDataStoreObjects, PDFs from PdfPig's writer and PNGs drawn with System.Drawing. Each fact
 * checks the returned text and the SPErrorDetail outcome for one family of formats. The OCR cases
 * run tesseract only when ocr is true, and the failure cases expect either a reason or a
 * partial-classification message.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using DistributionServer;
using UglyToad.PdfPig.Content;
using UglyToad.PdfPig.Core;
using UglyToad.PdfPig.Fonts.Standard14Fonts;
using UglyToad.PdfPig.Writer;
using Xunit;

namespace SharePointOTF.Tests
{
    /// <summary>
    /// Items go through GetItemContentSP as the scanner hands them in: the item's stream and a
    /// MemoryStream copy of the same bytes. One class, so that the tests share TempFile in turn.
    /// </summary>
    public class GetItemContentTests
    {
        private const string Word = "http://schemas.openxmlformats.org/wordprocessingml/2006/main";
        private const string Sheet = "http://schemas.openxmlformats.org/spreadsheetml/2006/main";

        /// <summary>
        /// Each call uses a fresh reader, disposed before returning. The item is named "item" plus
        /// the extension, and withCopy false passes null instead of the in-memory copy.
        /// </summary>
        private static SPErrorDetail Scan(string extension, byte[] bytes, out string text, bool ocr = false, bool withCopy = true)
        {
            SPErrorDetail detail = new SPErrorDetail();
            text = string.Empty;
            using (GetObjectData reader = new GetObjectData())
            {
                reader.GetItemContentSP(extension, new MemoryStream(bytes), ref detail, ref text, "item" + extension, withCopy ? new MemoryStream(bytes) : null, ocr);
            }
            return detail;
        }

        /// <summary>A zip of name and content pairs; a content is a string or a byte array.</summary>
        private static byte[] Zip(params object[] entries)
        {
            MemoryStream output = new MemoryStream();
            using (ZipArchive zip = new ZipArchive(output, ZipArchiveMode.Create))
            {
                // Entries come in name and content pairs: index i holds the name and i+1 the
                // content, which is written as is when it is a byte array and UTF-8 encoded
                // otherwise.
                for (int i = 0; i < entries.Length; i += 2)
                {
                    byte[] content = entries[i + 1] as byte[] ?? Encoding.UTF8.GetBytes((string)entries[i + 1]);
                    using (Stream entry = zip.CreateEntry((string)entries[i]).Open())
                    {
                        entry.Write(content, 0, content.Length);
                    }
                }
            }
            // The bytes are taken only after the archive is disposed, because the zip's central
            // directory is written on dispose. MemoryStream.ToArray still works on the closed
            // stream.
            return output.ToArray();
        }

        private static byte[] Docx(string paragraph, params object[] more)
        {
            // A one-paragraph document.xml in the WordprocessingML namespace, followed by any
            // extra name and content pairs, such as a media picture.
            return Zip(new object[] { "word/document.xml", "<w:document xmlns:w=\"" + Word + "\"><w:body><w:p><w:r><w:t>" + paragraph + "</w:t></w:r></w:p></w:body></w:document>" }.Concat(more).ToArray());
        }

        private static byte[] Xlsx(string number, string text)
        {
            // One plain numeric cell and one shared string; the cell has no t="s", so it does not
            // point at the string.
            return Zip("xl/worksheets/sheet1.xml", "<worksheet xmlns=\"" + Sheet + "\"><sheetData><row><c><v>" + number + "</v></c></row></sheetData></worksheet>",
                "xl/sharedStrings.xml", "<sst xmlns=\"" + Sheet + "\"><si><t>" + text + "</t></si></sst>");
        }

        private static byte[] Png(string words)
        {
            using (Bitmap bitmap = new Bitmap(600, 120))
            using (Graphics graphics = Graphics.FromImage(bitmap))
            using (MemoryStream output = new MemoryStream())
            {
                graphics.Clear(Color.White);
                // Large black text on a white 600 by 120 canvas, drawn so that tesseract has
                // readable words to find.
                graphics.DrawString(words, new Font(FontFamily.GenericSansSerif, 36), Brushes.Black, 10, 30);
                bitmap.Save(output, ImageFormat.Png);
                return output.ToArray();
            }
        }

        private static byte[] Pdf(string text, byte[] png = null)
        {
            PdfDocumentBuilder builder = new PdfDocumentBuilder();
            PdfPageBuilder page = builder.AddPage(PageSize.A4);
            page.AddText(text, 12, new PdfPoint(50, 750), builder.AddStandard14Font(Standard14Font.Helvetica));
            if (png != null)
            {
                // The picture is placed on the same page, below the text at y 750.
                page.AddPng(png, new PdfRectangle(50, 500, 650, 620));
            }
            return builder.Build();
        }

        [Fact]
        public void OfficeOpenXmlAndOpenDocumentGiveTheirText()
        {
            string text;
            Assert.True(Scan(".docx", Docx("Quarterly report"), out text).bIsSuccess);
            Assert.Contains("Quarterly report", text);

            byte[] workbook = Zip("xl/worksheets/sheet1.xml", "<worksheet xmlns=\"" + Sheet + "\"><sheetData><row><c><v>123</v></c><c t=\"s\"><v>0</v></c></row></sheetData></worksheet>",
                "xl/worksheets/sheet2.xml", "<worksheet xmlns=\"" + Sheet + "\"><sheetData><row><c><v>456</v></c></row></sheetData></worksheet>",
                "xl/sharedStrings.xml", "<sst xmlns=\"" + Sheet + "\"><si><t>Invoice total</t></si></sst>");
            Assert.True(Scan(".xlsx", workbook, out text).bIsSuccess);
            Assert.Contains("123", text);
            Assert.Contains("456", text);
            Assert.Contains("Invoice total", text);
            // The second cell's value 0 is an index into sharedStrings and must come out as
            // "Invoice total", not as a digit. Neither 123 nor 456 contains a 0, so any 0 left
            // after removing the phrase would be that raw index.
            Assert.DoesNotContain("0", text.Replace("Invoice total", ""));

            // For slides only the text is checked, not bIsSuccess.
            Scan(".pptx", Zip("ppt/slides/slide1.xml", "<p:sld xmlns:p=\"p\" xmlns:a=\"http://schemas.openxmlformats.org/drawingml/2006/main\"><a:t>First slide</a:t></p:sld>",
                "ppt/slides/slide2.xml", "<p:sld xmlns:p=\"p\" xmlns:a=\"http://schemas.openxmlformats.org/drawingml/2006/main\"><a:t>Second slide</a:t></p:sld>"), out text);
            Assert.Contains("First slide", text);
            Assert.Contains("Second slide", text);

            Scan(".odt", Zip("content.xml", "<office:document-content xmlns:office=\"o\" xmlns:text=\"urn:oasis:names:tc:opendocument:xmlns:text:1.0\"><text:p>Open minutes</text:p></office:document-content>"), out text);
            Assert.Contains("Open minutes", text);
        }

        [Fact]
        public void XmlDocAndPlainTextGiveTheFileText()
        {
            string text;
            Scan(".xml", Encoding.ASCII.GetBytes("<order id=\"7\">Widgets</order>"), out text);
            // XML comes back verbatim, markup and attribute included.
            Assert.Equal("<order id=\"7\">Widgets</order>", text);
            // The bytes start with a UTF-8 preamble, and the expected text has no BOM and keeps ü
            // and ß intact.
            Scan(".xml", Encoding.UTF8.GetPreamble().Concat(Encoding.UTF8.GetBytes("<kunde>Gr\u00fc\u00dfe</kunde>")).ToArray(), out text);
            Assert.Equal("<kunde>Gr\u00fc\u00dfe</kunde>", text);
            Scan(".doc", Encoding.ASCII.GetBytes("Legacy memo"), out text);
            Assert.StartsWith("Legacy memo", text);
            Assert.True(Scan(".csv", Encoding.ASCII.GetBytes("name,amount\nbob,5"), out text).bIsSuccess);
            Assert.Equal("name,amount\nbob,5", text);
        }

        /// <summary>OneNote keeps each attached file in a FileDataStoreObject.</summary>
        private static byte[] Store(byte[] data)
        {
            // Layout: the header GUID, the length as 8 little-endian bytes, 12 zero bytes, the
            // data, then the footer GUID. The 16 + 8 + 12 = 36 bytes before the data match the
            // stub's StoreDataOffset of 16 + 8 + 4 + 8.
            return new Guid("BDE316E7-2665-4511-A4C4-8D4D0B7A9EAC").ToByteArray().Concat(BitConverter.GetBytes((long)data.Length))
                .Concat(new byte[12]).Concat(data).Concat(new Guid("71FBA722-0F79-4A0B-BB13-899256426B24").ToByteArray()).ToArray();
        }

        [Fact]
        public void NoteGivesItsTextThenEachAttachmentOnce()
        {
            // Three non-text bytes, the page text in UTF-16LE, then three stored files. The two
            // workbooks differ, so the text of each one can be counted separately.
            byte[] note = new byte[] { 1, 2, 3 }.Concat(Encoding.Unicode.GetBytes("Meeting minutes")).Concat(new byte[] { 0, 0 })
                .Concat(Store(Docx("Attached letter"))).Concat(Store(Xlsx("11", "Alpha"))).Concat(Store(Xlsx("22", "Beta"))).ToArray();
            string text;
            Assert.True(Scan(".one", note, out text).bIsSuccess);
            Assert.StartsWith("Meeting minutes", text);
            Assert.True(text.IndexOf("Attached letter") > text.IndexOf("Meeting minutes"));
            // Splitting on "Alpha" leaves exactly one piece after the first, so the first
            // workbook's text appears once. The stub's GetText skips the stored byte ranges when
            // it collects text runs.
            Assert.Single(text.Split(new[] { "Alpha" }, StringSplitOptions.None).Skip(1));
            Assert.Contains("Beta", text);
        }

        [Fact]
        public void PdfGivesItsTextLayerAndABrokenPdfFails()
        {
            string text;
            byte[] pdf = Pdf("Annual contract terms");
            Assert.True(Scan(".pdf", pdf, out text).bIsSuccess);
            Assert.Contains("Annual contract terms", text);

            // Keeping only the first third of the bytes must give a failure with a non-empty
            // reason rather than an exception.
            SPErrorDetail broken = Scan(".pdf", pdf.Take(pdf.Length / 3).ToArray(), out text);
            Assert.False(broken.bIsSuccess);
            Assert.NotEmpty(broken.strErrorMessage);
        }

        [Fact]
        public void LegacyBinariesGiveTheirTextAndLeaveNoTempCopy()
        {
            byte[] noise = { 0xD0, 0xCF, 0x11, 0xE0, 0, 1, 2 };
            string text;
            Assert.True(Scan(".xls", noise.Concat(Encoding.ASCII.GetBytes("Budget forecast")).Concat(noise).Concat(Encoding.Unicode.GetBytes("Regional totals")).ToArray(), out text).bIsSuccess);
            // Exactly the two runs are expected, the 8-bit one and then the UTF-16LE one, joined
            // by a line break; the surrounding noise bytes add nothing.
            Assert.Equal("Budget forecast" + Environment.NewLine + "Regional totals", text);
            Scan(".ppt", noise.Concat(Encoding.Unicode.GetBytes("Slide title")).Concat(noise).ToArray(), out text);
            Assert.Contains("Slide title", text);
            // The xlsb is a zip whose binary sheet part holds its text as UTF-16LE.
            Scan(".xlsb", Zip("xl/worksheets/sheet1.bin", new byte[] { 9, 0 }.Concat(Encoding.Unicode.GetBytes("Binary cell")).ToArray()), out text);
            Assert.Contains("Binary cell", text);
            // After these scans the scanner's TempFile folder under ExecutionPath must hold no
            // files.
            Assert.Empty(Directory.GetFiles(GetObjectData.ExecutionPath + @"\DDCModule\TempFile"));
        }

        [Fact]
        public void OcrReadsImageItemsAndPicturesAfterTheDocumentText()
        {
            byte[] png = Png("HELLO SCANNER");
            string text;
            Assert.True(Scan(".png", png, out text).bIsSuccess);
            // Without OCR an image item succeeds with empty text.
            Assert.Equal("", text);
            Assert.True(Scan(".png", png, out text, ocr: true).bIsSuccess);
            Assert.Contains("HELLO SCANNER", text);

            // The picture inside the document is read by OCR, and its words must follow the
            // document's own text.
            Assert.True(Scan(".docx", Docx("Quarterly report", "word/media/image1.png", png), out text, ocr: true).bIsSuccess);
            Assert.True(text.IndexOf("HELLO SCANNER") > text.IndexOf("Quarterly report"));

            Assert.True(Scan(".pdf", Pdf("Scanned attachment", png), out text, ocr: true).bIsSuccess);
            Assert.True(text.IndexOf("HELLO SCANNER") > text.IndexOf("Scanned attachment"));

            // An attachment's pictures are read from its own bytes, and the note's picture once.
            byte[] note = Encoding.Unicode.GetBytes("Whiteboard photo").Concat(Store(Docx("Attached letter", "word/media/image1.png", Png("ATTACHED SCAN")))).Concat(Store(png)).ToArray();
            Assert.True(Scan(".one", note, out text, ocr: true).bIsSuccess);
            Assert.Contains("ATTACHED SCAN", text);
            // The picture stored in the note must appear exactly once in the text, and after the
            // note's own words.
            Assert.Single(text.Split(new[] { "HELLO SCANNER" }, StringSplitOptions.None).Skip(1));
            Assert.True(text.IndexOf("HELLO SCANNER") > text.IndexOf("Whiteboard photo"));
        }

        [Fact]
        public void FailuresGiveTheReasonOrPartialClassification()
        {
            string text;
            SPErrorDetail corrupt = Scan(".docx", Encoding.ASCII.GetBytes("PK not a zip"), out text);
            Assert.False(corrupt.bIsSuccess);
            Assert.NotEmpty(corrupt.strErrorMessage);

            // A three-byte media entry that is no real image makes OCR fail, yet the paragraph
            // text still arrives and the message reports partial classification.
            SPErrorDetail partial = Scan(".docx", Docx("Readable part", "word/media/bad.png", new byte[] { 1, 2, 3 }), out text, ocr: true);
            Assert.False(partial.bIsSuccess);
            Assert.Equal("One or more content failed, File is partially classified.", partial.strErrorMessage);
            Assert.Contains("Readable part", text);

            // Bytes that are neither an image nor readable give the whole-file failure message.
            SPErrorDetail unreadable = Scan(".png", new byte[] { 1, 2, 3 }, out text, ocr: true);
            Assert.False(unreadable.bIsSuccess);
            Assert.Equal("File can not be Processed.", unreadable.strErrorMessage);

            // A blank image reads as no text, and the second pass then has no copy to fall back on.
            SPErrorDetail blank = Scan(".png", Png(""), out text, ocr: true, withCopy: false);
            Assert.False(blank.bIsSuccess);
            Assert.Equal("File can not be Processed.", blank.strErrorMessage);
        }
    }
}
