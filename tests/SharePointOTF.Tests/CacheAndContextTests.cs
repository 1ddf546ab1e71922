/*
 * Checks two pieces of shared static state. SPDbManager's writers put each scan result, wrapped in
 * a TV element, into a new file under the profile's Success or Failed folder, each with its own
 * extension. Singleton hands back one cached client context for as long as the app id, secret and
 * site URL stay the same.
 */
using System.IO;
using Xunit;

namespace SharePointOTF.Tests
{
    public class CacheAndContextTests
    {
        [Fact]
        public void ScanResultsGoToNewSuccessAndFailedCacheFiles()
        {
            string success = SPDbManager.LoadSPDataSuccessIntoFile("<File>ok</File>", "TESTPROFILE");
            string failed = SPDbManager.LoadSPDataFailedIntoFile("<File>bad</File>", "TESTPROFILE");
            try
            {
                Assert.StartsWith(SPDbManager.ExecutionPath + @"\DDCModule\SPCache\TESTPROFILE\Success\", success);
                Assert.EndsWith(".spcs", success);
                Assert.Equal("<TV><File>ok</File></TV>", File.ReadAllText(success));
                Assert.StartsWith(SPDbManager.ExecutionPath + @"\DDCModule\SPCache\TESTPROFILE\Failed\", failed);
                Assert.EndsWith(".spcf", failed);
                Assert.Equal("<TV><File>bad</File></TV>", File.ReadAllText(failed));
                // Writing identical content a second time gives a different path, so a repeated
                // result does not overwrite the first.
                Assert.NotEqual(success, SPDbManager.LoadSPDataSuccessIntoFile("<File>ok</File>", "TESTPROFILE"));
            }
            finally
            {
                // Runs even when an assertion fails and removes the whole TESTPROFILE tree
                // recursively, including the extra file written on the line above.
                Directory.Delete(SPDbManager.ExecutionPath + @"\DDCModule\SPCache\TESTPROFILE", true);
            }
        }

        [Fact]
        public void OneContextPerIdSecretAndUrl()
        {
            Singleton first = Singleton.SingleInstance("app", "secret", "https://tenant.example/sites/a");
            Microsoft.SharePoint.Client.ClientContext context = first.GetClientContext();
            Assert.Same(context, Singleton.SingleInstance("app", "secret", "https://tenant.example/sites/a").GetClientContext());

            // Changing only the secret yields a new context, and changing only the URL below does
            // too.
            Microsoft.SharePoint.Client.ClientContext newSecret = Singleton.SingleInstance("app", "other", "https://tenant.example/sites/a").GetClientContext();
            Assert.NotSame(context, newSecret);
            Singleton site = Singleton.SingleInstance("app", "other", "https://tenant.example/sites/b");
            Assert.NotSame(newSecret, site.GetClientContext());
            Assert.Equal("https://tenant.example/sites/b", site.GetClientContext().Url);

            Microsoft.SharePoint.Client.ClientContext before = site.GetClientContext();
            // Singleton.context is a public static field. Once it is cleared, GetClientContext
            // builds a fresh context for the instance's own URL instead of returning null.
            Singleton.context = null;
            Assert.NotSame(before, site.GetClientContext());
            Assert.Equal("https://tenant.example/sites/b", site.GetClientContext().Url);
        }
    }
}
