using System.Windows.Forms;

namespace Melrovik.Client.Controls
{
    /// <summary>
    /// XLabel whose painting goes through OnPaintControl and which remembers whether it was clicked
    /// (visited).
    /// </summary>
    public class XVisitedLabel : XLabel
    {
        private bool isVisited;

        public bool GetIsVisited()
        {
            return isVisited;
        }

        protected override void OnClick(System.EventArgs e)
        {
            isVisited = true;
            base.OnClick(e);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            OnPaintControl(e);
        }

        protected virtual void OnPaintControl(PaintEventArgs e)
        {
            base.OnPaint(e);
        }
    }
}
