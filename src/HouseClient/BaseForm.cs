/*
 * Base for client forms. It gives static message boxes with fixed captions, and CurrentPage and
 * CurrentTab record the tab page and tab control the form's content sits in inside the main
 * window. ShowError skips focusing when the control is null.
 */
using System.Windows.Forms;

namespace HouseClient;

/// <summary>
/// 窗体基类：提示框，以及窗体内容放进主窗体标签页时所在的页与标签控件
/// </summary>
public class BaseForm : Form
{
    public TabPage CurrentPage { get; set; }

    public TabControl CurrentTab { get; set; }

    public static DialogResult ShowConfirm(string text)
    {
        return MessageBox.Show(text, "提示", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
    }

    public static void ShowInfo(string text)
    {
        MessageBox.Show(text, "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
    }

    /// <summary> 提示错误，并把焦点放到出错的控件上 </summary>
    public static void ShowError(string text, Control control)
    {
        MessageBox.Show(text, "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
        control?.Focus();
    }
}
