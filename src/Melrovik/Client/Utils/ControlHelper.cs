/*
 * Gathers static helpers for WinForms controls and forms. One group filters what a control accepts
 * by hooking its ImeMode, KeyPress and TextChanged events. KeyPress drops unwanted typed
 * characters, and TextChanged strips whatever still gets in, such as pasted text; the same pattern
 * serves digits, printable ASCII and a sorted set of allowed characters. Another group places
 * forms: it finds the nearest live parent form, centres a rectangle on a parent or on the work
 * area, clamps it into the work area and shows the form there. Timer-driven helper objects flash a
 * form, shake it or fade in an image, and a last group limits a TextBox by its byte count in code
 * page 936.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Reflection;
using System.Text;
using Melrovik.Client.Utils.Win32;

namespace Melrovik.Client.Utils
{
    public static class ControlHelper
    {
        /// <summary>
        /// The characters SetAcceptMobileNoOnly allows, built once by the static constructor.
        /// </summary>
        static char[] mobileCharArray;
        static ControlHelper()
        {
            Cryptology cry = new Cryptology();
            string str = "MAAxADIAMwA0ADUANgA3ADgAOQArAA==";
            // The unescaped result is kept as an array, which SetAcceptSpecialCharsOnly later
            // sorts in place.
            mobileCharArray = cry.UnEscape(str).ToCharArray();
        }

        public static void SetAcceptMobileNoOnly(Control ctrl)
        {
            // Every call passes the same shared array, so each control gets its own handler object
            // but all of them search one sorted array.
            SetAcceptSpecialCharsOnly(ctrl, mobileCharArray);
        }

        public static void SetAcceptSpecialCharsOnly(Control ctrl, char[] szSpecial)
        {
            // The object is not stored here; the handlers it attaches to ctrl keep it alive for as
            // long as the control holds them. A null ctrl or null chars throw
            // ArgumentNullException.
            new SetAcceptSpecialCharsOnlyInvoker(ctrl, szSpecial);
        }

        public static void SetAcceptDigitOnly(Control ctrl)
        {
            SetAcceptDigitOnly(ctrl, true);
        }
        /// <summary>
        /// Each call with true adds the three handlers once more, and each call with false removes
        /// one copy of each.
        /// </summary>
        public static void SetAcceptDigitOnly(Control ctrl, bool value)
        {
            if (value)
            {
                // Ctrl_ImeModeChanged sets Disable again whenever ImeMode changes, so the IME
                // stays off while the handlers are attached.
                ctrl.ImeMode = ImeMode.Disable;
                ctrl.ImeModeChanged += new EventHandler(Ctrl_ImeModeChanged);
                ctrl.KeyPress += new KeyPressEventHandler(Ctrl_KeyPress);
                ctrl.TextChanged += new EventHandler(Ctrl_TextChanged);
            }
            else
            {
                // The handler is removed before the mode is reset; otherwise the change to
                // NoControl would raise ImeModeChanged and the handler would set Disable again.
                ctrl.ImeModeChanged -= Ctrl_ImeModeChanged;
                ctrl.ImeMode = ImeMode.NoControl;
                ctrl.KeyPress -= Ctrl_KeyPress;
                ctrl.TextChanged -= Ctrl_TextChanged;
            }
        }
        /// <summary>
        /// Shared by the digit filter and SetAcceptSpecialCharsOnlyInvoker.
        /// </summary>
        static void Ctrl_ImeModeChanged(object sender, EventArgs e)
        {
            ((Control)sender).ImeMode = ImeMode.Disable;
        }
        static void Ctrl_KeyPress(object sender, KeyPressEventArgs e)
        {
            try
            {
                // Characters up to '9', such as Backspace, '+' or '.', pass here unless Shift is
                // down; TextChanged later removes any non-digit that reaches the text.
                int code = e.KeyChar;
                // The high bit of GetKeyState is set while the key is held, so a digit typed with
                // Shift is also caught.
                if (code > '9' || (NativeMethods.GetKeyState((int)Keys.ShiftKey) & 0x8000) != 0)
                {
                    //全角数字转半角
                    if (code >= '\xFF10' && code <= '\xFF19')
                    {
                        // Example: U+FF13 minus U+FF10 plus '0' gives '3'; the replaced character
                        // is then typed instead.
                        e.KeyChar = (char)(code - '\xFF10' + '0');
                    }
                    else
                    {
                        // Anything else above '9', or any key typed with Shift, is swallowed.
                        e.Handled = true;
                    }
                }
            }
            catch { }
        }

        #region 指定输入框只能输入数字

        /// <summary>
        /// A KeyDown variant of the digit filter for callers to attach themselves; it suppresses
        /// the key, so no KeyPress follows.
        /// </summary>
        public static void ctrlAcceptDigitOnly_KeyDown(
            object sender, KeyEventArgs e)
        {
            try
            {
                if (e.KeyValue >= 96 && e.KeyValue <= 105)//小数字键盘中数字键
                    return;
                // With Shift held, the top-row digits give symbols, so they fall through to
                // suppression.
                if (e.KeyValue >= 48 && e.KeyValue <= 57 && (!e.Shift))//大数字
                    return;
                // This covers Back (8), Enter (13), the arrow keys and Delete (46).
                if (e.KeyValue < 48)//功能键
                    return;
                if (e.Control || e.Alt)//控制键
                    return;
                // Any other key, for example a letter, is suppressed.
                e.SuppressKeyPress = true;
            }
            catch
            {
            }
        }
        /// <summary>
        /// Rebuilds the text from its digits only; the assignment raises TextChanged again, but
        /// then nothing is removed, so the recursion stops after one step.
        /// </summary>
        static void Ctrl_TextChanged(object sender, EventArgs e)
        {
            try
            {
                StringBuilder ctrlText = new StringBuilder();
                string txt = ((Control)sender).Text;
                for (int i = 0; i < txt.Length; i++)
                {
                    if (Char.IsDigit(txt[i]))
                    {
                        ctrlText.Append(txt[i]);
                    }
                }
                if (ctrlText.Length < txt.Length)
                {
                    TextBoxBase box = sender as TextBoxBase;
                    // The caret moves left by the number of removed characters, floored at 0.
                    // Example: "12a3" with the caret at 3 after typing 'a' becomes "123" with the
                    // caret at 2.
                    int caret = box == null ? 0 : Math.Max(0, box.SelectionStart - txt.Length + ctrlText.Length);
                    ((Control)sender).Text = ctrlText.ToString();
                    // Controls that are not TextBoxBase keep whatever caret the text assignment
                    // leaves.
                    if (box != null) box.SelectionStart = caret;
                }
            }
            catch
            {
            }
        }
        #endregion

        #region 指定输入框只能输入ASCII
        public static void SetAcceptPasswordChar(Control ctrl)
        {
            ControlHelper.SetAcceptPasswordChar(ctrl, true);
        }
        /// <summary>
        /// Each call with true adds the handlers again, as with SetAcceptDigitOnly.
        /// </summary>
        public static void SetAcceptPasswordChar(Control ctrl, bool value)
        {
            if (value)
            {
                // The IME part goes through ForceControlImeDisable, which also detaches its IME
                // handler when the control is disposed.
                ForceControlImeDisable(ctrl, true);
                ctrl.KeyPress += new KeyPressEventHandler(Ctrl_PasswordKeyPress);
                ctrl.TextChanged += new EventHandler(Ctrl_TextPasswordChanged);
            }
            else
            {
                ForceControlImeDisable(ctrl, false);
                ctrl.KeyPress -= Ctrl_PasswordKeyPress;
                ctrl.TextChanged -= Ctrl_TextPasswordChanged;
            }
        }
        /// <summary>
        /// Printable ASCII without the space, '!' to '~'.
        /// </summary>
        public static bool IsPasswordChar(char ch)
        {
            // 33 through 126
            return ch >= 33 && ch < 127;
        }
        /// <summary>
        /// Accepts 6 to 16 characters, all passing IsPasswordChar; "abc12" fails on length, and a
        /// null string throws NullReferenceException at pass.Length.
        /// </summary>
        public static bool IsValidPassword(string pass)
        {
            if (pass.Length < 6 || pass.Length > 16)
            {
                return false;
            }

            foreach (char ch in pass)
            {
                if (!IsPasswordChar(ch))
                {
                    return false;
                }
            }
            return true;
        }
        static void Ctrl_PasswordKeyPress(object sender, KeyPressEventArgs e)
        {
            try
            {
                // Control characters up to 27 pass, so Backspace (8), Enter (13), Ctrl+V (22) and
                // Esc (27) still work; 28 to 32, including the space, and anything above 126 are
                // swallowed.
                if (!IsPasswordChar(e.KeyChar) && e.KeyChar > 27)
                {
                    e.Handled = true;
                }
            }
            catch
            {
            }
        }
        /// <summary>
        /// Strips characters outside 33 to 126, for example from pasted text; no caret adjustment
        /// is made here.
        /// </summary>
        static void Ctrl_TextPasswordChanged(object sender, EventArgs e)
        {
            try
            {
                StringBuilder ctrlText = new StringBuilder();
                string txt = ((Control)sender).Text;
                for (int i = 0; i < txt.Length; i++)
                {
                    if (ControlHelper.IsPasswordChar(txt[i]))
                    {
                        ctrlText.Append(txt[i]);
                    }
                }
                if (ctrlText.Length < txt.Length)
                {
                    ((Control)sender).Text = ctrlText.ToString();
                }
            }
            catch
            {
            }
        }
        #endregion

        #region 强制控件输入韩文
        public static void ForceControlImeHangul(Control ctrl)
        {
            ControlHelper.ForceControlImeHangul(ctrl, true);
        }
        /// <summary>
        /// The anonymous Disposed handler captures ctrl and detaches GotFocus when the control is
        /// disposed; the false branch cannot remove that anonymous handler.
        /// </summary>
        public static void ForceControlImeHangul(Control ctrl, bool value)
        {
            if (value)
            {
                ctrl.GotFocus += Ctrl_HangulGotFocus;
                ctrl.Disposed += new EventHandler(delegate(object sender, EventArgs e)
                {
                    ctrl.GotFocus -= Ctrl_HangulGotFocus;
                });
            }
            else
            {
                ctrl.GotFocus -= Ctrl_HangulGotFocus;
            }
        }

        /// <summary>
        /// Runs on every focus gain, so the IME is set to Hangul each time the control is entered.
        /// </summary>
        static void Ctrl_HangulGotFocus(object sender, EventArgs e)
        {
            ControlHelper.TryForceControlImeHangul((Control)sender);
        }
        public static void TryForceControlImeHangul(Control ctrl)
        {
            try
            {
                // Switching to Off first makes the second assignment a change from a different
                // mode even when ImeMode already was Hangul; failures are ignored.
                ctrl.ImeMode = ImeMode.Off;
                ctrl.ImeMode = ImeMode.Hangul;
            }
            catch
            {
            }
        }
        #endregion

        #region 强制禁止文本框输入法
        public static void ForceControlImeDisable(Control ctrl)
        {
            ControlHelper.ForceControlImeDisable(ctrl, true);
        }
        public static void ForceControlImeDisable(Control ctrl, bool disabled)
        {
            if (disabled)
            {
                // From here on, any change of ImeMode is turned back to Disable.
                ctrl.ImeMode = ImeMode.Disable;
                ctrl.ImeModeChanged += new EventHandler(CommonCtrl_ImeModeChanged);
                // Disposed detaches the ImeModeChanged handler when the control goes away.
                ctrl.Disposed += new EventHandler(CommonCtrl_Disposed);
            }
            else
            {
                ctrl.ImeMode = ImeMode.NoControl;
                ctrl.ImeModeChanged -= new EventHandler(CommonCtrl_ImeModeChanged);
            }
        }
        static void CommonCtrl_ImeModeChanged(object sender, EventArgs e)
        {
            ((Control)sender).ImeMode = ImeMode.Disable;
        }
        /// <summary>
        /// Removing with a new delegate works because delegates compare equal by target and method;
        /// here both wrap the static CommonCtrl_ImeModeChanged.
        /// </summary>
        static void CommonCtrl_Disposed(object sender, EventArgs e)
        {
            ((Control)sender).ImeModeChanged -= new EventHandler(CommonCtrl_ImeModeChanged);
        }
        #endregion

        /// <summary>
        /// The interval goes to FlashFormProcessor, which replaces zero or negative values with 15;
        /// totalSeconds of zero or less flashes until the form is activated.
        /// </summary>
        public static void FlashWindow(Form flashForm, int interval, int totalSeconds)
        {
            new FlashFormProcessor(flashForm, interval, totalSeconds).StartFlash();
        }
        public static void FlashWindow(Form flashForm, int totalSeconds)
        {
            new FlashFormProcessor(flashForm, 15, totalSeconds).StartFlash();
        }
        /// <summary>
        /// Defaults: interval 15 and 10 seconds.
        /// </summary>
        public static void FlashWindow(Form flashForm)
        {
            new FlashFormProcessor(flashForm, 15, 10).StartFlash();
        }

        public static void FadeinImage(Object host, Image pic)
        {
            // Returns at once; PictureEffect registers its own timer callback only when it has
            // something to fade.
            new PictureEffect(host, pic);
        }

        ///   <summary> 
        ///   设置控件双缓冲模式
        ///   </summary> 
        ///   <param   name="ctrl"> 需要被设置的控件 </param> 
        public static void SetDoubleBuffered(Control ctrl)
        {
            if (ctrl == null)
            {
                return;
            }
            // DoubleBuffered is protected on Control, hence the NonPublic and Instance lookup by
            // reflection; if it is not found, nothing is set.
            PropertyInfo propertyinfo = typeof(Control).GetProperty("DoubleBuffered", System.Reflection.BindingFlags.SetProperty | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            if (propertyinfo != null)
            {
                propertyinfo.SetValue(ctrl, true, null);
            }
        }

        #region RepositionFormCenterParent
        /// <summary>
        /// Walks up Parent from ctrl itself and returns the first Form that has a handle and is not
        /// disposed, or null when ctrl is null or no such form is above it. A hidden or minimized
        /// form can still be returned, and callers check for that.
        /// </summary>
        public static Form LookupOwnedForm(Control ctrl)
        {
            Form owner = null;
            while (ctrl != null)
            {
                if (ctrl is Form && ctrl.IsHandleCreated && !ctrl.IsDisposed)
                {
                    owner = (Form)ctrl;
                    break;
                }
                ctrl = ctrl.Parent;
            }
            return owner;
        }
        /// <summary>
        /// Pumps pending messages until the queue is empty, dropping those for other windows under
        /// the same root owner as hwnd.
        /// </summary>
        public static void DoEventsExceptWnd(IntPtr hwnd)
        {
            IntPtr ownerWnd = NativeMethods.GetAncestor(hwnd, NativeMethods.GA_ROOTOWNER);
            MSG msg = new MSG();
            // PeekMessage with flag 0 only tests whether a message is waiting; GetMessage then
            // takes it off the queue.
            while (NativeMethods.PeekMessage(ref msg, IntPtr.Zero, 0, 0, 0))
            {
                // A false return from GetMessage skips dispatch for that message, which is already
                // removed.
                if (!NativeMethods.GetMessage(ref msg, IntPtr.Zero, 0, 0))
                {
                    continue;
                }
                IntPtr rootWnd = NativeMethods.GetAncestor(msg.hwnd, NativeMethods.GA_ROOT);
                IntPtr rootOwnerWnd = NativeMethods.GetAncestor(msg.hwnd, NativeMethods.GA_ROOTOWNER);
                // A message for a window outside hwnd's own top-level tree but under the same root
                // owner is skipped, and since it was already removed it is lost, not deferred.
                // Example: while dialog hwnd is open, messages for its owner window are dropped,
                // while those for hwnd and for unrelated top-level windows are dispatched.
                if (hwnd != rootWnd && ownerWnd == rootOwnerWnd)
                {
                    continue;
                }

                NativeMethods.TranslateMessage(ref msg);
                NativeMethods.DispatchMessage(ref msg);
            }
        }
        public static DialogResult ShowDialogCenterOnParent(Form form, IWin32Window parent)
        {
            return ShowDialogCenterOnParent(form, parent, true);
        }
        /// <summary>
        /// The form is disposed in finally even when ShowDialog throws, so with disposeOnExit true
        /// callers can use only the returned DialogResult afterwards.
        /// </summary>
        public static DialogResult ShowDialogCenterOnParent(Form form, IWin32Window parent, bool disposeOnExit)
        {
            try
            {
                //修正父窗体
                Form owner = LookupOwnedForm(parent as Control);

                // CenterParent is used only when the owner can be seen; a missing, hidden or
                // minimized owner leads to centring on the screen.
                if (owner != null && (owner.IsHandleCreated && owner.Visible && owner.WindowState != FormWindowState.Minimized))
                {
                    form.StartPosition = FormStartPosition.CenterParent;
                }
                else
                {
                    form.StartPosition = FormStartPosition.CenterScreen;
                }

                // TopMost is copied only from a topmost owner; otherwise form.TopMost stays as it
                // was.
                if (owner != null && owner.TopMost) form.TopMost = owner.TopMost;
                return form.ShowDialog(owner);
            }
            finally
            {
                if (disposeOnExit) form.Dispose();
            }
        }
        /// <summary>
        /// An already visible form is only brought forward and activated, and its position is left
        /// alone.
        /// </summary>
        public static void ShowFormCenterOnParent(Form form, IWin32Window parent)
        {
            if (form.Visible)
            {
                form.BringToFront();
                form.Activate();
                return;
            }

            //使新窗体为与父窗体中心对齐
            RECT rtForm = new RECT();
            // The rectangle starts at 0,0 with the form's size; the centring calls only move it.
            rtForm.Right = rtForm.Left + form.Width;
            rtForm.Bottom = rtForm.Top + form.Height;
            RECT rtParent;
            Form owner = LookupOwnedForm(parent as Control);
            // The conditions run left to right, so GetWindowRect is called only when a usable
            // owner was found. The rectangle read is the parent's, which may be a control inside
            // the owner form.
            if (owner != null && (owner.IsHandleCreated && owner.Visible && owner.WindowState != FormWindowState.Minimized)
                && NativeMethods.GetWindowRect(parent.Handle, out rtParent))
            {
                MakeWindowRectCenterOnParent(ref rtForm, rtParent);
            }
            else
            {
                MakeWindowRectCenterOnScreen(ref rtForm);
            }


            // Manual start position keeps Show from replacing the computed location. Only Location
            // is set, and the size stays the form's own. If the work area could not be read, the
            // rectangle is still at 0,0 and the form opens there.
            form.StartPosition = FormStartPosition.Manual;
            form.SetBounds(rtForm.Left, rtForm.Top, 0, 0, BoundsSpecified.Location);
            if (owner != null && owner.TopMost) form.TopMost = owner.TopMost;

            // A form outside the taskbar is shown owned by parent, and a taskbar form gets no
            // owner.
            if (!form.ShowInTaskbar)
            {
                form.Show(parent);
            }
            else
            {
                form.Show();
            }
        }
        /// <summary>
        /// Reads the window's restored-state rectangle, passes it to MakeWindowRectValid and
        /// applies it as full bounds when that returns true. Any exception yields false. Reading
        /// form.Handle creates the handle if it does not exist yet.
        /// </summary>
        public static bool RepositionFormOnScreenSizeChanged(Form form)
        {
            try
            {
                //修正窗体             
                IntPtr hwnd = form.Handle;
                WINDOWPLACEMENT lpwndpl = WINDOWPLACEMENT.Default;
                if (!NativeMethods.GetWindowPlacement(hwnd, ref lpwndpl))
                {
                    return false;
                }

                //正常位置
                RECT rectWnd = lpwndpl.rcNormalPosition;
                bool result = MakeWindowRectValid(ref rectWnd);

                if (result)
                {
                    form.SetBounds(rectWnd.Left, rectWnd.Top, rectWnd.Width, rectWnd.Height, BoundsSpecified.All);
                }
                return result;
            }
            catch { }
            return false;
        }
        public static bool MakeWindowRectValid(ref RECT rtWnd)
        {
            // Returns true and leaves the rectangle as it is.
            return true;
        }
        /// <summary>
        /// Pulls rtWnd inside the screen work area, one axis at a time, and returns true if any
        /// edge changed.
        /// </summary>
        public static bool MakeWindowRectAllVisible(ref RECT rtWnd)
        {
            bool bMoved = false;
            IntPtr pvParam = IntPtr.Zero;
            try
            {
                // SPI_GETWORKAREA writes a RECT into this buffer, so it is sized with
                // Marshal.SizeOf(RECT) and freed in finally on every path, including the early
                // return.
                pvParam = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(RECT)));
                if (!NativeMethods.SystemParametersInfo(
                   (uint)SystemParametersAction.SPI_GETWORKAREA, //系统正要检索或设置的一个系统范围的参数
                   0,  //由uiAction参数规定的系统参数相关的数据。如果没有数据被需求，这个参数将置为NULL
                   pvParam, //若成功，设置或获取的信息（根据uiAction规定）将将被送至这个结构
                   0))  //如果设定系统参数，获取或设置标记指定了如何更新用户参数。如果不更新用户参数，这个参数必须置为0
                {
                    return false;
                }
                RECT rtWorkArea = (RECT)Marshal.PtrToStructure(pvParam, typeof(RECT));

                // Width and height are saved before any edge changes, so the shifts below keep the
                // window's size.
                int cx = rtWnd.Width;
                int cy = rtWnd.Height;
                //横向调整
                if (rtWnd.Width > rtWorkArea.Width)
                {
                    // Wider than the work area: the window is cut to exactly the work area's
                    // width, so its size changes.
                    rtWnd.Left = rtWorkArea.Left;
                    rtWnd.Right = rtWorkArea.Right;
                    bMoved = true;
                }
                else if (rtWnd.Right > rtWorkArea.Right)
                {
                    rtWnd.Right = rtWorkArea.Right;
                    // Example: work area 0 to 1920 and window 1800 to 2100 (width 300) becomes
                    // 1620 to 1920.
                    rtWnd.Left = rtWorkArea.Right - cx;
                    bMoved = true;
                }
                else if (rtWnd.Left < rtWorkArea.Left)
                {
                    rtWnd.Left = rtWorkArea.Left;
                    // Off the left edge: the window is shifted right to the work area's left with
                    // its width kept.
                    rtWnd.Right = rtWorkArea.Left + cx;
                    bMoved = true;
                }
                //纵向调整
                if (rtWnd.Height > rtWorkArea.Height)
                {
                    // Height is handled the same way: taller windows are cut to the work area, and
                    // others are shifted up or down.
                    rtWnd.Top = rtWorkArea.Top;
                    rtWnd.Bottom = rtWorkArea.Bottom;
                    bMoved = true;
                }
                else if (rtWnd.Bottom > rtWorkArea.Bottom)
                {
                    rtWnd.Bottom = rtWorkArea.Bottom;
                    rtWnd.Top = rtWorkArea.Bottom - cy;
                    bMoved = true;
                }
                else if (rtWnd.Top < rtWorkArea.Top)
                {
                    rtWnd.Top = rtWorkArea.Top;
                    rtWnd.Bottom = rtWorkArea.Top + cy;
                    bMoved = true;
                }
            }
            catch { }
            finally
            {
                if (pvParam != IntPtr.Zero) Marshal.FreeHGlobal(pvParam);
            }
            // An exception leaves the edges adjusted so far and returns the flag as it stood.
            return bMoved;
        }
        public static bool MakeWindowRectCenterOnScreen(ref RECT rtWnd)
        {
            // RECT.Empty has zero width and height, which MakeWindowRectCenterOnParent treats as
            // having no parent, so it centres on the work area.
            return ControlHelper.MakeWindowRectCenterOnParent(ref rtWnd, RECT.Empty);
        }
        /// <summary>
        /// Moves rtWnd, keeping its size, to the centre of rtParent clamped into the work area, or
        /// to the centre of the work area when rtParent is empty; returns true only if the position
        /// changed.
        /// </summary>
        public static bool MakeWindowRectCenterOnParent(ref RECT rtWnd, RECT rtParent)
        {
            bool bMoved = false;
            IntPtr pvParam = IntPtr.Zero;
            try
            {
                pvParam = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(RECT)));
                if (!NativeMethods.SystemParametersInfo(
                   (uint)SystemParametersAction.SPI_GETWORKAREA, //系统正要检索或设置的一个系统范围的参数
                   0,  //由uiAction参数规定的系统参数相关的数据。如果没有数据被需求，这个参数将置为NULL
                   pvParam, //若成功，设置或获取的信息（根据uiAction规定）将将被送至这个结构
                   0))  //如果设定系统参数，获取或设置标记指定了如何更新用户参数。如果不更新用户参数，这个参数必须置为0
                {
                    return false;
                }
                RECT rtWorkArea = (RECT)Marshal.PtrToStructure(pvParam, typeof(RECT));

                int cx = rtWnd.Width;
                int cy = rtWnd.Height;

                //根据定位依据rtParent的大小来调整窗体位置
                int left = 0, top = 0;
                // A parent counts as given when either its width or its height is non-zero.
                if (rtParent.Width != 0 || rtParent.Height != 0)
                {
                    // Example: parent 100,100 to 900,700 and a 400 by 300 window give left 100 +
                    // (800 - 400) / 2 = 300 and top 100 + (600 - 300) / 2 = 250.
                    left = rtParent.Left + (rtParent.Width - cx) / 2;
                    top = rtParent.Top + (rtParent.Height - cy) / 2;

                    // The left edge is checked first, so a window wider than the work area is
                    // pinned to the left edge and runs past the right one.
                    if (left < rtWorkArea.Left)
                    {
                        left = rtWorkArea.Left;
                    }
                    else if (left + cx > rtWorkArea.Right)
                    {
                        left = rtWorkArea.Right - cx;
                    }

                    if (top < rtWorkArea.Top)
                    {
                        top = rtWorkArea.Top;
                    }
                    else if (top + cy > rtWorkArea.Bottom)
                    {
                        top = rtWorkArea.Bottom - cy;
                    }
                }
                else
                {
                    // No clamping on this path, so a window larger than the work area gets a left
                    // or top before the work area's own.
                    left = rtWorkArea.Left + (rtWorkArea.Width - cx) / 2;
                    top = rtWorkArea.Top + (rtWorkArea.Height - cy) / 2;
                }

                // The size is the same either way; a rectangle already at the target returns false
                // and is not touched.
                bMoved = (left != rtWnd.Left || top != rtWnd.Top);
                if (bMoved)
                {
                    rtWnd.Left = left;
                    rtWnd.Right = left + cx;
                    rtWnd.Top = top;
                    rtWnd.Bottom = top + cy;
                }
            }
            catch { }
            finally
            {
                if (pvParam != IntPtr.Zero) Marshal.FreeHGlobal(pvParam);
            }
            return bMoved;
        }

        #endregion RepositionFormCenterParent

        #region NudgeWindow
        /// <summary>
        /// Default shake: 30 ms between ticks for 2000 ms in all.
        /// </summary>
        public static void NudgeWindow(Form form)
        {
            new NudgeWindowProcessor(form).StartNudge();
        }
        public static void NudgeWindow(Form form, int interval, int totalmillisecond)
        {
            new NudgeWindowProcessor(form, interval, totalmillisecond).StartNudge();
        }

        private class NudgeWindowProcessor
        {
            int m_dwInterval = 30;
            int m_dwTotalmillisecond = 2000;
            /// <summary>
            /// rd.Next(m_dist) yields 0 to 9, so each jump is at most 9 pixels per axis.
            /// </summary>
            int m_dist = 10;
            System.Windows.Forms.Timer m_nudgeTimer;
            Form m_nudgeForm;
            /// <summary>
            /// Captured when the processor is created; every other tick, and the final stop, moves
            /// the form back here.
            /// </summary>
            Point m_oriPoint;
            int m_lngStartTime;
            /// <summary>
            /// Starts false, so the first tick moves the form and the next one puts it back.
            /// </summary>
            bool m_isEvenCount;

            public NudgeWindowProcessor(Form form)
            {
                m_nudgeForm = form;
                m_oriPoint = form.Location;
            }
            public NudgeWindowProcessor(Form form, int interval, int totalmillisecond)
                : this(form)
            {
                m_dwInterval = interval;
                m_dwTotalmillisecond = totalmillisecond;
            }

            void m_nudgeTimer_Tick(object sender, EventArgs e)
            {
                try
                {
                    //time out, stop nudging

                    if ((Environment.TickCount - m_lngStartTime) >= m_dwTotalmillisecond)
                    {
                        // Elapsed time is TickCount minus the start in int arithmetic, which stays
                        // right when TickCount wraps. Once it reaches the total, the timer is
                        // stopped and disposed and the form restored.
                        m_nudgeTimer.Stop();
                        m_nudgeTimer.Dispose();
                        SetOriginalPosition();
                        return;
                    }

                    if (m_isEvenCount)
                    {
                        SetOriginalPosition();
                        m_isEvenCount = false;
                    }
                    else
                    {
                        // Offsets are taken from the current location, which on these ticks is the
                        // point restored on the tick before.
                        Random rd = new Random();
                        int dx = m_nudgeForm.Location.X;
                        int dy = m_nudgeForm.Location.Y;
                        if (rd.Next(2) == 1)
                        {
                            dx += rd.Next(m_dist);
                        }
                        else
                        {
                            dx -= rd.Next(m_dist);
                        }

                        if (rd.Next(2) == 1)
                        {
                            dy += rd.Next(m_dist);
                        }
                        else
                        {
                            dy -= rd.Next(m_dist);
                        }
                        // MoveWindow moves the native window directly and keeps the form's current
                        // size.
                        NativeMethods.MoveWindow(m_nudgeForm.Handle, dx, dy, m_nudgeForm.Width, m_nudgeForm.Height, true);
                        m_isEvenCount = true;
                    }
                }
                catch
                {
                    // On any error the timer is stopped and disposed without restoring the
                    // position.
                    m_nudgeTimer.Stop();
                    m_nudgeTimer.Dispose();
                }
            }

            private void SetOriginalPosition()
            {
                // A maximized form is sent to a fixed point rather than to the saved location.
                if (m_nudgeForm.WindowState == FormWindowState.Maximized)
                {
                    NativeMethods.MoveWindow(m_nudgeForm.Handle, -4, -4, m_nudgeForm.Width, m_nudgeForm.Height, true);
                }
                else
                {
                    m_nudgeForm.Location = m_oriPoint;
                }
            }

            public void StartNudge()
            {
                // Reuses the timer if it already exists; each call adds another Tick handler.
                if (m_nudgeTimer == null)
                {
                    m_nudgeTimer = new System.Windows.Forms.Timer();
                }
                m_nudgeTimer.Interval = m_dwInterval;
                m_nudgeTimer.Tick += new EventHandler(m_nudgeTimer_Tick);
                m_lngStartTime = Environment.TickCount;            // 记录开始时间
                m_nudgeTimer.Start();
            }
        }
        #endregion NudgeWindow

        /// <summary>
        /// Steps an image property of host from transparent to opaque on GlobalTimer ticks.
        /// </summary>
        private class PictureEffect
        {
            object m_host;
            Image m_image;
            PropertyInfo m_imageProperty;
            float m_opacity;

            public PictureEffect(object host, Image pic)
            {
                m_host = host;
                m_image = pic;
                m_opacity = 0f;
                m_imageProperty = host.GetType().GetProperty("");
                // Without a matching property nothing is registered, and the effect does nothing.
                if (m_imageProperty == null)
                {
                    return;
                }
                Image current = m_imageProperty.GetValue(m_host, null) as Image;
                // Already showing this image, so there is nothing to fade.
                if (object.Equals(current, pic))
                {
                    return;
                }
                // host as IComponent is null when host is not a component.
                GlobalTimer.Register(new EventHandler(Timer_Tick), host as IComponent);
            }

            public void Timer_Tick(object sender, EventArgs e)
            {
                try
                {
                    // Opacity rises by 0.2 per tick, so the image reaches full opacity after about
                    // five ticks.
                    m_opacity += 0.2f;
                    m_imageProperty.SetValue(m_host, ImageHelper.TryGetTransparentImage(m_image, m_opacity), null);
                }
                catch
                {
                    // On failure opacity jumps to 1, so the callback unregisters on this same
                    // tick.
                    m_opacity = 1f;
                }
                if (m_opacity >= 1f)
                {
                    // A new delegate for this instance and method equals the registered one, so
                    // this unregisters it.
                    GlobalTimer.Unregister(new EventHandler(Timer_Tick));
                }
            }
        }

        /// <summary>
        /// Limits a control to a set of characters; the given array is sorted in place so that
        /// BinarySearch works, which also reorders the caller's array.
        /// </summary>
        private class SetAcceptSpecialCharsOnlyInvoker
        {
            Control m_ctrl;
            char[] m_specialChars;

            internal SetAcceptSpecialCharsOnlyInvoker(Control ctrl, char[] specialchars)
            {
                if (ctrl == null || specialchars == null)
                {
                    throw new ArgumentNullException();
                }
                m_ctrl = ctrl;
                m_specialChars = specialchars;
                Array.Sort<char>(m_specialChars);
                ctrl.ImeMode = ImeMode.Disable;
                // Shares ControlHelper's IME handler, so Disable is restored whenever ImeMode
                // changes.
                ctrl.ImeModeChanged += new EventHandler(ControlHelper.Ctrl_ImeModeChanged);
                ctrl.KeyPress += new KeyPressEventHandler(Ctrl_KeyPress);
                ctrl.TextChanged += new EventHandler(Ctrl_TextChanged);
            }

            void Ctrl_KeyPress(object sender, KeyPressEventArgs e)
            {
                try
                {
                    // Control characters, 31 and below, such as Backspace, pass; any printable
                    // character missing from the set is swallowed.
                    if (e.KeyChar > 31 && Array.BinarySearch<char>(m_specialChars, e.KeyChar) < 0)
                    {
                        e.Handled = true;
                    }
                }
                catch
                {
                }
            }

            /// <summary>
            /// Same key test as ctrlAcceptDigitOnly_KeyDown: numpad and unshifted top-row digits,
            /// keys below 48 and Ctrl or Alt chords pass.
            /// </summary>
            void Ctrl_KeyDown(object sender, KeyEventArgs e)
            {
                try
                {
                    if (e.KeyValue >= 96 && e.KeyValue <= 105)//小数字键盘中数字键
                        return;
                    if (e.KeyValue >= 48 && e.KeyValue <= 57 && (!e.Shift))//大数字
                        return;
                    if (e.KeyValue < 48)//功能键
                        return;
                    if (e.Control || e.Alt)//控制键
                        return;
                    e.SuppressKeyPress = true;
                }
                catch
                {
                }
            }

            /// <summary>
            /// Drops characters outside the set, for example from pasted text; the reassignment
            /// raises TextChanged once more with nothing left to drop.
            /// </summary>
            void Ctrl_TextChanged(object sender, EventArgs e)
            {
                try
                {
                    StringBuilder ctrlText = new StringBuilder();
                    string txt = ((Control)sender).Text;
                    for (int i = 0; i < txt.Length; i++)
                    {
                        if (Array.BinarySearch<char>(m_specialChars, txt[i]) >= 0)
                        {
                            ctrlText.Append(txt[i]);
                        }
                    }
                    if (ctrlText.Length < txt.Length)
                    {
                        ((Control)sender).Text = ctrlText.ToString();
                    }
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Flashes a form on GlobalTimer ticks until the time runs out, the form is activated or a
        /// call fails; each of the three ends in StopFlash.
        /// </summary>
        private class FlashFormProcessor
        {
            DateTime m_startTime;
            int m_interval;
            int m_totalSeconds;
            Form m_flashForm;

            public FlashFormProcessor(Form flashForm, int interval, int totalSeconds)
            {
                m_flashForm = flashForm;
                // Zero or negative intervals become 15.
                m_interval = interval <= 0 ? 15 : interval;
                m_totalSeconds = totalSeconds;
            }

            void Timer_Tick(object sender, EventArgs e)
            {
                try
                {
                    NativeMethods.FlashWindow(m_flashForm.Handle.ToInt32(), 1);
                    // With totalSeconds of zero or less this never times out, and only activation
                    // or an error stops it.
                    if (m_totalSeconds > 0 && DateTime.Now.Subtract(m_startTime).TotalSeconds > m_totalSeconds)
                    {
                        StopFlash();
                    }
                }
                catch
                {
                    StopFlash();
                }
            }

            void StopFlash()
            {
                // A new delegate for the same instance and method equals the registered one, so
                // this unregisters it.
                GlobalTimer.Unregister(new EventHandler(Timer_Tick));
                m_flashForm.Activated -= FlashForm_Activated;
            }

            public void StartFlash()
            {
                // One flash happens at once, before the first tick.
                m_startTime = DateTime.Now;
                NativeMethods.FlashWindow(m_flashForm.Handle.ToInt32(), 1);
                GlobalTimer.Register(new EventHandler(Timer_Tick), m_flashForm, m_interval);
                // Activating the form stops the flashing.
                m_flashForm.Activated += new EventHandler(FlashForm_Activated);
            }

            void FlashForm_Activated(object sender, EventArgs e)
            {
                StopFlash();
            }
        }


        #region 控制文本框字节数
        /// <summary>
        /// 处理系统消息函数
        /// </summary>
        /// <param name="textBox">文本框</param>
        /// <param name="byteCountLimited">字节数限制</param>
        /// <param name="keyData">按键参数</param>
        public static bool ProcessCmdKey(TextBox textBox, int byteCountLimited, Keys keyData)
        {
            //如果文本框焦点在相关文本框上 
            if (textBox.Focused)
            {
                //如果是粘贴操作 
                if (keyData == (Keys.V | Keys.Control) || keyData == (Keys.LButton | Keys.MButton | Keys.Back | Keys.Space | Keys.Shift))
                {
                    // The second accepted combination, LButton, MButton, Back and Space, adds up
                    // to Keys.Insert, so Shift+Insert is treated like Ctrl+V. Any exception in
                    // this block returns false.
                    try
                    {
                        //获取粘贴板上的内容 
                        object clipboardData = Clipboard.GetDataObject().GetData(DataFormats.Text);
                        // True means the key counts as handled, so a paste with no text does
                        // nothing.
                        if (clipboardData == null)
                        {
                            //如果格式转化有误则不做任何操作
                            return true;
                        }
                        //将object类型的值赋给string 
                        string str = clipboardData.ToString();

                        //限制粘贴长度
                        if (str.Length > byteCountLimited)
                        {
                            // A first cut by characters: no more characters than the byte limit
                            // can fit, since each takes at least one byte.
                            str = str.Substring(0, byteCountLimited);
                        }

                        //获取文本框光标前的文本 
                        string textBeforeCaret = textBox.Text.Substring(0, textBox.SelectionStart);
                        //获取文本框光标后的文本 
                        string textAfterCaret = textBox.Text.Substring(textBox.SelectionStart + textBox.SelectionLength);

                        // Tries the longest prefix first and drops one character per step until
                        // the whole text fits the byte limit; the empty prefix is never tried.
                        // Example: limit 10, "abcdef" with the caret at the end and clipboard
                        // "一二三" at 2 bytes each: all three give 12 bytes and two give 10, so "一二"
                        // is inserted.
                        for (int i = 0; i < str.Length; ++i)
                        {
                            if (GetByteCount(textBeforeCaret + str.Substring(0, str.Length - i) + textAfterCaret) <= byteCountLimited)
                            {
                                //保存光标位置 
                                int selIndex = textBox.SelectionStart;
                                //把粘贴的文本追加到光标前文本之后，光标后文本之前 
                                textBox.Text = textBeforeCaret + str.Substring(0, str.Length - i) + textAfterCaret;
                                //把光标移动到插入文本之后 
                                textBox.SelectionStart = selIndex + str.Length - i;
                                // The caret lands after the inserted text, counted from the
                                // selection start saved before Text was replaced.
                                textBox.SelectionLength = 0;
                                return true;
                            }
                        }
                        // Nothing fits, so the paste is swallowed and the text is left unchanged.
                        return true;
                    }
                    catch
                    {
                        return false;
                    }
                }
            }
            // False for other keys, or when the box does not have focus.
            return false;
        }

        /// <summary> 
        /// 因为在 KeyPress 事件处理中不受BackSpace键的控制，所以需要额外处理一下。 
        /// 此方法判断所输入的字符是否建个文本框的总字节数已经大于了允许输入的最大字节数。 
        /// </summary> 
        /// <param name="textBox">文本框对象。</param> 
        /// <param name="keyChar">本次输入的字符。</param> 
        /// <param name="byteCountLimited">字节数限制</param>
        /// <returns>是否输入正确。</returns> 
        public static bool CheckKeyPressValid(TextBox textBox, char keyChar, int byteCountLimited)
        {
            // Bytes of the text plus the new character, minus those of the selection it replaces.
            // Example: limit 10, nine ASCII characters, no selection, typing '中' (2 bytes) gives
            // 11 and is refused; with two characters selected it gives 9 and is allowed.
            return (GetByteCount(textBox.Text + keyChar) - GetByteCount(textBox.Text.Substring(textBox.SelectionStart, textBox.SelectionLength))) <= byteCountLimited;
        }

        public static int GetByteCount(string str)
        {
            // Code page 936 counts ASCII as one byte and Chinese characters as two; every limit in
            // this region is measured in these bytes, not in characters.
            return Encoding.GetEncoding(936).GetByteCount(str);
        }
        #endregion



    }
}
