/*
 * A fixed dialog that binds or unbinds a cloud-disk account through Disk115Helper and reports the
 * result in lbStatus. Binding hands over the trimmed account and the untrimmed password, then
 * shows whatever message the helper returns. Unbinding and the first load pass null, so SetStatus
 * reads the current state back from Disk115Helper.Enabled and Account.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using DiskCommon;

namespace HouseClient
{
    /// <summary>
    /// 网盘设置：绑定或解除 115 网盘账户，显示网盘状态
    /// </summary>
    public class DiskRegister : BaseForm
    {
        private readonly Label lbStatus = new Label() { Location = new Point(20, 15), Size = new Size(330, 40) };
        private readonly TextBox txtAccount = new TextBox() { Location = new Point(90, 60), Width = 200 };
        private readonly TextBox txtPassword = new TextBox() { Location = new Point(90, 90), Width = 200, UseSystemPasswordChar = true };
        private readonly Button btnBind = new Button() { Text = "绑定", Location = new Point(90, 125) };
        private readonly Button btnUnbind = new Button() { Text = "解除绑定", Location = new Point(190, 125) };

        public DiskRegister()
        {
            Text = "115网盘设置";
            ClientSize = new Size(370, 170);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            StartPosition = FormStartPosition.CenterScreen;
            Controls.AddRange(new Control[] { lbStatus, new Label() { Text = "账户", Location = new Point(20, 63), AutoSize = true }, txtAccount,
                new Label() { Text = "密码", Location = new Point(20, 93), AutoSize = true }, txtPassword, btnBind, btnUnbind });
            btnBind.Click += (s, e) =>
            {
                string message;
                Disk115Helper.Bind(txtAccount.Text.Trim(), txtPassword.Text, out message);
                // The password box is emptied after every attempt, whether the bind worked or not.
                txtPassword.Clear();
                SetStatus(message);
            };
            btnUnbind.Click += (s, e) =>
            {
                Disk115Helper.Unbind();
                SetStatus(null);
            };
            SetStatus(null);
        }

        /// <summary>
        /// 显示状态信息；为空时显示绑定状态
        /// </summary>
        public void SetStatus(string msg)
        {
            // A null or empty message, including an empty one returned by Bind, falls back to the
            // bound or unbound text.
            if (string.IsNullOrEmpty(msg))
            {
                msg = Disk115Helper.Enabled ? "已绑定115网盘账户：" + Disk115Helper.Account : "未绑定115网盘账户";
            }
            lbStatus.Text = msg;
            // Recomputed on every call, so the unbind button follows the helper's state even when
            // a custom message is shown.
            btnUnbind.Enabled = Disk115Helper.Enabled;
        }
    }
}
