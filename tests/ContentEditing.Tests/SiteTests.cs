/*
 * Drives the example content site end to end over HTTP. A class fixture starts the site once for
 * the test class and stops it afterwards. Each test uses small cookie-keeping browser sessions to
 * load pages and post forms back. Posting scrapes the hidden fields and buttons from the page last
 * fetched, so every Post depends on the Page left by the previous Get or Post.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using Xunit;

namespace ContentEditing.Tests
{
    /// <summary>
    /// Runs the README's start command: the example site in fastcgi-mono-server4 behind nginx,
    /// over the SQL Server stand-in.
    /// </summary>
    public sealed class SiteFixture : IDisposable
    {
        /// <summary>
        /// The start script's process, kept so Dispose can signal it by id.
        /// </summary>
        private readonly Process start;

        public SiteFixture()
        {
            ProcessStartInfo info = new ProcessStartInfo("bash", "examples/ContentSite/start");
            info.WorkingDirectory = TestPaths.Top();
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;
            start = Process.Start(info);
            string line;
            // Reads output until the script prints its ready line. If the script exits first,
            // ReadLine returns null and the assert below fails the fixture.
            while ((line = start.StandardOutput.ReadLine()) != null && !line.StartsWith("Content site: "))
            {
            }
            Assert.NotNull(line);
        }

        public void Dispose()
        {
            // Sends TERM through the kill command rather than killing the process outright, then
            // waits for both the kill command and the script to exit.
            Process.Start("kill", "-TERM " + start.Id).WaitForExit();
            start.WaitForExit();
        }
    }

    public class SiteTests : IClassFixture<SiteFixture>
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test stores content under its own id.
        /// </summary>
        private readonly string id = "test-" + Guid.NewGuid().ToString("N");

        [Fact]
        public void ViewModeShowsStoredHtmlAndEditingIsPerSession()
        {
            Browser editor = Stored("?ids=Welcome," + id, "<b>Stored ü</b>");
            Browser visitor = new Browser("?ids=Welcome," + id);
            Assert.Contains("<b>Stored ü</b>", visitor.Page);
            Assert.DoesNotContain("value=\"Edit\"", visitor.Page);
            // Editing is enabled per session: a fresh Get in the editor's session shows the Edit
            // button, while the visitor's page does not.
            Assert.Contains("value=\"Edit\"", editor.Get());

            // An id with nothing stored renders an empty content div right after the hidden field.
            Assert.Matches("id=\"DisableEditing\" />\\s*<div", new Browser("?ids=Welcome,nothing-" + id).Page);

            editor.Post("Disable editing");
            Assert.DoesNotContain("value=\"Edit\"", editor.Page);
            Assert.Contains("<b>Stored ü</b>", editor.Page);
        }

        [Fact]
        public void EditSaveAndCancel()
        {
            Browser editor = new Browser("?ids=Welcome," + id);
            editor.Post("Enable editing");
            Assert.Contains("Id: </span><span class=\"ContentAttributeLabelValue\">" + id + "<", editor.Page);
            Assert.Contains("Created: ", editor.Page);
            Assert.Contains("Modified: ", editor.Page);
            // The editor stylesheet must be linked exactly once in the page.
            Assert.Single(Regex.Matches(editor.Page, "<link href=\"ContentEditor.css\" rel=\"stylesheet\""));

            editor.Post("Edit");
            editor.Post("Save", "<p>first</p>");
            Assert.Equal("<p>first</p>", editor.Preview("PreviewContentPanelNormal"));
            editor.Post("Edit");
            // The textarea holds the saved HTML encoded, which shows that Edit reloads the stored
            // value.
            Assert.Contains("&lt;p&gt;first&lt;/p&gt;</textarea>", editor.Page);
            editor.Post("Save", "<p>second</p>");
            Assert.Matches("Modified: </span><span class=\"ContentAttributeLabelValue\">[^<]+<", editor.Page);
            Assert.Contains("<p>second</p>", new Browser("?ids=Welcome," + id).Page);

            editor.Post("Edit");
            // Cancel with new text must discard that text and leave the stored content unchanged.
            editor.Post("Cancel", "<p>dropped</p>");
            Assert.Equal("<p>second</p>", editor.Preview("PreviewContentPanelNormal"));
            Assert.Contains("<p>second</p>", new Browser("?ids=Welcome," + id).Page);
        }

        [Fact]
        public void PreviewKeepsPendingChangeUntilSavedOrCancelled()
        {
            Browser editor = Stored("?ids=Welcome," + id, "stored");
            editor.Post("Edit");
            editor.Post("Preview", "pending");
            Assert.Equal("pending", editor.Preview("PreviewContentPanelRequiresSave"));
            // Another session can read the unsaved change under the PendingChange. prefix of the
            // id.
            Assert.Contains("pending", new Browser("?ids=Welcome,PendingChange." + id).Page);

            // A plain reload keeps the pending preview, so it outlives the post that made it.
            editor.Get();
            Assert.Equal("pending", editor.Preview("PreviewContentPanelRequiresSave"));
            // No text is given, so Save stores the pending change.
            editor.Post("Save");
            Assert.Equal("pending", editor.Preview("PreviewContentPanelNormal"));
            Assert.Contains("pending", new Browser("?ids=Welcome," + id).Page);
            Assert.DoesNotContain("pending", new Browser("?ids=Welcome,PendingChange." + id).Page);

            editor.Post("Edit");
            editor.Post("Preview", "changed again");
            editor.Post("Cancel");
            Assert.Equal("pending", editor.Preview("PreviewContentPanelNormal"));
            Assert.DoesNotContain("changed again", new Browser("?ids=Welcome,PendingChange." + id).Page);
        }

        [Fact]
        public void ContentIdRemapping()
        {
            // Stores content through the full mapping parameter name instead of ids.
            Stored("?ContentEditor_ContentIDMappings=Welcome," + id, "remapped");

            // PreserveIdRemapping is set on the example's control: the session keeps the mapping.
            Browser visitor = new Browser("?ids=Welcome," + id);
            // Strips the query, so only the mapping kept in the session can apply.
            visitor.Url = visitor.Url.Split('?')[0];
            Assert.Contains("remapped", visitor.Get());
            // A fresh session without a query falls back to the unmapped content.
            Assert.DoesNotContain("remapped", new Browser("").Page);

            // Three values cannot form pairs, so the page shows the exception.
            Browser odd = new Browser("?ids=Welcome," + id + ",Other");
            Assert.Contains("System.ArgumentException", odd.Page);
            Assert.Contains("Odd number of content id mapping values found", odd.Page);
        }

        /// <summary>
        /// A session with editing enabled that has stored the given HTML through the editor.
        /// </summary>
        private static Browser Stored(string query, string html)
        {
            Browser editor = new Browser(query);
            editor.Post("Enable editing");
            editor.Post("Edit");
            editor.Post("Save", html);
            return editor;
        }

        private class Browser
        {
            /// <summary>
            /// Each browser has its own cookie container, which holds its own session.
            /// </summary>
            private readonly HttpClient client = new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer() });

            public Browser(string query)
            {
                Url = "http://127.0.0.1:8088/Default.aspx" + query;
                Get();
            }

            public string Url { get; set; }

            public string Page { get; private set; }

            public string Get()
            {
                // Blocks on the request and keeps the body as Page for the next Post or Preview.
                return Page = client.GetAsync(Url).Result.Content.ReadAsStringAsync().Result;
            }

            /// <summary>
            /// Posts the form back as a browser does: its hidden fields, the clicked button and,
            /// when given, the editor's text.
            /// </summary>
            public string Post(string button, string editorText = null)
            {
                Dictionary<string, string> fields = new Dictionary<string, string>();
                // Expects the attributes in the order type, name, id, value. Values are
                // HTML-decoded because the page encodes them, for example &amp; becomes &.
                foreach (Match hidden in Regex.Matches(Page, "<input type=\"hidden\" name=\"([^\"]+)\" id=\"[^\"]*\" value=\"([^\"]*)\""))
                {
                    fields[hidden.Groups[1].Value] = WebUtility.HtmlDecode(hidden.Groups[2].Value);
                }
                // Single throws unless the button appears exactly once, so posting a button the
                // page does not show fails the test.
                fields[Regex.Matches(Page, "<input type=\"submit\" name=\"([^\"]+)\" value=\"" + button + "\"").Cast<Match>().Single().Groups[1].Value] = button;
                if (editorText != null)
                {
                    fields[Regex.Match(Page, "<textarea [^>]*name=\"([^\"]+)\"").Groups[1].Value] = editorText;
                }
                // Posts to the same Url as the last Get, URL-encoded the way a browser form is
                // sent.
                return Page = client.PostAsync(Url, new FormUrlEncodedContent(fields)).Result.Content.ReadAsStringAsync().Result;
            }

            /// <summary>
            /// The content shown in the preview panel with the given CSS class.
            /// </summary>
            public string Preview(string cssClass)
            {
                // The lazy match ends at the first closing div, and the whitespace groups trim
                // indentation, so "<p>first</p>" comes back exactly.
                Match preview = Regex.Match(Page, "<div class=\"" + cssClass + "\">\\s*(.*?)\\s*</div>", RegexOptions.Singleline);
                Assert.True(preview.Success, cssClass + " not in " + Page);
                return preview.Groups[1].Value;
            }
        }
    }
}
