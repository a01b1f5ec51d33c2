using System;
using System.IO;
using Xunit;

namespace ContentEditing.Tests
{
    public class ContentEditorTests
    {
        [Fact]
        public void ProviderTypeThatIsNoProviderFails()
        {
            // appSettings are read-only once loaded, so the setting is given to a domain of its own.
            string config = Path.GetTempFileName();
            File.WriteAllText(config, "<configuration><appSettings>" +
                "<add key=\"ContentEditor.ContentDataProviderAssembly\" value=\"ContentEditing\" />" +
                "<add key=\"ContentEditor.ContentDataProviderType\" value=\"ContentEditing.ContentEditor\" />" +
                "</appSettings></configuration>");
            AppDomainSetup setup = new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory, ConfigurationFile = config };
            AppDomain domain = AppDomain.CreateDomain("NoProvider", null, setup);
            try
            {
                ApplicationException e = Assert.Throws<ApplicationException>(() => domain.DoCallBack(CreateControls));
                Assert.StartsWith("Failed to create instance of ContentEditing.ContentEditor", e.Message);
            }
            finally
            {
                AppDomain.Unload(domain);
            }
        }

        private static void CreateControls()
        {
            new ContentEditor().Controls.Clear();
        }
    }
}
