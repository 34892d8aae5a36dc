// Stand-in for the maker's updater (Updater.exe), which the client starts from its own folder when
// 检查升级 finds a newer version (UpdaterManager.StartUpdater), and then ends. The real updater can't
// be had: this one asks the upgrade host that the client last used (UpgradeServerHost in
// %APPDATA%/HouseClient/systemsetting.xml) which version it offers for the HouseClient.exe beside it,
// shows that version and ends. It installs nothing.
using System;
using System.IO;
using System.Net;
using System.Reflection;
using System.Windows.Forms;
using System.Xml.Linq;

namespace Updater;

static class Program
{
    static void Main()
    {
        string setting = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "HouseClient", "systemsetting.xml");
        string host = XDocument.Load(setting).Root.Element("UpgradeServerHost").Value;
        Version version = AssemblyName.GetAssemblyName(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "HouseClient.exe")).Version;
        using var client = new WebClient();
        string offered = client.DownloadString(host.TrimEnd('/') + "/GetClientVersion.ashx?version=" + version).Trim();
        MessageBox.Show("服务器提供的版本：" + offered, "升级");
    }
}
