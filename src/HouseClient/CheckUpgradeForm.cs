/*
 * Waiting window for the startup update check. ControlBox is off, so the user cannot close it and
 * the caller must.
 */
using System.Drawing;
using System.Windows.Forms;

namespace HouseClient;

/// <summary>
/// 启动时检查升级的等待窗体，检查完由 Program.CheckUpdater 关闭
/// </summary>
public class CheckUpgradeForm : Form
{
    private Label lbInfo;

    public CheckUpgradeForm()
    {
        InitializeComponent();
    }

    private void InitializeComponent()
    {
        this.lbInfo = new Label();
        this.SuspendLayout();
        this.lbInfo.Dock = DockStyle.Fill;
        this.lbInfo.Text = "正在检查更新，请稍候...";
        this.lbInfo.TextAlign = ContentAlignment.MiddleCenter;
        this.ClientSize = new Size(300, 80);
        this.Controls.Add(this.lbInfo);
        this.ControlBox = false;
        this.FormBorderStyle = FormBorderStyle.FixedDialog;
        this.ShowInTaskbar = true;
        this.StartPosition = FormStartPosition.CenterScreen;
        this.Text = "检查更新";
        this.ResumeLayout(false);
    }
}
