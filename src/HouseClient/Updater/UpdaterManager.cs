/*
 * Asks the upgrade server on a background thread whether the running version should be upgraded,
 * and can start the updater program. NeedUpgrade sends this assembly's version to the URL chosen
 * by UpgradeServerManager. It logs the reply and treats any exception as no upgrade. The
 * parameterless StartUpdater runs Updater.exe from the executable's folder and logs any launch
 * failure instead of throwing.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Threading;
using HouseCommon;

namespace HouseClient.Updater;

/// <summary>
/// 升级检查：向升级服务器（UpgradeServerManager 选出）询问当前版本是否需要升级，需要时启动升级程序
/// </summary>
public static class UpdaterManager
{
    /// <summary> 升级程序，在程序目录下 </summary>
    public const string UpdaterFileName = "Updater.exe";

    public static string CurrentVersion
    {
        get { return typeof(UpdaterManager).Assembly.GetName().Version.ToString(); }
    }

    /// <summary>
    /// 在后台检查是否需要升级，检查完回调（true 表示需要升级）
    /// </summary>
    public static void StartUpdater(Action<bool> callback)
    {
        // The callback runs on this background thread, so UI code inside it must marshal to the UI
        // thread itself. A background thread does not keep the process alive on exit.
        Thread thread = new Thread(() => callback(NeedUpgrade()));
        thread.IsBackground = true;
        thread.Start();
    }

    /// <summary>
    /// 服务器回答 "0" 表示当前版本不用升级，否则回答最新版本号；检查失败时不升级
    /// </summary>
    public static bool NeedUpgrade()
    {
        try
        {
            string url = UpgradeServerManager.GetUpgradeUrl(CurrentVersion);
            HttpWebResponse response = (HttpWebResponse)HouseHelper.Instance.doGet(url, url, null, false);
            HttpStatusCode status = response.StatusCode;
            string body = HouseHelper.Instance.GetResponseBody(response).Trim();
            LogManager.Error("UpdaterManager.NeedUpgrade:" + url + " " + body);
            return status == HttpStatusCode.OK && body.Length > 0 && body != "0";
        }
        catch (Exception ex)
        {
            LogManager.Error("UpdaterManager.NeedUpgrade error", ex);
            return false;
        }
    }

    /// <summary>
    /// 启动升级程序
    /// </summary>
    public static void StartUpdater()
    {
        try
        {
            Process.Start(Path.Combine(HouseHelper.GetExecuteDir(), UpdaterFileName));
        }
        catch (Exception ex)
        {
            LogManager.Error("UpdaterManager.StartUpdater error", ex);
        }
    }
}
