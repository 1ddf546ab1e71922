// Stand-in for the SharePoint client object model (Microsoft.SharePoint.Client), which NuGet does
// not serve here. It holds only the types the scan model and Singleton use; it talks to no server.
namespace Microsoft.SharePoint.Client
{
    /// <summary>A client context opened on one site URL.</summary>
    public class ClientContext
    {
        public ClientContext(string webFullUrl)
        {
            Url = webFullUrl;
        }

        public string Url { get; private set; }
    }

    public class Web
    {
    }

    public class List
    {
    }

    public class ListItem
    {
    }
}
