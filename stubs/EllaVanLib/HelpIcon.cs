// Stand-in for the maker's EllaVanLib.Controls.HelpIcon: a picture box that shows its ToolTipText on hover.
using System.Windows.Forms;

namespace EllaVanLib.Controls
{
    public class HelpIcon : PictureBox
    {
        private readonly ToolTip toolTip = new ToolTip();
        private string toolTipText = string.Empty;

        public string ToolTipText
        {
            get { return toolTipText; }
            set
            {
                toolTipText = value ?? string.Empty;
                toolTip.SetToolTip(this, toolTipText);
            }
        }
    }
}
