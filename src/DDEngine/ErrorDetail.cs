namespace DDEngine
{
    /// <summary>
    /// Outcome of one or more OCR calls. It starts as a success and an OCR failure sets
    /// bIsSuccess to false; nothing sets it back.
    /// </summary>
    public class ErrorDetail
    {
        public bool bIsSuccess = true;
        public string strErrorMessage = string.Empty;
    }
}
