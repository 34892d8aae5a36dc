/*
 * Dialog for an unhandled exception: SetException logs it through LogManager, then shows its full
 * ToString text, stack trace included, in a read-only scrolling box.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using HouseCommon;

namespace HouseClient;

/// <summary>
/// 未处理异常的提示窗体
/// </summary>
public class ErrorForm : Form
{
    private TextBox txtError;
    private Label lbTitle;
    private Button btnOk;

    public ErrorForm()
    {
        InitializeComponent();
    }

    public void SetException(Exception e)
    {
        LogManager.Error("未处理的异常", e);
        txtError.Text = e.ToString();
    }

    private void InitializeComponent()
    {
        this.lbTitle = new Label();
        this.txtError = new TextBox();
        this.btnOk = new Button();
        this.SuspendLayout();
        this.lbTitle.Location = new Point(12, 9);
        this.lbTitle.Size = new Size(460, 20);
        this.lbTitle.Text = "程序出现错误，错误信息如下：";
        this.txtError.Location = new Point(12, 32);
        this.txtError.Multiline = true;
        this.txtError.ReadOnly = true;
        this.txtError.ScrollBars = ScrollBars.Both;
        this.txtError.Size = new Size(460, 200);
        this.btnOk.DialogResult = DialogResult.OK;
        this.btnOk.Location = new Point(397, 240);
        this.btnOk.Size = new Size(75, 23);
        this.btnOk.Text = "确定";
        this.AcceptButton = this.btnOk;
        this.ClientSize = new Size(484, 275);
        this.Controls.Add(this.lbTitle);
        this.Controls.Add(this.txtError);
        this.Controls.Add(this.btnOk);
        this.FormBorderStyle = FormBorderStyle.FixedDialog;
        this.MaximizeBox = false;
        this.MinimizeBox = false;
        this.StartPosition = FormStartPosition.CenterScreen;
        this.Text = "错误";
        this.ResumeLayout(false);
        this.PerformLayout();
    }
}
