namespace DistributionServer
{
    /// <summary>
    /// Outcome of extracting one item. It starts as a success; a parser that fails sets
    /// bIsSuccess to false and puts the reason in strErrorMessage.
    /// </summary>
    public class SPErrorDetail
    {
        public bool bIsSuccess = true;
        public string strErrorMessage = string.Empty;
    }
}
