using WndlessLayout;

namespace Melrovik.Client.WndlessControls
{
    /// <summary>
    /// Ties a collection to its owner control: starts the WndlessAnchorLayout that hands the owner's
    /// paint, mouse and size events to the windowless children (nothing else starts it).
    /// </summary>
    internal class WndlessInvalidateHelper
    {
        private WndlessAnchorLayout layout;

        public WndlessInvalidateHelper(WndlessControlCollection controls)
        {
            if (controls.OwnerControl != null)
            {
                layout = new WndlessAnchorLayout(controls);
            }
        }
    }
}
