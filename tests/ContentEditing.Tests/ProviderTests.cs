using System;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using ContentEditing.LinqSql;
using ContentEditing.OleDb;
using Mono.Data.Sqlite;
using Xunit;

namespace ContentEditing.Tests
{
    public class ProviderTests
    {
        /// <summary>
        /// Accented Latin and CJK characters check that text survives encoding on the way in and
        /// out, not only ASCII.
        /// </summary>
        private const string Html = "<p>Grüße, 世界</p>";

        [Fact]
        public void OleDbProviderKeepsBase64OfUtf8AndInsertsUpdatesDeletes()
        {
            string file = TestPaths.NewDatabase("OleDb/content.sql");
            TestPaths.UseConnectionString("Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + file);
            OleDbContentDataProvider provider = new OleDbContentDataProvider();
            provider.OpenConnection();
            DateTime modified, created;

            DateTime inserted = provider.InsertContent("home", Html);
            Assert.Equal(Html, provider.TryLoadContent("home", out modified, out created));
            Assert.Equal(inserted, created);
            using (SqliteConnection connection = new SqliteConnection("Data Source=" + file))
            {
                connection.Open();
                object stored = new SqliteCommand("SELECT HtmlContent FROM content WHERE Id = 'home'", connection).ExecuteScalar();
                // The database holds the Base64 of the UTF-8 bytes, not the HTML itself, so
                // reading the column directly must give exactly that string.
                Assert.Equal(Convert.ToBase64String(Encoding.UTF8.GetBytes(Html)), stored);
            }

            DateTime updated = provider.UpdateContent("home", "<p>neu</p>");
            Assert.Equal("<p>neu</p>", provider.TryLoadContent("home", out modified, out created));
            Assert.Equal(updated, modified);
            Assert.Equal(inserted, created);

            provider.DeleteContent("home");
            Assert.Null(provider.TryLoadContent("home", out modified, out created));
            // A missing row gives null, and both out dates are set to DateTime.MinValue instead of
            // keeping earlier values.
            Assert.Equal(DateTime.MinValue, modified);
            Assert.Equal(DateTime.MinValue, created);
            provider.CloseConnection();

            // Opening again after a close gives commands a connection again.
            provider.OpenConnection();
            provider.InsertContent("home", Html);
            Assert.Equal(Html, provider.TryLoadContent("home", out modified, out created));
            provider.CloseConnection();
        }

        [Fact]
        public void LinqSqlProviderInsertsUpdatesDeletesThroughSqlServer()
        {
            // Port 0 lets the system choose a free port. The listener is stopped again so the
            // server process can bind that port.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + typeof(SqlServer.Program).Assembly.Location + "\" " + port + " " + TestPaths.NewDatabase("LinqSql/Content.sql"));
            start.UseShellExecute = false;
            start.RedirectStandardOutput = true;
            using (Process server = Process.Start(start))
            {
                try
                {
                    // The server prints its first line only after its listener has started, so
                    // waiting for it means the connections below find the port open.
                    server.StandardOutput.ReadLine();
                    TestPaths.UseConnectionString("Data Source=127.0.0.1," + port + ";Encrypt=false");
                    DateTime modified, created;

                    // Provider() gives a new provider with its own opened connection for every
                    // step, so no context state carries over between calls.
                    DateTime inserted = Provider().InsertContent("home", Html);
                    Assert.Equal(Html, Provider().TryLoadContent("home", out modified, out created));
                    Assert.Equal(created, modified);
                    Assert.True(Math.Abs((created - inserted).TotalMilliseconds) < 4);

                    // A fresh context loads the row first, so its dates must match what is stored
                    // for the update's concurrency check to pass.
                    Thread.Sleep(20);
                    Provider().UpdateContent("home", "<p>neu</p>");
                    DateTime firstCreated = created;
                    Assert.Equal("<p>neu</p>", Provider().TryLoadContent("home", out modified, out created));
                    Assert.Equal(firstCreated, created);
                    Assert.True(modified > created);

                    Provider().DeleteContent("home");
                    Assert.Null(Provider().TryLoadContent("home", out modified, out created));
                    Assert.Null(Provider().TryLoadContent("missing", out modified, out created));
                }
                finally
                {
                    // The server accepts connections in an endless loop and never exits by itself,
                    // so it has to be killed.
                    server.Kill();
                }
            }
        }

        private static LinqSqlContentDataProvider Provider()
        {
            LinqSqlContentDataProvider provider = new LinqSqlContentDataProvider();
            provider.OpenConnection();
            return provider;
        }
    }
}
