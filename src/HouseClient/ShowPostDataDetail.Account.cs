/*
 * Opens the account manager as a modal dialog owned by the main window, with the main window's
 * icon, and disposes it once the dialog closes.
 */
namespace HouseClient
{
    public partial class ShowPostDataDetail
    {
        /// <summary>
        /// 打开网站账号管理（菜单“UserAccountManager”）
        /// </summary>
        public static void GotoEditMyAccount()
        {
            using (UserAccountManager manager = new UserAccountManager())
            {
                manager.Icon = MainForm.Instance.Icon;
                manager.ShowDialog(MainForm.Instance);
            }
        }
    }
}
