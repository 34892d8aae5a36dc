using System.Windows.Forms;

namespace Melrovik.Client.BizControls
{
    /// <summary>
    /// Base of the business controls: a control with an optional tooltip for its text.
    /// </summary>
    public abstract class BControl : Control
    {
        private ToolTip textToolTip;

        public ToolTip TextToolTip
        {
            get { return textToolTip; }
            set { textToolTip = value; }
        }
    }

    public enum MouseStatus
    {
        Normal,
        Hover,
        Down
    }
}
