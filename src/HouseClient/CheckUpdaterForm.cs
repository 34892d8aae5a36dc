/*
 * Dialog that runs an update check when it loads and shows the result. If a newer version exists
 * and the user agrees, it launches the updater and ends the process.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using HouseClient.Updater;

namespace HouseClient;

/// <summary>
/// 菜单“检查升级”：检查是否有新版本，有则询问后启动升级程序并退出
/// </summary>
public class CheckUpdaterForm : Form
{
    private Label lbInfo;
    private Button btnOk;

    public CheckUpdaterForm()
    {
        InitializeComponent();
    }

    private void CheckUpdaterForm_Load(object sender, EventArgs e)
    {
        UpdaterManager.StartUpdater(CheckUpdater);
    }

    private void CheckUpdater(bool needUpgrade)
    {
        // BeginInvoke runs these control updates on the form's UI thread, whichever thread invokes
        // this callback.
        BeginInvoke((MethodInvoker)(() =>
        {
            btnOk.Enabled = true;
            if (!needUpgrade)
            {
                lbInfo.Text = "当前已是最新版本";
            }
            else
            {
                lbInfo.Text = "发现新版本";
                if (BaseForm.ShowConfirm("发现新版本，是否现在升级？") == DialogResult.Yes)
                {
                    UpdaterManager.StartUpdater();
                    // Exit(0) ends the process right after the updater starts, without closing
                    // forms normally.
                    Environment.Exit(0);
                }
            }
        }));
    }

    private void InitializeComponent()
    {
        this.lbInfo = new Label();
        this.btnOk = new Button();
        this.SuspendLayout();
        this.lbInfo.Location = new Point(12, 15);
        this.lbInfo.Size = new Size(276, 30);
        this.lbInfo.Text = "正在检查更新，请稍候...";
        this.lbInfo.TextAlign = ContentAlignment.MiddleCenter;
        this.btnOk.DialogResult = DialogResult.OK;
        this.btnOk.Enabled = false;
        this.btnOk.Location = new Point(112, 52);
        this.btnOk.Size = new Size(75, 23);
        this.btnOk.Text = "确定";
        this.AcceptButton = this.btnOk;
        this.ClientSize = new Size(300, 87);
        this.Controls.Add(this.lbInfo);
        this.Controls.Add(this.btnOk);
        this.FormBorderStyle = FormBorderStyle.FixedDialog;
        this.MaximizeBox = false;
        this.MinimizeBox = false;
        this.StartPosition = FormStartPosition.CenterParent;
        this.Text = "检查升级";
        this.Load += new EventHandler(this.CheckUpdaterForm_Load);
        this.ResumeLayout(false);
    }
}
