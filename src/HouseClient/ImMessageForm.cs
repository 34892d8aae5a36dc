/*
 * Shows the posts held by ImMessageHelper.Instance, with the tenant messages of the selected post
 * beside them. The helper has to be loaded before this form's Initial fills the list. A selected
 * row's index points straight back into the same PostInfos list, so the row order must match that
 * list.
 */
using System;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using HouseClient.IMNetwork;

namespace HouseClient
{
    /// <summary>
    /// 房客帮帮：左边是房源（留言条数），右边是选中房源的租客留言。Controls[0] 放进主窗体的标签页
    /// </summary>
    public class ImMessageForm : Form
    {
        private readonly Panel pnlMain = new Panel() { Dock = DockStyle.Fill };
        private readonly ListBox lbPost = new ListBox() { Dock = DockStyle.Left, Width = 260 };
        private readonly TextBox txtMessage = new TextBox() { Dock = DockStyle.Fill, Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical };

        public ImMessageForm()
        {
            Text = "房客帮帮";
            Size = new Size(800, 500);
            pnlMain.Controls.Add(txtMessage);
            // Added after the text box, so docking lays out the left-hand list first and the Fill
            // box takes the remaining width.
            pnlMain.Controls.Add(lbPost);
            Controls.Add(pnlMain);
            lbPost.SelectedIndexChanged += (s, e) => ShowMessages(lbPost.SelectedIndex);
        }

        /// <summary>
        /// 列出 ImMessageHelper 取到的房源
        /// </summary>
        public void Initial(Form owner)
        {
            Icon = owner.Icon;
            lbPost.Items.Clear();
            foreach (PostInfo info in ImMessageHelper.Instance.PostInfos)
            {
                lbPost.Items.Add(string.Format("{0}（{1}条留言）", info.Title, info.Messages.Count));
            }
            if (lbPost.Items.Count > 0)
            {
                // Selecting the first row raises SelectedIndexChanged, so its messages show right
                // away.
                lbPost.SelectedIndex = 0;
            }
        }

        private void ShowMessages(int index)
        {
            StringBuilder text = new StringBuilder();
            // An index of -1 (no selection), or one past the end of a reloaded, shorter list,
            // clears the text instead of throwing.
            if (index >= 0 && index < ImMessageHelper.Instance.PostInfos.Count)
            {
                foreach (ImMessage message in ImMessageHelper.Instance.PostInfos[index].Messages)
                {
                    text.AppendFormat("{0} {1:yyyy-MM-dd HH:mm}\r\n{2}\r\n\r\n", message.From, message.Time, message.Content);
                }
            }
            txtMessage.Text = text.ToString();
        }
    }
}
