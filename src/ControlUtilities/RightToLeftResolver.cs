/*
 * Resolves the right-to-left setting a control actually uses by walking up its parents until one
 * is not set to Inherit.
 */
using System.Windows.Forms;

namespace ControlUtilities
{
    static class RightToLeftResolver
    {
        public static RightToLeft GetEffectiveRightToLeft(Control control)
        {
            if (control.RightToLeft == RightToLeft.Inherit)
            {
                return GetEffectiveRightToLeft(control.Parent);
            }
            return control.RightToLeft;
        }
    }
}
