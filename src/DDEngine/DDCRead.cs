using System;
using System.Linq;
using IFilterHost;
using UglyToad.PdfPig;
using UglyToad.PdfPig.DocumentLayoutAnalysis.TextExtractor;

namespace DDEngine
{
    /// <summary>
    /// Reads the text of items that have no XML parts: PDFs through PdfPig, and legacy binary
    /// formats through the system's IFilter for the file.
    /// </summary>
    public class DDCRead
    {
        /// <summary>
        /// Returns the text of the file at path. A failure comes back in errorMessage with an
        /// empty text, never as an exception.
        /// </summary>
        public string ReadFileByIFilter(string path, ref string errorMessage)
        {
            try
            {
                return FilterReader.GetText(path);
            }
            catch (Exception ex)
            {
                errorMessage = ex.Message;
                return string.Empty;
            }
        }

        /// <summary>
        /// Fills text with every page's text, pages separated by line breaks. On a failure message
        /// gets the reason and text keeps its value. bOption changes nothing.
        /// </summary>
        public void GetTextFromPDF(byte[] data, ref string text, ref string message, bool bOption)
        {
            try
            {
                using (PdfDocument document = PdfDocument.Open(data))
                {
                    text = string.Join(Environment.NewLine, document.GetPages().Select(page => ContentOrderTextExtractor.GetText(page)).ToArray());
                }
            }
            catch (Exception ex)
            {
                message = ex.Message;
            }
        }
    }
}
