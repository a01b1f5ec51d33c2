/*
 * Tests the ContentEditor control inside separate application domains, each built by Domain around
 * a temporary site folder. Its Web.config names the provider assembly, the provider type and the
 * connection string. The tests reach into a domain only with static methods passed to DoCallBack,
 * and pass values in and out through SetData and GetData. One test checks that naming a type that
 * is no provider makes control creation fail. The other stores a row through
 * OleDbContentDataProvider in this domain, renders the editor in the other domain and then counts
 * handles still open on the database file.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using ContentEditing.OleDb;
using Xunit;

namespace ContentEditing.Tests
{
    public class ContentEditorTests
    {
        [Fact]
        public void ProviderTypeThatIsNoProviderFails()
        {
            AppDomain domain = Domain("ContentEditing.ContentEditor", "");
            try
            {
                // The exception thrown inside the other domain comes out of DoCallBack here, so
                // the test can check its message.
                ApplicationException e = Assert.Throws<ApplicationException>(() => domain.DoCallBack(CreateControls));
                Assert.StartsWith("Failed to create instance of ContentEditing.ContentEditor", e.Message);
            }
            finally
            {
                AppDomain.Unload(domain);
            }
        }

        [Fact]
        public void ViewModeShowsStoredContentAndLeavesNoConnectionOpen()
        {
            // The row is written and the connection closed in the test's own domain, before the
            // rendering domain opens the same file.
            string file = TestPaths.NewDatabase("OleDb/content.sql");
            TestPaths.UseConnectionString("Data Source=" + file);
            OleDbContentDataProvider provider = new OleDbContentDataProvider();
            provider.OpenConnection();
            provider.InsertContent("home", "<p>Home</p>");
            provider.CloseConnection();
            AppDomain domain = Domain("ContentEditing.OleDb.OleDbContentDataProvider", "Data Source=" + file);
            try
            {
                domain.SetData("file", file);
                domain.DoCallBack(RenderInViewMode);
                Assert.Equal("<p>Home</p>", domain.GetData("html"));
                // Zero means that after rendering no file descriptor of the process still points
                // at the database, so every connection the control opened was closed.
                Assert.Equal(0, domain.GetData("open"));
            }
            finally
            {
                AppDomain.Unload(domain);
            }
        }

        /// <summary>
        /// appSettings are read-only once loaded, so each provider setting gets a domain of its own,
        /// marked as Mono's hosting does for an ASP.NET application, so that System.Web reads the
        /// Web.config of the site folder it names.
        /// </summary>
        private static AppDomain Domain(string providerType, string connectionString)
        {
            // A new GUID-named folder per domain keeps each Web.config apart, so one test's
            // settings never reach another.
            string site = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            string config = Path.Combine(Directory.CreateDirectory(site).FullName, "Web.config");
            File.WriteAllText(config, "<configuration><appSettings>" +
                "<add key=\"ContentEditor.ContentDataProviderAssembly\" value=\"ContentEditing\" />" +
                "<add key=\"ContentEditor.ContentDataProviderType\" value=\"" + providerType + "\" />" +
                "</appSettings><connectionStrings><add name=\"ContentEditor.WebContentDatabase\" connectionString=\"" +
                connectionString + "\" /></connectionStrings></configuration>");
            AppDomainSetup setup = new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory, ConfigurationFile = config };
            AppDomain domain = AppDomain.CreateDomain(providerType, null, setup);
            domain.SetData(".appPath", site);
            domain.SetData(".appVPath", "/");
            domain.SetData(".:!MonoAspNetHostedApp!:.", "yes");
            return domain;
        }

        private static void CreateControls()
        {
            new ContentEditor().Controls.Clear();
        }

        private static void RenderInViewMode()
        {
            // The request targets a page on localhost and the response writes to TextWriter.Null.
            // Only the rendered control output is kept, through the StringWriter below.
            HttpContext context = new HttpContext(new HttpRequest("", "http://localhost/Default.aspx", ""), new HttpResponse(TextWriter.Null));
            SessionStateUtility.AddHttpSessionStateToContext(context, new HttpSessionStateContainer("session", new SessionStateItemCollection(),
                new HttpStaticObjectsCollection(), 20, true, HttpCookieMode.UseCookies, SessionStateMode.InProc, false));
            // Setting HttpContext.Current gives the control the request and in-process session
            // built above while it renders.
            HttpContext.Current = context;
            ContentEditor editor = new ContentEditor { ID = "Welcome", ContentId = "home" };
            editor.Controls.Clear();
            StringWriter html = new StringWriter();
            editor.RenderControl(new HtmlTextWriter(html));
            AppDomain.CurrentDomain.SetData("html", html.ToString());

            // Each open SQLite connection holds the database file open.
            byte[] target = new byte[4096];
            // readlink returns -1 for a descriptor it cannot resolve, and Math.Max turns that into
            // length 0. The empty string then matches no path, so such a descriptor is not
            // counted.
            AppDomain.CurrentDomain.SetData("open", Directory.GetFiles("/proc/self/fd").Count(fd =>
                Encoding.UTF8.GetString(target, 0, Math.Max(0, readlink(fd, target, target.Length))) == (string)AppDomain.CurrentDomain.GetData("file")));
        }

        /// <summary>
        /// readlink from libc writes the link target without a terminating zero and returns the
        /// byte count, which is why only that many bytes are decoded.
        /// </summary>
        [DllImport("libc")]
        private static extern int readlink(string path, byte[] buffer, int size);
    }
}
