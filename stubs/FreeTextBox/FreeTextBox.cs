// Stand-in for the FreeTextBox HTML editor control (FreeTextBoxControls.FreeTextBox), which no
// package registry serves. It is a plain multi-line text area: the posted text becomes Text and
// TextChanged is raised when it changed, which is all ContentEditor uses.
using System.Web.UI.WebControls;

namespace FreeTextBoxControls
{
    public class FreeTextBox : TextBox
    {
        public FreeTextBox()
        {
            this.TextMode = TextBoxMode.MultiLine;
        }
    }
}
