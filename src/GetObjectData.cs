/*
 * Extracts plain text from a file's bytes so it can be classified, choosing a reader by extension.
 * Office and OpenDocument packages are parsed as zipped XML, OneNote files go through Aspose.Note,
 * and .ppt, .xls, .xlsb and .mht go through an IFilter on a temp file. PDFs go through DDCRead,
 * images through OCR, and anything else is read as raw text. GetItemContentSP dispatches. Parsers
 * write into the ref strItemData and report failure on the ref SPErrorDetail, and GetItemContentSP
 * records any exception a parser throws the same way. With OCR on, text read from images taken
 * from MemoryStreamPart is appended.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Runtime;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using DDEngine;
using DistributionServer;


namespace SharePointOTF
{    
    /// <summary>
    /// Holds the readers and extension lists that every call uses. GetItemContentSP sets
    /// m_bOCREnable at its start, and every parser reads it during that call. This includes the
    /// nested calls ParseNoteFile makes for attachments, so one instance carries per-call state.
    /// </summary>
    public class GetObjectData : IDisposable
    {

        /// <summary>
        /// Released by Dispose(bool).
        /// </summary>
        Component component = new System.ComponentModel.Component();
        /// <summary>
        /// Set once Dispose(bool) has run, so a second Dispose call does nothing more.
        /// </summary>
        private bool disposed = false;
        /// <summary>
        /// Reads .ppt, .xls, .xlsb and .mht files from a temp path through ReadFileByIFilter. Any
        /// problem comes back in its ErrorMessage argument rather than as an exception.
        /// </summary>
        public DDCRead ObjddcRead = new DDCRead();
        /// <summary>
        /// Pulls images out of document copies through the GetImageFrom methods. OCRTesseract
        /// returns text for an image stream or file path and reports its outcome on an ErrorDetail.
        /// </summary>
        public OCR ObjOCR = new OCR();
        /// <summary>
        /// A second DDCRead instance, used in this class only for GetTextFromPDF.
        /// </summary>
        DDCRead ObjScanPDF = new DDCRead();
        /// <summary>
        /// Copy of the bOCREnable argument of the current GetItemContentSP call. The parser methods
        /// have no OCR parameter and read this field instead.
        /// </summary>
        private bool m_bOCREnable = false;

        /// <summary>
        /// Image extensions, matched ignoring case. Files with these extensions get OCR only, and
        /// only when OCR is on.
        /// </summary>
        List<string> ImageFileExtention = new List<string>();
        /// <summary>
        /// Document extensions whose embedded images are OCR'd when OCR is on. Each parser checks
        /// its own extension against this list before pulling images.
        /// </summary>
        List<string> OCRFileExtention = new List<string>();
        /// <summary>
        /// Union of the image and document lists, built in the constructor.
        /// </summary>
        List<string> OCRImageFileExtention = new List<string>();

        /// <summary>
        /// The Fill methods assign new lists, so they must run before the AddRange calls. Otherwise
        /// the union would copy the empty lists created by the field initializers.
        /// </summary>
        public GetObjectData()
        {
            FillImageExtention();
            FillOCRExtention();
            OCRImageFileExtention.AddRange(OCRFileExtention);
            OCRImageFileExtention.AddRange(ImageFileExtention);
        }

        /// <summary>
        /// Entry point. The extension must include the leading dot, and outside the image list it
        /// must match exactly and case-sensitively. For example, ".DOCX" misses every branch until
        /// the final else and is read as raw text. stream carries the content, and MemoryStreamPart
        /// is a second copy of the same bytes for image extraction and the image fallback. Nothing
        /// on these paths sets bIsSuccess to true, so it ends true only if it came in true.
        /// </summary>
        public void GetItemContentSP(string strItemExtention, System.IO.Stream stream, ref SPErrorDetail ObjErrorDetails, ref string strItemData, string ItemPath, MemoryStream MemoryStreamPart, bool bOCREnable = false)
        {
            try
            {
                // Stored in the field because the parsers read it there. ParseNoteFile passes the
                // field back in for attachments, so nested calls keep the same setting.
                m_bOCREnable = bOCREnable;
                // Zipped-package and markup formats. Each extension in this test has its own
                // branch below.
                if ((strItemExtention == ".docx" || strItemExtention == ".xlsx" || strItemExtention == ".pptx" || strItemExtention == ".odt" || strItemExtention == ".ods" || strItemExtention == ".odp" || strItemExtention == ".pptm" || strItemExtention == ".docm" || strItemExtention == ".xlsm" || strItemExtention == ".xml" || strItemExtention == ".one"))
                {                    
                    // Word packages keep their body text in word/document.xml.
                    if (strItemExtention == ".docx" || strItemExtention == ".docm")
                    {
                        if (strItemExtention.Length <= 0) { }
                        else { ParseItemData(stream, "word/document.xml", ref strItemData, ref ObjErrorDetails, strItemExtention, ItemPath, MemoryStreamPart); }
                    }
                    else if (strItemExtention == ".xlsx" || strItemExtention == ".xlsm")
                    {
                        // Worksheets are read for numeric cells, and xl/sharedStrings.xml for the
                        // text cells.
                        ParseDataForExcel(stream, "xl/sharedStrings.xml", ref strItemData, ref ObjErrorDetails, strItemExtention, ItemPath, MemoryStreamPart);
                    }
                    else if (strItemExtention == ".pptx" || strItemExtention == ".pptm")
                    {
                        if (strItemExtention.Length <= 0)
                        { }
                        else
                        {  ParsePPT(stream, ref strItemData, ref ObjErrorDetails, strItemExtention, ItemPath, MemoryStreamPart); }
                    }
                    else if (strItemExtention == ".ods" || strItemExtention == ".odp" || strItemExtention == ".odt")
                    {
                        // OpenDocument text, spreadsheet and presentation files all keep their
                        // text in content.xml.
                        ParseDataOds(stream, "content.xml", ref strItemData, ref ObjErrorDetails, strItemExtention, ItemPath, MemoryStreamPart);
                    }
                    else if (strItemExtention == ".xml")
                    {
                        // XML is returned as decoded text with its markup included. No OCR runs
                        // for it.
                        ParseXmlData(stream, ref strItemData, ref ObjErrorDetails, strItemExtention);
                    }
                    else if (strItemExtention == ".one")
                    {
                        // OneNote files. Attachments inside them are parsed by calling back into
                        // this method.
                        ParseNoteFile(stream, ref strItemData, ref ObjErrorDetails, strItemExtention, ItemPath, MemoryStreamPart);
                    }
                    else
                    {
                        ParseItemData(stream, "content.xml", ref strItemData, ref ObjErrorDetails, strItemExtention, ItemPath, MemoryStreamPart);
                    }
                }                
                else
                {                    
                    // .ppt has no zipped XML, so it is written to disk and read through the
                    // IFilter by path.
                    if (strItemExtention == ".ppt")
                    {
                        {
                            // Declared outside the try so the finally block can delete the file.
                            // If saving fails before this is set, File.Exists(null) returns false
                            // and nothing is deleted.
                            string FullFileName = null;
                            try
                            {
                                string ErrorMessage = string.Empty;
                                // Temp files go under DDCModule\TempFile inside the folder that
                                // ExecutionPath returns.
                                string TempFilePath = GetObjectData.ExecutionPath + @"\DDCModule\TempFile";
                                // Path.GetRandomFileName gives an 8.3 name such as "abcdefgh.ijk".
                                // Removing the dot and adding the extension gives
                                // "abcdefghijk.ppt", so the IFilter sees the real extension.
                                string FileName = Path.GetRandomFileName().Replace(".", "") + strItemExtention;
                                // Copies from the stream's current position, so stream must not
                                // already have been read.
                                SaveStreamAsFile(TempFilePath, stream, FileName);
                                FullFileName = TempFilePath + @"\" + FileName;
                                // The IFilter hands back the text and reports problems through
                                // ErrorMessage instead of throwing. That message is only checked
                                // after OCR has run.
                                strItemData = ObjddcRead.ReadFileByIFilter(FullFileName, ref ErrorMessage);
                                string strOCRValue = string.Empty;

                                if (m_bOCREnable)
                                {
                                    // .ppt is in OCRFileExtention, so with OCR on this test passes
                                    // and slide images are taken from MemoryStreamPart.
                                    if (OCRFileExtention.Contains(strItemExtention, StringComparer.OrdinalIgnoreCase))
                                    {
                                        // One ErrorDetail is shared by every OCRTesseract call in
                                        // the loop. Only its state after the loop is copied out,
                                        // and only when that state is a failure.
                                        ErrorDetail ObjErrorDetail = new ErrorDetail();
                                        List<Stream> ImageStreamList = ObjOCR.GetImageFromSlides(MemoryStreamPart);
                                        foreach (Stream ObjImageStream in ImageStreamList)
                                        {
                                            // Each image's text is prefixed with a line break. Two
                                            // images reading "A" and "B" give NewLine + "A" +
                                            // NewLine + "B".
                                            strOCRValue = strOCRValue + System.Environment.NewLine + ObjOCR.OCRTesseract(ObjImageStream, ref ObjErrorDetail);
                                        }

                                        if (!ObjErrorDetail.bIsSuccess)
                                        {
                                            ObjErrorDetails.bIsSuccess = ObjErrorDetail.bIsSuccess;
                                            ObjErrorDetails.strErrorMessage = ObjErrorDetail.strErrorMessage;
                                        }
                                    }

                                    // bIsSuccess stays false here. When some text was still
                                    // extracted, the specific message is replaced with the
                                    // partial-classification note.
                                    if (!ObjErrorDetails.bIsSuccess && strItemData != "")
                                    {
                                        ObjErrorDetails.strErrorMessage = "One or more content failed, File is partially classified.";
                                    }
                                    // In this branch MemoryStreamPart is closed only when OCR is
                                    // on. With OCR off it is left open for the caller.
                                    if (MemoryStreamPart != null)
                                    {
                                        MemoryStreamPart.Close();
                                        MemoryStreamPart.Dispose();
                                    }
                                }

                                // OCR text is appended after the IFilter text with a line break in
                                // between. With OCR off, strOCRValue is empty and the result
                                // just gains a trailing newline.
                                strItemData = strItemData + System.Environment.NewLine + strOCRValue;
                                // Checked after OCR, so an IFilter error message replaces any OCR
                                // or partial-classification message set above.
                                if (!String.IsNullOrEmpty(ErrorMessage))
                                {
                                    ObjErrorDetails.bIsSuccess = false;
                                    ObjErrorDetails.strErrorMessage = ErrorMessage;
                                }
                            }
                            catch (Exception ex)
                            {
                                // Any exception, including a failed temp-file write, becomes the
                                // error message. The finally block still removes the file.
                                ObjErrorDetails.bIsSuccess = false;
                                ObjErrorDetails.strErrorMessage = ex.Message;
                            }
                            finally
                            {
                                // The temp file is removed on the failure path as well.
                                if (System.IO.File.Exists(FullFileName))
                                {
                                    System.IO.File.Delete(FullFileName);
                                }
                            }
                        }
                    }
                    else if (strItemExtention == ".pdf")
                    {
                        {
                            // PDF handling. Both the text reader and the image extraction work
                            // from one in-memory copy, so MemoryStreamPart is neither used nor
                            // closed on this branch.
                            try
                            {
                                string ErrorMessage = "";
                                string strOCRValue = "";
                                using (MemoryStream mStream = new MemoryStream())
                                {
                                    // Reads the whole input from its current position into
                                    // mStream.
                                    stream.CopyTo(mStream);
                                    // Text and problems come back through the two ref arguments
                                    // rather than a return value.
                                    ObjScanPDF.GetTextFromPDF(mStream.ToArray(), ref strItemData, ref ErrorMessage, true);
                                    // A non-empty ErrorMessage is how GetTextFromPDF signals a
                                    // problem. Its text becomes the error message, even if some
                                    // text was still returned.
                                    if (!string.IsNullOrEmpty(ErrorMessage))
                                    {
                                        ObjErrorDetails.bIsSuccess = false;
                                        ObjErrorDetails.strErrorMessage = ErrorMessage;
                                    }
                                    if (m_bOCREnable)
                                    {

                                        if (OCRFileExtention.Contains(strItemExtention, StringComparer.OrdinalIgnoreCase))
                                        {
                                            ErrorDetail ObjErrorDetail = new ErrorDetail();
                                            // Images come from mStream, the same copy the text was
                                            // read from.
                                            List<Stream> ImageStreamList = ObjOCR.GetImageFromPDF(mStream);
                                            foreach (Stream ObjImageStream in ImageStreamList)
                                            {
                                                strOCRValue = strOCRValue + System.Environment.NewLine + ObjOCR.OCRTesseract(ObjImageStream, ref ObjErrorDetail);
                                            }

                                            if (!ObjErrorDetail.bIsSuccess)
                                            {
                                                ObjErrorDetails.bIsSuccess = ObjErrorDetail.bIsSuccess;
                                                ObjErrorDetails.strErrorMessage = ObjErrorDetail.strErrorMessage;
                                            }
                                        }
                                        // Runs after the reader's error check. So a PDF read error
                                        // with some text returned also ends with the partial
                                        // message when OCR is on.
                                        if (!ObjErrorDetails.bIsSuccess && strItemData != "")
                                        {
                                            ObjErrorDetails.strErrorMessage = "One or more content failed, File is partially classified.";
                                        }
                                    }
                                    strItemData = strItemData + System.Environment.NewLine + strOCRValue;
                                }
                            }
                            catch (Exception ex)
                            {
                                ObjErrorDetails.bIsSuccess = false;
                                ObjErrorDetails.strErrorMessage = ex.Message;
                            }
                        }
                    }
                    else if (ImageFileExtention.Contains(strItemExtention, StringComparer.OrdinalIgnoreCase))
                    {
                        // Image files land here, matched ignoring case, so ".PNG" and ".Jpg" both
                        // qualify. With OCR off nothing is read, and strItemData and the error
                        // details keep their incoming values.
                        if (m_bOCREnable)
                        {
                            ErrorDetail ObjErrorDetail = new ErrorDetail();
                            try
                            {
                                // The first attempt reads straight from stream.
                                strItemData = ObjOCR.OCRTesseract(stream, ref ObjErrorDetail);
                                // An empty or null result triggers a second attempt, using a file
                                // on disk built from MemoryStreamPart.
                                if (string.IsNullOrEmpty(strItemData))
                                {
                                    // Rewound because SaveStreamAsFile copies from the current
                                    // position. MemoryStreamPart must be non-null and open here;
                                    // otherwise the exception lands in the catch below.
                                    MemoryStreamPart.Position = 0;
                                    string ErrorMessage = string.Empty;
                                    string TempFilePath = GetObjectData.ExecutionPath + @"\DDCModule\TempFile";
                                    string FileName = Path.GetRandomFileName().Replace(".", "") + strItemExtention;
                                    SaveStreamAsFile(TempFilePath, MemoryStreamPart, FileName);
                                    string FullFileName = TempFilePath + @"\" + FileName;
                                    // Reset so that only the outcome of the file-based attempt
                                    // decides whether failure is reported.
                                    ObjErrorDetail.bIsSuccess = true;
                                    // The second attempt passes the file path instead of a stream.
                                    strItemData = ObjOCR.OCRTesseract(FullFileName, ref ObjErrorDetail);
                                    if (!ObjErrorDetail.bIsSuccess)
                                    {
                                        ObjErrorDetails.bIsSuccess = ObjErrorDetail.bIsSuccess;
                                        // A fixed message is reported instead of the OCR detail's
                                        // own text.
                                        ObjErrorDetails.strErrorMessage = "File can not be Processed.";
                                    }
                                    if (System.IO.File.Exists(FullFileName))
                                    {
                                        System.IO.File.Delete(FullFileName);
                                    }
                                }
                            }
                            catch (Exception)
                            {
                                // Any exception in either attempt gives the same fixed message,
                                // and strItemData keeps whatever was assigned before it.
                                ObjErrorDetails.bIsSuccess = false;
                                ObjErrorDetails.strErrorMessage = "File can not be Processed.";
                            }
                        }
                    }
                    else if (strItemExtention == ".xlsb" || strItemExtention == ".mht" || strItemExtention == ".xls")
                    {
                        {
                            try
                            {
                                string ErrorMessage = string.Empty;
                                string TempFilePath = GetObjectData.ExecutionPath + @"\DDCModule\TempFile";
                                string FileName = Path.GetRandomFileName().Replace(".", "") + strItemExtention;
                                // Same temp-file IFilter read as the .ppt branch, but no OCR step
                                // runs for these extensions.
                                SaveStreamAsFile(TempFilePath, stream, FileName);
                                string FullFileName = TempFilePath + @"\" + FileName;
                                // Errors arrive through ErrorMessage rather than as exceptions,
                                // and the text is returned as the IFilter gives it.
                                strItemData = ObjddcRead.ReadFileByIFilter(FullFileName, ref ErrorMessage);
                                if (!string.IsNullOrEmpty(ErrorMessage))
                                {
                                    ObjErrorDetails.bIsSuccess = false;
                                    ObjErrorDetails.strErrorMessage = ErrorMessage;
                                }
                                if (System.IO.File.Exists(FullFileName))
                                {
                                    System.IO.File.Delete(FullFileName);
                                }
                            }
                            catch (Exception ex)
                            {
                                ObjErrorDetails.bIsSuccess = false;
                                ObjErrorDetails.strErrorMessage = ex.Message;
                            }
                        }
                    }
                    else if (strItemExtention == ".doc")
                    {
                        {
                            try
                            {
                                if (strItemExtention.Length < 105730000)
                                {
                                    // .doc bytes are decoded by StreamReader, which uses UTF-8
                                    // unless a byte-order mark names another encoding. No .doc
                                    // structure is parsed.
                                    StreamReader reader = new StreamReader(stream);
                                    strItemData = reader.ReadToEnd();

                                    string strOCRValue = string.Empty;
                                    // stream is disposed once read. Image extraction uses
                                    // MemoryStreamPart instead.
                                    stream.Dispose();
                                    if (m_bOCREnable)
                                    {
                                        ErrorDetail ObjErrorDetail = new ErrorDetail();
                                        if (OCRFileExtention.Contains(strItemExtention, StringComparer.OrdinalIgnoreCase))
                                        {
                                            // .doc is in OCRFileExtention, so with OCR on its
                                            // images come from MemoryStreamPart through
                                            // GetImageFromWords.
                                            List<Stream> ImageStreamList = ObjOCR.GetImageFromWords(MemoryStreamPart);
                                            foreach (Stream ObjImageStream in ImageStreamList)
                                            {
                                                strOCRValue = strOCRValue + System.Environment.NewLine + ObjOCR.OCRTesseract(ObjImageStream, ref ObjErrorDetail);
                                            }
                                            ImageStreamList = null;
                                            if (!ObjErrorDetail.bIsSuccess)
                                            {
                                                ObjErrorDetails.bIsSuccess = ObjErrorDetail.bIsSuccess;
                                                ObjErrorDetails.strErrorMessage = ObjErrorDetail.strErrorMessage;
                                            }
                                            // Closed only after OCR has run. With OCR off the
                                            // caller's MemoryStreamPart stays open.
                                            if (MemoryStreamPart != null)
                                            {
                                                MemoryStreamPart.Close();
                                                MemoryStreamPart.Dispose();
                                            }
                                        }
                                        if (!ObjErrorDetails.bIsSuccess && strItemData != "")
                                        {
                                            ObjErrorDetails.strErrorMessage = "One or more content failed, File is partially classified.";
                                        }
                                    }
                                    strItemData = strItemData + System.Environment.NewLine + strOCRValue;
                                }

                            }
                            catch (Exception ex)
                            {
                                ObjErrorDetails.bIsSuccess = false;
                                ObjErrorDetails.strErrorMessage = ex.Message;
                            }
                        }
                    }
                    else
                        try
                        {
                            if (strItemExtention.Length < 105730000)
                            {
                                // Every other extension, including upper-case forms of the package
                                // types, is decoded with Encoding.Default, whose code page depends
                                // on the runtime and machine. No format is parsed and no OCR runs.
                                StreamReader reader = new StreamReader(stream, Encoding.Default);
                                strItemData = reader.ReadToEnd();
                                // The stream is disposed after reading, so the caller cannot reuse
                                // it.
                                stream.Dispose();
                            }
                        }
                        catch (Exception ex)
                        {
                            ObjErrorDetails.bIsSuccess = false;
                            ObjErrorDetails.strErrorMessage = ex.Message;
                        }
                }
            }
            catch (Exception ex)
            {
                // Catches what the parsers let escape. Examples are a non-zip stream handed to the
                // ZipArchive constructors in ParseItemData and ParseDataOds, or any failure inside
                // ParseNoteFile.
                ObjErrorDetails.bIsSuccess = false;
                ObjErrorDetails.strErrorMessage = ex.Message;
            }
            // A full garbage collection runs after every item, on success and failure alike.
            GC.Collect();
        }

        /// <summary>
        /// Reads a OneNote file with Aspose.Note in three steps: the notebook text, then the text
        /// of each attached file in order, then OCR text from MemoryStreamPart's images. It has no
        /// try block, so exceptions reach GetItemContentSP's catch when called from there. On
        /// success, both stream and MemoryStreamPart end disposed.
        /// </summary>
        public void ParseNoteFile(Stream stream, ref string strItemData, ref SPErrorDetail ObjErrorDetails, string FileExtention, string ItemPath, System.IO.MemoryStream MemoryStreamPart)
        {
            string strOCRValue = string.Empty;
            string strAttachment = string.Empty;
            string strAttachmentText = string.Empty;
            // The notebook is loaded from a private in-memory copy. stream itself is read once and
            // disposed at the end.
            System.IO.MemoryStream noteCopy = new System.IO.MemoryStream();
            stream.CopyTo(noteCopy);
            Aspose.Note.Document noteDocument = new Aspose.Note.Document(noteCopy);
            // The text of the whole notebook as one string, before any attachment or OCR text.
            strItemData = noteDocument.GetText();
            // Files attached inside the notebook are extracted one by one and sent back through
            // GetItemContentSP by their own extension, with a copy of their own bytes for OCR. A
            // nested notebook recurses the same way.
            var files = noteDocument.GetChildNodes<Aspose.Note.AttachedFile>();

            // Without attachments no separator is added, so strItemData stays the notebook text
            // alone until OCR.
            if (files.Count > 0)
            {
                foreach (var afile in files)
                {
                    // attachmentStream is disposed by the using block after the nested call, even
                    // if the nested parser already disposed it.
                    using (System.IO.Stream attachmentStream = new System.IO.MemoryStream(afile.Bytes))
                    {
                        // Each attachment starts from an empty strAttachmentText, because some
                        // parsers append to it. Its value is added to strAttachment after every
                        // attachment.
                        strAttachmentText = string.Empty;
                        // The nested call receives the attachment's extension string and a second
                        // MemoryStream over the same bytes as its MemoryStreamPart, which the
                        // nested parser may close. Its errors go into the same ObjErrorDetails, so
                        // one failing attachment marks the whole notebook as failed.
                        GetItemContentSP(afile.Extension, attachmentStream, ref ObjErrorDetails, ref strAttachmentText, ItemPath, new System.IO.MemoryStream(afile.Bytes), m_bOCREnable);
                        // Each attachment's text is prefixed with two line feeds, so attachments
                        // "X" and "Y" give "\n\nX\n\nY". The notebook text is later joined to this
                        // with another "\n\n".
                        strAttachment = strAttachment + "\n\n" + strAttachmentText;
                    }
                }
                strItemData = strItemData + "\n\n" + strAttachment;
            }
            if (m_bOCREnable)
            {
                ErrorDetail ObjErrorDetail = new ErrorDetail();
                // ".one" is in OCRFileExtention, so with OCR on images are taken from the
                // notebook's own copy rather than from any attachment.
                if (OCRFileExtention.Contains(FileExtention, StringComparer.OrdinalIgnoreCase))
                {
                    // MemoryStreamPart here holds the outer .one bytes. Each nested call got its
                    // own copy.
                    List<Stream> ImageStreamList = ObjOCR.GetImageFromNote(MemoryStreamPart);
                    foreach (Stream ObjImageStream in ImageStreamList)
                    {
                        strOCRValue = strOCRValue + System.Environment.NewLine + ObjOCR.OCRTesseract(ObjImageStream, ref ObjErrorDetail);
                    }
                    ImageStreamList = null;
                    if (!ObjErrorDetail.bIsSuccess)
                    {
                        ObjErrorDetails.bIsSuccess = ObjErrorDetail.bIsSuccess;
                        ObjErrorDetails.strErrorMessage = ObjErrorDetail.strErrorMessage;
                    }
                }
                // For example, with notebook text "Hello" and one image whose OCR fails,
                // bIsSuccess ends false and the message is the partial note. With no notebook
                // text, the OCR detail's own message stays.
                if (!ObjErrorDetails.bIsSuccess && strItemData != "")
                {
                    ObjErrorDetails.strErrorMessage = "One or more content failed, File is partially classified.";
                }
            }
            // MemoryStreamPart is closed here no matter whether OCR ran, so it must not be used by
            // the caller afterwards.
            if (MemoryStreamPart != null)
            {
                MemoryStreamPart.Close();
                MemoryStreamPart.Dispose();
            }
            // OCR text comes after the attachment text.
            strItemData = strItemData + System.Environment.NewLine + strOCRValue;
            // The caller's stream is closed here, along with the private copy.
            stream.Close();
            stream.Dispose();
            noteCopy.Close();
            noteCopy.Dispose();
            System.GC.Collect();
        }

        #region Excel Parser

        

        /// <summary>
        /// Reads an .xlsx or .xlsm package. Numeric cells come from every worksheet and all
        /// string text comes from loc, normally xl/sharedStrings.xml. Text is appended to
        /// strReturnValue, so text already passed in is kept.
        /// </summary>
        private void ParseDataForExcel(Stream stream, string loc, ref string strReturnValue, ref SPErrorDetail ObjErrorDetails
            , string FileExtention, string ItemPath, System.IO.MemoryStream MemoryStreamPart)
        {
            // The try covers everything, so a failure partway through keeps whatever text was
            // already appended to strReturnValue.
            try
            {
                string strOCRValue = string.Empty;
                // ZipArchive opens in Read mode with leaveOpen false, so it disposes stream when
                // the using block ends. The caller's stream is closed afterwards.
                using (System.IO.Compression.ZipArchive xlPackage = new System.IO.Compression.ZipArchive(stream))
                {
                    // This path test picks up every sheet part. Relationship parts such as
                    // xl/worksheets/_rels/sheet1.xml.rels end in ".rels" and are skipped. Sheets
                    // are read in archive order.
                    var entries = from e in xlPackage.Entries where e.FullName.Contains("xl/worksheets") && e.FullName.EndsWith(".xml") select e;
                    foreach (var entry in entries)
                    {
                        // The parameter is reused for each entry's stream. The package stream
                        // stays referenced by xlPackage.
                        stream = entry.Open();
                        using (XmlTextReader xr = new XmlTextReader(stream))
                        {
                            // A DOCTYPE is skipped instead of being processed or rejected.
                            xr.DtdProcessing = DtdProcessing.Ignore;
                            XDocument sheetXml = XDocument.Load(xr, LoadOptions.SetBaseUri);
                            // Taking the namespace from the root element lets the query work
                            // whatever namespace URI the sheet uses.
                            var ns = sheetXml.Root.Name.Namespace;

                            // Keeps <v> values of cells that have no t attribute. <c
                            // r="A1"><v>42</v></c> yields "42". <c r="A2" t="s"><v>0</v></c> holds
                            // an index into the shared strings and is skipped.
                            IEnumerable<string> cellValues = from x in sheetXml.Descendants(ns + "v")
                                                                   where x.Parent.Attribute("t") == null
                                                                   select Environment.NewLine + x.Value;

                            // Each value already begins with a line break and the join adds
                            // another, so values 1 and 2 become " " + NewLine + "1" + NewLine +
                            // NewLine + "2". Every sheet adds a leading space.
                            strReturnValue = strReturnValue + " " + string.Join(Environment.NewLine, cellValues);
                            if (stream != null)
                            {
                                stream.Dispose();
                                stream = null;
                            }

                        }
                    }
                    var entries2 = from e in xlPackage.Entries
                                   where e.FullName == loc
                                   select e;

                    // Shared strings are read only when exactly one entry has the exact name loc.
                    // A workbook without that part keeps only its numeric text.
                    if (entries2.Count() == 1)
                    {


                        Stream stream2 = entries2.First().Open();
                        using (XmlTextReader xr2 = new XmlTextReader(stream2))
                        {
                            xr2.DtdProcessing = DtdProcessing.Ignore;
                            XDocument xlSharedString = XDocument.Load(xr2, LoadOptions.SetBaseUri);
                            var ns = xlSharedString.Root.Name.Namespace;

                            // Every <t> in the table is taken, so each run of a rich-text string
                            // is listed on its own.
                            IEnumerable<string> sharedStrings = from x in xlSharedString.Descendants(ns + "t")
                                                                   select Environment.NewLine + x.Value;

                            // Shared strings follow all sheet values, in table order rather than
                            // cell order.
                            strReturnValue = strReturnValue + " " + string.Join(Environment.NewLine, sharedStrings);


                            if (stream2 != null)
                            {
                                stream2.Dispose();
                                stream2 = null;
                            }
                            GC.Collect();
                        }
                    }

                    if (m_bOCREnable)
                    {
                        ErrorDetail ObjErrorDetail = new ErrorDetail();
                        if (OCRFileExtention.Contains(FileExtention, StringComparer.OrdinalIgnoreCase))
                        {
                            // Images for OCR come from MemoryStreamPart rather than from the
                            // package stream the archive is reading.
                            List<Stream> ImageStreamList = ObjOCR.GetImageFromCells(MemoryStreamPart);
                            foreach (Stream ObjImageStream in ImageStreamList)
                            {
                                strOCRValue = strOCRValue + System.Environment.NewLine + ObjOCR.OCRTesseract(ObjImageStream, ref ObjErrorDetail);
                            }
                            ImageStreamList = null;
                            if (!ObjErrorDetail.bIsSuccess)
                            {
                                ObjErrorDetails.bIsSuccess = ObjErrorDetail.bIsSuccess;
                                ObjErrorDetails.strErrorMessage = ObjErrorDetail.strErrorMessage;
                            }
                        }
                        // strReturnValue carries the space added for each sheet. So once any
                        // worksheet part exists it is never "" here, and a failure always gets the
                        // partial message.
                        if (!ObjErrorDetails.bIsSuccess && strReturnValue != "")
                        {
                            ObjErrorDetails.strErrorMessage = "One or more content failed, File is partially classified.";
                        }
                    }
                    // In this parser MemoryStreamPart is closed whether or not OCR ran.
                    if (MemoryStreamPart != null)
                    {
                        MemoryStreamPart.Close();
                        MemoryStreamPart.Dispose();
                    }

                    // OCR text goes last, after the sheet values and shared strings.
                    strReturnValue = strReturnValue + System.Environment.NewLine + strOCRValue;

                }
            }
            catch (Exception ex)
            {
                ObjErrorDetails.bIsSuccess = false;
                ObjErrorDetails.strErrorMessage = ex.Message;
            }
            GC.Collect();
        }

        /// <summary>
        /// Reads worksheet values and shared strings like ParseDataForExcel, but has no separate
        /// image copy. stream serves as both the package and the OCR source, and the archive is
        /// disposed after the catch.
        /// </summary>
        private void ParseDataXl(Stream stream, string loc, ref string strItemData, ref SPErrorDetail ObjErrorDetails, string FileExtention)
        {


            // Built before the try, so a stream that is not a zip archive throws to the caller
            // instead of being recorded.
            ZipArchive zipArchive = new ZipArchive(stream, ZipArchiveMode.Read);
            var entries = from e in zipArchive.Entries where e.FullName.Contains("xl/worksheets") && e.FullName.EndsWith(".xml") select e;
            string strOCRValue = string.Empty;
            try
            {
                foreach (var entry in entries)
                {
                    Stream stream2 = entry.Open();
                    XmlTextReader xr2 = new XmlTextReader(stream2);
                    xr2.DtdProcessing = DtdProcessing.Ignore;
                    {
                        XDocument sheetXml = XDocument.Load(xr2, LoadOptions.SetBaseUri);
                        var ns = sheetXml.Root.Name.Namespace;

                        IEnumerable<string> cellValues = from x in sheetXml.Descendants(ns + "v")
                                                               where x.Parent.Attribute("t") == null
                                                               select Environment.NewLine + x.Value;

                        strItemData = string.Join(Environment.NewLine, cellValues);
                    }
                    stream2.Dispose();
                    xr2.Dispose();
                }

                zipArchive = new ZipArchive(stream, ZipArchiveMode.Read);
                var entries2 = from e in zipArchive.Entries where e.FullName == loc select e;
                {
                    if (entries2.Count() == 1)
                    {
                        Stream stream4 = entries2.First().Open();

                        XmlTextReader xr2 = new XmlTextReader(stream4);
                        xr2.DtdProcessing = DtdProcessing.Ignore;
                        {

                            XDocument xlSharedString = XDocument.Load(xr2, LoadOptions.SetBaseUri);
                            var ns = xlSharedString.Root.Name.Namespace;

                            IEnumerable<string> sharedStrings = from x in xlSharedString.Descendants(ns + "t")
                                                                   select Environment.NewLine + x.Value;

                            string strBasicValue = string.Join(Environment.NewLine, sharedStrings);
                            strItemData = strItemData + " " + strBasicValue;

                        }
                        stream4.Dispose();
                        xr2.Dispose();

                    }
                    if (m_bOCREnable)
                    {
                        ErrorDetail ObjErrorDetail = new ErrorDetail();
                        if (OCRFileExtention.Contains(FileExtention, StringComparer.OrdinalIgnoreCase))
                        {
                            List<Stream> ImageStreamList = ObjOCR.GetImageFromCells(stream);
                            foreach (Stream ObjImageStream in ImageStreamList)
                            {
                                strOCRValue = strOCRValue + System.Environment.NewLine + ObjOCR.OCRTesseract(ObjImageStream, ref ObjErrorDetail);
                            }
                            ImageStreamList = null;
                            ObjErrorDetails.bIsSuccess = ObjErrorDetail.bIsSuccess;
                            ObjErrorDetails.strErrorMessage = ObjErrorDetail.strErrorMessage;
                        }
                        if (!ObjErrorDetails.bIsSuccess && strItemData != "")
                        {
                            ObjErrorDetails.strErrorMessage = "One or more content failed, File is partially classified.";
                        }
                    }
                    strItemData = strItemData + System.Environment.NewLine + strOCRValue;
                }
            }
            catch (Exception ex)
            {
                ObjErrorDetails.bIsSuccess = false;
                ObjErrorDetails.strErrorMessage = ex.Message;
            }
            zipArchive.Dispose();
            GC.Collect();

        }


        #endregion


        #region PPT Parser

        /// <summary>
        /// Collects the text runs of every slide part in a .pptx or .pptm package and appends them
        /// to strItemData. It then optionally appends OCR text from the slide images in
        /// MemoryStreamPart.
        /// </summary>
        public void ParsePPT(Stream stream, ref string strItemData, ref SPErrorDetail ObjErrorDetails, string FileExtention, string ItemPath, System.IO.MemoryStream MemoryStreamPart)
        {
            string strOCRValue = string.Empty;
            try
            {

                ZipArchive zipArchive = new ZipArchive(stream, ZipArchiveMode.Read);
                // "ppt/slides" does not match ppt/slideLayouts or ppt/slideMasters, and
                // relationship parts end in ".rels". So only slide XML is read, in archive order
                // rather than slide number.
                var entries = from e in zipArchive.Entries where e.FullName.Contains("ppt/slides") && e.FullName.EndsWith(".xml") select e;
                foreach (var entry in entries)
                {
                    Stream stream2 = entry.Open();
                    XmlTextReader xr2 = new XmlTextReader(stream2);
                    xr2.DtdProcessing = DtdProcessing.Ignore;
                    XDocument slideXml = XDocument.Load(xr2, LoadOptions.SetBaseUri);

                    // Slide text sits in DrawingML <a:t> runs, so the namespace is fixed here. The
                    // root element carries the PresentationML namespace instead.
                    XNamespace xmlns = @"http://schemas.openxmlformats.org/drawingml/2006/main";

                    // Each run becomes its own line with a blank line between runs. A slide with
                    // no runs adds nothing.
                    IEnumerable<string> textRuns = from x in slideXml.Descendants(xmlns + "t")
                                                          select Environment.NewLine + x.Value;

                    // Appends, so any text passed in through strItemData is kept in front.
                    strItemData = strItemData + string.Join(Environment.NewLine, textRuns);
                    stream2.Dispose();
                    xr2.Dispose();


                }


                if (m_bOCREnable)
                {
                    ErrorDetail ObjErrorDetail = new ErrorDetail();
                    if (OCRFileExtention.Contains(FileExtention, StringComparer.OrdinalIgnoreCase))
                    {
                        // With OCR on and a listed extension, slide images are taken from
                        // MemoryStreamPart.
                        List<Stream> ImageStreamList = ObjOCR.GetImageFromSlides(MemoryStreamPart);
                        foreach (Stream ObjImageStream in ImageStreamList)
                        {
                            strOCRValue = strOCRValue + System.Environment.NewLine + ObjOCR.OCRTesseract(ObjImageStream, ref ObjErrorDetail);
                        }
                        ImageStreamList = null;
                        if (!ObjErrorDetail.bIsSuccess)
                        {
                            ObjErrorDetails.bIsSuccess = ObjErrorDetail.bIsSuccess;
                            ObjErrorDetails.strErrorMessage = ObjErrorDetail.strErrorMessage;
                        }
                    }
                    // Text passed in through strItemData also counts as extracted text here,
                    // because this parser appends rather than replaces.
                    if (!ObjErrorDetails.bIsSuccess && strItemData != "")
                    {
                        ObjErrorDetails.strErrorMessage = "One or more content failed, File is partially classified.";
                    }

                }
                // Closed whether or not OCR ran.
                if (MemoryStreamPart != null)
                {
                    MemoryStreamPart.Close();
                    MemoryStreamPart.Dispose();
                }

                strItemData = strItemData + System.Environment.NewLine + strOCRValue;
                zipArchive.Dispose();
            }
            catch (Exception ex)
            {
                ObjErrorDetails.bIsSuccess = false;
                ObjErrorDetails.strErrorMessage = ex.Message;
            }
            GC.Collect();
        }
        #endregion

        #region Ods & Odp Parser

        /// <summary>
        /// Reads the single content part named by loc from an OpenDocument package and lists its
        /// text:p paragraphs. For all three formats, images for OCR come from MemoryStreamPart
        /// through GetImageFromWords.
        /// </summary>
        private void ParseDataOds(Stream stream, string loc, ref string strItemData, ref SPErrorDetail ObjErrorDetails, string FileExtention
            , string ItemPath, System.IO.MemoryStream MemoryStreamPart)
        {
            // Opened before the try, so a non-zip stream throws out to GetItemContentSP. The
            // archive is disposed after the catch.
            ZipArchive zip = new ZipArchive(stream, ZipArchiveMode.Read);
            string strOCRValue = string.Empty;
            var entries2 = from e in zip.Entries where e.FullName == loc select e;
            try
            {
                // With no entry named content.xml, or more than one, strItemData keeps its
                // incoming value and only OCR text is added.
                if (entries2.Count() == 1)
                {
                    stream = entries2.First().Open();
                    XmlTextReader xr2 = new XmlTextReader(stream);
                    xr2.DtdProcessing = DtdProcessing.Ignore;

                    XDocument contentXml = XDocument.Load(xr2, LoadOptions.SetBaseUri);
                    // This is the fixed OpenDocument text namespace. x.Value joins all text under
                    // a paragraph, spans included.
                    XNamespace ns = @"urn:oasis:names:tc:opendocument:xmlns:text:1.0";
                    IEnumerable<string> paragraphs = from x in contentXml.Descendants(ns + "p")
                                                       select Environment.NewLine + x.Value;
                    // Replaces strItemData instead of appending to it.
                    strItemData = string.Join(Environment.NewLine, paragraphs);
                    stream.Dispose();
                    xr2.Dispose();

                }
                if (m_bOCREnable)
                {
                    ErrorDetail ObjErrorDetail = new ErrorDetail();
                    if (OCRFileExtention.Contains(FileExtention, StringComparer.OrdinalIgnoreCase))
                    {
                        List<Stream> ImageStreamList = ObjOCR.GetImageFromWords(MemoryStreamPart);
                        foreach (Stream ObjImageStream in ImageStreamList)
                        {
                            strOCRValue = strOCRValue + System.Environment.NewLine + ObjOCR.OCRTesseract(ObjImageStream, ref ObjErrorDetail);
                        }
                        ImageStreamList = null;
                        if (!ObjErrorDetail.bIsSuccess)
                        {
                            ObjErrorDetails.bIsSuccess = ObjErrorDetail.bIsSuccess;
                            ObjErrorDetails.strErrorMessage = ObjErrorDetail.strErrorMessage;
                        }
                    }
                    // strItemData here is either the paragraph text or, without a content part,
                    // the value passed in.
                    if (!ObjErrorDetails.bIsSuccess && strItemData != "")
                    {
                        ObjErrorDetails.strErrorMessage = "One or more content failed, File is partially classified.";
                    }

                }
                // Closed whether or not OCR ran.
                if (MemoryStreamPart != null)
                {
                    MemoryStreamPart.Close();
                    MemoryStreamPart.Dispose();
                }

                strItemData = strItemData + System.Environment.NewLine + strOCRValue;
            }
            catch (Exception ex)
            {
                ObjErrorDetails.bIsSuccess = false;
                ObjErrorDetails.strErrorMessage = ex.Message;
            }
            GC.Collect();
            zip.Dispose();
        }
        #endregion

        #region XML Parser
        /// <summary>
        /// Returns the file's own text, markup and all, for .xml items.
        /// </summary>
        private void ParseXmlData(Stream stream, ref string strItemData, ref SPErrorDetail ObjErrorDetails, string strItemExtention)
        {
            try
            {
                if (strItemExtention.Length < 105730000)
                {
                    // Copied into memory first so it can be rewound and decoded from the start.
                    MemoryStream ms = new MemoryStream();
                    stream.CopyTo(ms);
                    // The bytes are decoded as UTF-8, the XML default, unless a byte-order mark
                    // names another Unicode encoding. The XML declaration is not read.
                    ms.Position = 0;
                    strItemData = new StreamReader(ms, Encoding.UTF8, true).ReadToEnd();
                    // On success both streams are disposed, so the caller's stream is closed on
                    // return.
                    stream.Dispose();
                    ms.Dispose();
                }
            }
            catch (Exception ex)
            {
                ObjErrorDetails.bIsSuccess = false;
                ObjErrorDetails.strErrorMessage = ex.Message;
            }
            GC.Collect();
        }
        #endregion

        #region Word Parser
        /// <summary>
        /// Reads the paragraphs of a Word package from the part matching loc, or from
        /// word/document2.xml as a fallback, then adds optional OCR text from MemoryStreamPart.
        /// Exceptions while reading the fallback part are recorded, and OCR still runs.
        /// </summary>
        private void ParseItemData(Stream stream, string loc, ref string strItemData, ref SPErrorDetail ObjErrorDetails, string FileExtention
            , string ItemPath, System.IO.MemoryStream MemoryStreamPart)
        {
            ZipArchive zip = new ZipArchive(stream, ZipArchiveMode.Read);
            {
                // For "word/document.xml" the split gives "word/document" and "xml". Any entry
                // that starts with the first and ends with the second matches.
                var FilePart = loc.Split('.');
                // word/document2.xml also passes this test. A package holding both parts gets a
                // count of 2 and is read from word/document2.xml through the exact-name fallback.
                var entries2 = from e in zip.Entries where e.FullName.StartsWith(FilePart.FirstOrDefault()) && e.FullName.EndsWith(FilePart.LastOrDefault()) select e;
                string loc2 = "word/document2.xml";
                string strOCRValue = string.Empty;
                {
                    try
                    {
                        if (entries2.Count() == 1)
                        {
                            stream = entries2.First().Open();
                            XmlTextReader xr2 = new XmlTextReader(stream);
                            xr2.DtdProcessing = DtdProcessing.Ignore;

                            XDocument documentXml = XDocument.Load(xr2, LoadOptions.SetBaseUri);
                            var ns = documentXml.Root.Name.Namespace;

                            // <w:p> paragraphs. x.Value concatenates every text node below a
                            // paragraph, so its runs come out as one string. A paragraph inside a
                            // text box is listed on its own and also appears within its parent
                            // paragraph's value.
                            IEnumerable<string> paragraphs = from x in documentXml.Descendants(ns + "p")
                                                               select Environment.NewLine + x.Value;
                            // Assigned, not appended, so text passed in through strItemData is
                            // dropped.
                            strItemData = string.Join(Environment.NewLine, paragraphs);
                            stream.Dispose();
                            xr2.Dispose();

                        }

                        else
                        {
                            var entries3 = from e in zip.Entries where e.FullName == loc2 select e;

                            // An error in the fallback is recorded, and execution goes on to OCR.
                            try
                            {
                                if (entries3.Count() == 1)
                                {
                                    stream = entries3.First().Open();
                                    XmlTextReader xr2 = new XmlTextReader(stream);
                                    xr2.DtdProcessing = DtdProcessing.Ignore;

                                    XDocument documentXml = XDocument.Load(xr2, LoadOptions.SetBaseUri);
                                    var ns = documentXml.Root.Name.Namespace;

                                    IEnumerable<string> paragraphs = from x in documentXml.Descendants(ns + "p")
                                                                         select Environment.NewLine + x.Value;
                                    strItemData = string.Join(Environment.NewLine, paragraphs);
                                    stream.Dispose();
                                    xr2.Dispose();

                                }
                            }
                            catch (Exception ex)
                            {
                                ObjErrorDetails.bIsSuccess = false;
                                ObjErrorDetails.strErrorMessage = ex.Message;
                            }

                        }
                        if (m_bOCREnable)
                        {
                            ErrorDetail ObjErrorDetail = new ErrorDetail();
                            if (OCRFileExtention.Contains(FileExtention, StringComparer.OrdinalIgnoreCase))
                            {
                                List<Stream> ImageStreamList = ObjOCR.GetImageFromWords(MemoryStreamPart);
                                foreach (Stream ObjImageStream in ImageStreamList)
                                {
                                    strOCRValue = strOCRValue + System.Environment.NewLine + ObjOCR.OCRTesseract(ObjImageStream, ref ObjErrorDetail);
                                }
                                ImageStreamList = null;
                                if (!ObjErrorDetail.bIsSuccess)
                                {
                                    ObjErrorDetails.bIsSuccess = ObjErrorDetail.bIsSuccess;
                                    ObjErrorDetails.strErrorMessage = ObjErrorDetail.strErrorMessage;
                                }
                                // In this parser MemoryStreamPart is closed only after OCR has run
                                // for a listed extension.
                                if (MemoryStreamPart != null)
                                {
                                    MemoryStreamPart.Close();
                                    MemoryStreamPart.Dispose();
                                }
                            }
                            if (!ObjErrorDetails.bIsSuccess && strItemData != "")
                            {
                                ObjErrorDetails.strErrorMessage = "One or more content failed, File is partially classified.";
                            }
                        }
                        strItemData = strItemData + System.Environment.NewLine + strOCRValue;
                    }
                    catch (Exception ex)
                    {
                        ObjErrorDetails.bIsSuccess = false;
                        ObjErrorDetails.strErrorMessage = ex.Message;
                    }
                }
            }
            GC.Collect();
            // Disposing the archive also closes the caller's stream, because the archive was
            // opened without leaveOpen.
            zip.Dispose();
        }

        /// <summary>
        /// An overload without ItemPath and MemoryStreamPart. It matches loc by exact name and
        /// passes stream to GetImageFromWords for OCR.
        /// </summary>
        private void ParseItemData(Stream stream, string loc, ref string strItemData, ref SPErrorDetail ObjErrorDetails, string FileExtention)
        {
            ZipArchive zip = new ZipArchive(stream, ZipArchiveMode.Read);
            {
                // Exact name match, so word/document2.xml is reached only through the fallback.
                var entries2 = from e in zip.Entries where e.FullName == loc select e;

                string loc2 = "word/document2.xml";
                string strOCRValue = string.Empty;
                {
                    try
                    {
                        if (entries2.Count() == 1)
                        {
                            stream = entries2.First().Open();
                            XmlTextReader xr2 = new XmlTextReader(stream);
                            xr2.DtdProcessing = DtdProcessing.Ignore;

                            XDocument documentXml = XDocument.Load(xr2, LoadOptions.SetBaseUri);
                            var ns = documentXml.Root.Name.Namespace;

                            IEnumerable<string> paragraphs = from x in documentXml.Descendants(ns + "p")
                                                               select Environment.NewLine + x.Value;
                            strItemData = string.Join(Environment.NewLine, paragraphs);
                            stream.Dispose();
                            xr2.Dispose();

                        }

                        else
                        {
                            var entries3 = from e in zip.Entries where e.FullName == loc2 select e;

                            try
                            {
                                if (entries3.Count() == 1)
                                {
                                    stream = entries3.First().Open();
                                    XmlTextReader xr2 = new XmlTextReader(stream);
                                    xr2.DtdProcessing = DtdProcessing.Ignore;

                                    XDocument documentXml = XDocument.Load(xr2, LoadOptions.SetBaseUri);
                                    var ns = documentXml.Root.Name.Namespace;

                                    IEnumerable<string> paragraphs = from x in documentXml.Descendants(ns + "p")
                                                                         select Environment.NewLine + x.Value;
                                    strItemData = string.Join(Environment.NewLine, paragraphs);
                                    stream.Dispose();
                                    xr2.Dispose();

                                }
                            }
                            catch (Exception ex)
                            {
                                ObjErrorDetails.bIsSuccess = false;
                                ObjErrorDetails.strErrorMessage = ex.Message;
                            }

                        }
                        if (m_bOCREnable)
                        {
                            ErrorDetail ObjErrorDetail = new ErrorDetail();
                            if (OCRFileExtention.Contains(FileExtention, StringComparer.OrdinalIgnoreCase))
                            {
                                List<Stream> ImageStreamList = ObjOCR.GetImageFromWords(stream);
                                foreach (Stream ObjImageStream in ImageStreamList)
                                {
                                    strOCRValue = strOCRValue + System.Environment.NewLine + ObjOCR.OCRTesseract(ObjImageStream, ref ObjErrorDetail);
                                }
                                ImageStreamList = null;
                                ObjErrorDetails.bIsSuccess = ObjErrorDetail.bIsSuccess;
                                ObjErrorDetails.strErrorMessage = ObjErrorDetail.strErrorMessage;
                            }
                            if (!ObjErrorDetails.bIsSuccess && strItemData != "")
                            {
                                ObjErrorDetails.strErrorMessage = "One or more content failed, File is partially classified.";
                            }

                        }
                        strItemData = strItemData + System.Environment.NewLine + strOCRValue;
                    }
                    catch (Exception ex)
                    {
                        ObjErrorDetails.bIsSuccess = false;
                        ObjErrorDetails.strErrorMessage = ex.Message;
                    }

                }
            }
            GC.Collect();
            zip.Dispose();
        }
        #endregion
       

        
        /// <summary>
        /// Reads numeric cells from the first worksheet entry, then the shared strings, into
        /// strfiledata. loc defaults to xl/sharedStrings.xml.
        /// </summary>
        private void ParseDataForExcel_a(Stream stream, ref string strfiledata, string loc, ref SPErrorDetail ObjErrorDetails)
        {
            // Only an empty loc selects the default. A null loc does not equal "" and is left as
            // is.
            if (loc == "")
            {
                loc = "xl/sharedStrings.xml";
            }

            // Errors are caught and dropped without touching ObjErrorDetails. strfiledata keeps
            // whatever it held when the failure happened.
            try
            {
                ZipArchive xlPackage = new ZipArchive(stream);
                var entries = from e in xlPackage.Entries where e.FullName.Contains("xl/worksheets") && e.FullName.EndsWith(".xml") select e;
                foreach (var entry in entries)
                {
                    stream = entry.Open();
                    using (XmlTextReader xr = new XmlTextReader(stream))
                    {
                        xr.DtdProcessing = DtdProcessing.Ignore;
                        XDocument sheetXml = XDocument.Load(xr, LoadOptions.SetBaseUri);
                        var ns = sheetXml.Root.Name.Namespace;

                        IEnumerable<string> cellValues = from x in sheetXml.Descendants(ns + "v")
                                                               where x.Parent.Attribute("t") == null
                                                               select Environment.NewLine + x.Value;

                        strfiledata = string.Join(Environment.NewLine, cellValues);

                        if (stream != null)
                        {
                            stream.Dispose();
                            stream = null;
                        }
                        // Stops after the first worksheet entry in archive order.
                        break;
                    }
                }

                var entries2 = from e in xlPackage.Entries where e.FullName == loc select e;
                if (entries2.Count() == 1)
                {
                    Stream stream2 = entries2.First().Open();
                    using (XmlTextReader xr2 = new XmlTextReader(stream2))
                    {
                        xr2.DtdProcessing = DtdProcessing.Ignore;
                        XDocument xlSharedString = XDocument.Load(xr2, LoadOptions.SetBaseUri);
                        var ns = xlSharedString.Root.Name.Namespace;

                        IEnumerable<string> sharedStrings = from x in xlSharedString.Descendants(ns + "t")
                                                               select Environment.NewLine + x.Value;

                        strfiledata = string.Join(Environment.NewLine, sharedStrings);



                        if (stream2 != null)
                        {
                            stream2.Dispose();
                            stream2 = null;
                        }
                        GC.Collect();
                    }
                }


                // After the loop, stream is null if a worksheet was read. If no worksheet matched,
                // it is still the package stream and is disposed here.
                if (stream != null)
                {
                    stream.Dispose();
                    stream = null;
                }
            }
            catch (Exception)
            {
            }
            GC.Collect();
        }

        #region Save Stream As File
        /// <summary>
        /// Save Stream As File
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="inputStream"></param>
        /// <param name="fileName"></param>
        public static void SaveStreamAsFile(string filePath, Stream inputStream, string fileName)
        {
            // DirectoryInfo.Create also creates any missing parent folders.
            DirectoryInfo info = new DirectoryInfo(filePath);
            if (!info.Exists)
            {
                info.Create();
            }
            string path = Path.Combine(filePath, fileName);
            // FileMode.Create overwrites a file of the same name.
            using (FileStream outputFileStream = new FileStream(path, FileMode.Create))
            {
                // Copies from the stream's current position to its end. A stream already read
                // gives an empty or truncated file.
                inputStream.CopyTo(outputFileStream);
            }
            System.GC.Collect();
        }
        #endregion Save Stream As File

        /// <summary>
        /// A folder path derived from the entry assembly's location, without a trailing separator.
        /// </summary>
        public static string ExecutionPath
        {
            get
            {
                // Assembly.GetEntryAssembly returns null when the process has no managed entry
                // assembly, and this property then throws.
                string executablePath = Assembly.GetEntryAssembly().Location;
                string trimmedPath = executablePath.TrimEnd('\\');

                // A path such as "C:\app\run.exe" becomes "C:\app\run.exe\" here.
                string callingPath = ((trimmedPath.EndsWith("\\")) ? trimmedPath : trimmedPath + "\\");
                DirectoryInfo parentDir = Directory.GetParent(callingPath);
                // parentDir.Parent is the folder one level above the GetParent result. With the
                // trailing separator added above, that is the executable's own folder.
                var parentDirPath = parentDir.Parent.FullName;

                return parentDirPath;

            }
        }

        #region IDisposable Members

        public void Dispose()
        {
            try
            {
                // Runs Dispose(true), suppresses finalization, then forces a collection and waits
                // for finalizers. Any exception is swallowed.
                Dispose(true);
                GC.SuppressFinalize(this);
                System.GC.Collect();
                System.GC.WaitForPendingFinalizers();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Releases only component. ObjddcRead, ObjOCR and ObjScanPDF are not disposed here.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                if (disposing)
                {
                    component.Dispose();
                }
                this.disposed = true;
            }
        }

        #endregion
        #region Fill Image Extention
        /// <summary>
        /// Replaces the list with a fresh one. Lookups use OrdinalIgnoreCase, so the mixed case of
        /// entries such as ".TIFF" and ".tiff" does not matter. A repeated entry such as ".wmf" has
        /// no effect on Contains.
        /// </summary>
        private void FillImageExtention()
        {
            try
            {
                ImageFileExtention = new List<string>();
                ImageFileExtention.Add(".png");
                ImageFileExtention.Add(".jpg");
                ImageFileExtention.Add(".bmp");
                ImageFileExtention.Add(".tif");
                ImageFileExtention.Add(".gif");
                ImageFileExtention.Add(".ico");
                ImageFileExtention.Add(".tga");
                ImageFileExtention.Add(".pcx");
                ImageFileExtention.Add(".wbmp");
                ImageFileExtention.Add(".wmf");
                ImageFileExtention.Add(".jp2");
                ImageFileExtention.Add(".jpc");
                ImageFileExtention.Add(".pgx");
                ImageFileExtention.Add(".pnm");
                ImageFileExtention.Add(".ras");
                ImageFileExtention.Add(".mng");
                ImageFileExtention.Add(".ska");
                ImageFileExtention.Add(".raw");
                ImageFileExtention.Add(".psd");
                ImageFileExtention.Add(".TIFF");
                ImageFileExtention.Add(".JPEG");
                ImageFileExtention.Add(".PCX");
                ImageFileExtention.Add(".SKA");
                ImageFileExtention.Add(".emf");
                ImageFileExtention.Add(".webp");
                ImageFileExtention.Add(".HEIF");
                ImageFileExtention.Add(".HEIC");
                ImageFileExtention.Add(".SVG");
                ImageFileExtention.Add(".AI");
                ImageFileExtention.Add(".EPS");
                ImageFileExtention.Add(".jpe");
                ImageFileExtention.Add(".jif");
                ImageFileExtention.Add(".dds");
                ImageFileExtention.Add(".ppm");
                ImageFileExtention.Add(".jfif");
                ImageFileExtention.Add(".jfi");
                ImageFileExtention.Add(".tiff");
                ImageFileExtention.Add(".arw");
                ImageFileExtention.Add(".cr2");
                ImageFileExtention.Add(".nrw");
                ImageFileExtention.Add(".k25");
                ImageFileExtention.Add(".dib");
                ImageFileExtention.Add(".ind");
                ImageFileExtention.Add(".indd");
                ImageFileExtention.Add(".indt");
                ImageFileExtention.Add(".j2k");
                ImageFileExtention.Add(".jpf");
                ImageFileExtention.Add(".jpx");
                ImageFileExtention.Add(".jpm");
                ImageFileExtention.Add(".mj2");
                ImageFileExtention.Add(".svgz");
                ImageFileExtention.Add(".emz");
                ImageFileExtention.Add(".fpix");
                ImageFileExtention.Add(".fpx");
                ImageFileExtention.Add(".pict");
                ImageFileExtention.Add(".pct");
                ImageFileExtention.Add(".pntg");
                ImageFileExtention.Add(".qtif");
                ImageFileExtention.Add(".sgi");
                ImageFileExtention.Add(".tpic");
                ImageFileExtention.Add(".wmf");
                ImageFileExtention.Add(".wmz");
                ImageFileExtention.Add(".apng");
                ImageFileExtention.Add(".cur");
            }
            catch (Exception)
            {

            }
        }
        #endregion

        #region Fill OCR Extention
        /// <summary>
        /// Only the parsers that check this list run image OCR. ".xml" is listed, but ParseXmlData
        /// has no OCR step. ".xls", ".xlsb" and ".mht" are listed too, but their IFilter branch has
        /// none either.
        /// </summary>
        private void FillOCRExtention()
        {
            try
            {
                OCRFileExtention = new List<string>();
                OCRFileExtention.Add(".csv");
                OCRFileExtention.Add(".dot");
                OCRFileExtention.Add(".doc");
                OCRFileExtention.Add(".docx");
                OCRFileExtention.Add(".dotx");
                OCRFileExtention.Add(".dotm");
                OCRFileExtention.Add(".docm");
                OCRFileExtention.Add(".dif");
                OCRFileExtention.Add(".dbf");
                OCRFileExtention.Add(".html");
                OCRFileExtention.Add(".pot");
                OCRFileExtention.Add(".ppa");
                OCRFileExtention.Add(".ppam");
                OCRFileExtention.Add(".pps");
                OCRFileExtention.Add(".ppsm");
                OCRFileExtention.Add(".pptm");
                OCRFileExtention.Add(".potx");
                OCRFileExtention.Add(".pdf");
                OCRFileExtention.Add(".ppt");
                OCRFileExtention.Add(".pptx");
                OCRFileExtention.Add(".mht");
                OCRFileExtention.Add(".mhtml");
                OCRFileExtention.Add(".odg");
                OCRFileExtention.Add(".otg");
                OCRFileExtention.Add(".ott");
                OCRFileExtention.Add(".otp");
                OCRFileExtention.Add(".ots");
                OCRFileExtention.Add(".odt");
                OCRFileExtention.Add(".odp");
                OCRFileExtention.Add(".sxw");
                OCRFileExtention.Add(".stw");
                OCRFileExtention.Add(".uot");
                OCRFileExtention.Add(".sxi");
                OCRFileExtention.Add(".sti");
                OCRFileExtention.Add(".sxc");
                OCRFileExtention.Add(".stc");
                OCRFileExtention.Add(".xlm");
                OCRFileExtention.Add(".xml");
                OCRFileExtention.Add(".xlr");
                OCRFileExtention.Add(".xlsm");
                OCRFileExtention.Add(".xps");
                OCRFileExtention.Add(".xls");
                OCRFileExtention.Add(".xlsx");
                OCRFileExtention.Add(".xlsb");
                OCRFileExtention.Add(".tex");
                OCRFileExtention.Add(".rtf");
                OCRFileExtention.Add(".wks");
                OCRFileExtention.Add(".wps");
                OCRFileExtention.Add(".wpd");
                OCRFileExtention.Add(".one");
            }
            catch (Exception)
            {

            }
        }
        #endregion
    }

}
