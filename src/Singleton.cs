/*
 * Keeps one app-only authenticated SharePoint ClientContext, built through the PnP
 * AuthenticationManager from a client id, secret and site URL held in static fields.
 * SingleInstance must be called first: it stores those values and creates the context and the
 * instance. Any change in the three values drops both and builds them again. GetClientContext then
 * returns the shared context, and rebuilds it lazily if it was cleared.
 */
using Microsoft.SharePoint.Client;
using OfficeDevPnP.Core;

namespace SharePointOTF
{
    class Singleton
    {
        private static Singleton singleInstance = null;

        public static ClientContext context = null;
        public static string ClientId;
        public static string ClientSecret;
        public static string SiteUrl;
        private Singleton()
        {
        }

        public ClientContext GetClientContext()
        {
            if (context == null)
            {
                AuthenticationManager authManager = new AuthenticationManager();
                context = authManager.GetAppOnlyAuthenticatedContext(SiteUrl, ClientId, ClientSecret);
            }
            return context;
        }
        public static Singleton SingleInstance(string Id, string Secretkey, string strURL)
        {
            // A null stored value counts as a change, so calls made with null arguments reset and
            // rebuild every time.
            if (ClientId == null
                || ClientSecret == null
                || SiteUrl == null
                || ClientId != Id
                || ClientSecret != Secretkey
                || SiteUrl != strURL)
            {
                ClientId = Id;
                ClientSecret = Secretkey;
                SiteUrl = strURL;

                context = null;
                singleInstance = null;

            }
            if (singleInstance == null)
            {
                AuthenticationManager authManager = new AuthenticationManager();
                context = authManager.GetAppOnlyAuthenticatedContext(SiteUrl, ClientId, ClientSecret);
                singleInstance = new Singleton();

            }
            return singleInstance;
        }
    }
}
