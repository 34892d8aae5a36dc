using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Melrovik.Client.Utils
{
    /// <summary>
    /// Представляет клас для реализации функций, специфичных для WindowsForms и сложных в реализации
    /// </summary>
    public class FormsHelper
    {
        /// <summary>
        /// Постоение контейнера для обозначения клавиши, включая нажатие Control или Alt
        /// </summary>
        /// <param name="keys">Строковое представление</param>
        /// <returns>Контейнер клавиш</returns>
        public static Keys BuildKeys(string keys)
        {
            Keys _result = Keys.None;

            foreach (string skey in keys.Split('+'))
            {
                try
                {
                    _result |= (Keys)Keys.Parse(typeof(Keys), skey, true);
                }
                catch
                {
                    return Keys.None;
                }
            }
            return _result;
        }
        /// <summary>
        /// Сделать устройство основным
        /// </summary>
        /// <param name="handel">Хендл</param>
        public static void SetFocus(IntPtr handel)
        {
            InnerWin32.SetForegroundWindow(handel);
        }
    }
}
