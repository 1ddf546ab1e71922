// Stand-in for the PnP sign-in service (OfficeDevPnP.Core.AuthenticationManager), which NuGet does
// not serve here. It contacts nothing and checks no credentials: it returns a new context for the URL.
using Microsoft.SharePoint.Client;

namespace OfficeDevPnP.Core
{
    public class AuthenticationManager
    {
        public ClientContext GetAppOnlyAuthenticatedContext(string siteUrl, string appId, string appSecret)
        {
            return new ClientContext(siteUrl);
        }
    }
}
