using System.Web;
using System.Web.UI;
using System.Web.UI.Design;

namespace ContentEditing
{
    /// <summary>
    /// Shows fixed text in the page editor instead of rendering the control at design time.
    /// </summary>
    public class ContentEditorDesigner : ControlDesigner
    {
        #region Public methods and properties

        /// <summary>
        /// Returns the HTML that gets shown in the design mode
        /// </summary>
        /// <returns>HTML Code</returns>
        public override string GetDesignTimeHtml()
        {
            return "Content Editor";
        }

        #endregion
    }
}
