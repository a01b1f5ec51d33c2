using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Web.UI.Design;
using Xunit;

namespace ContentEditing.Tests
{
    public class DesignerTests
    {
        [Fact]
        public void PageDesignerShowsContentEditorText()
        {
            // A page designer finds the designer through the control's Designer attribute.
            DesignerAttribute attribute = (DesignerAttribute)TypeDescriptor.GetAttributes(typeof(ContentEditor))[typeof(DesignerAttribute)];
            Type designerType = typeof(ContentEditor).Assembly.GetType(attribute.DesignerTypeName, true);
            // Mono's ControlDesigner constructor throws NotImplementedException; a page designer on
            // Windows would construct it, and GetDesignTimeHtml uses no state of the base class.
            ControlDesigner designer = (ControlDesigner)FormatterServices.GetUninitializedObject(designerType);

            Assert.Equal("Content Editor", designer.GetDesignTimeHtml());
        }
    }
}
