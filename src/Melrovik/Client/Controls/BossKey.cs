/*
 * Keeps one process-wide hidden flag: setting Hidden raises HiddenEvent with a null sender on
 * every set, even when unchanged, and HandleBossKeyEvent shows a form only while the flag is
 * false.
 */
using System;
using System.Windows.Forms;

namespace Melrovik.Client.Controls
{
    public struct BT
    {
        /// <summary>
        /// Integer arithmetic makes both constants 7.
        /// </summary>
        public const int LeftMargin = 7 * 96 / 96;
        public const int TextMargin = 7 * 96 / 96;
    }
    public static class BossKey
    {
        public static event EventHandler HiddenEvent;


        private static bool _hidden;

        public static bool Hidden
        {
            get { return _hidden; }
            set
            {
                _hidden = value;
                if (HiddenEvent != null)
                {
                    HiddenEvent(null, System.EventArgs.Empty);
                }
            }
        }

        public static void HandleBossKeyEvent(Form form)
        {
            form.Visible = !Hidden;
        }
    }
}
