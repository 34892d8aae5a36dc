/*
 * Starts the client. It registers handlers that show any unhandled exception in an ErrorForm, sets
 * a Windows XP SP2 compatibility layer on Windows 6.x and later, and creates the login form. It
 * then runs the update check and enters the message loop on the login form. Updater starts the
 * check with CheckUpdater as the callback and blocks in a modal CheckUpgradeForm. CheckUpdater
 * then either exits the process or closes that dialog; the two static form fields are the state
 * these methods share.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using HouseClient.Updater;
using HouseCommon;
using Microsoft.Win32;

namespace HouseClient;

public static class Program
{
    /// <summary>
    /// Set by Updater after the update check starts, and read by CheckUpdater, which closes this
    /// dialog when no upgrade is needed; it stays null when the check is skipped.
    /// </summary>
    private static CheckUpgradeForm checkUpgradeFrom = null;

    private static ClientLoginForm clientLoginForm = null;

    // Methods
    [STAThread]
    private static void Main(string[] args)
    {
        Run(args);
    }

    [DllImport("User32.dll")]
    private static extern bool ShowWindowAsync(IntPtr hWnd, int cmdShow);
    [DllImport("User32.dll")]
    private static extern bool SetForegroundWindow(IntPtr hWnd);
    [DllImport("user32.dll", EntryPoint = "ShowWindow", ExactSpelling = true, CharSet = CharSet.Auto)]
    public static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);
    [DllImport("user32.dll")]
    public static extern IntPtr FindWindow(string lpClassName, string lpWindowName);
    private const int WS_SHOWNORMAL = 1;
    private const int SW_RESTORE = 5;
    [DllImportAttribute("user32.dll", SetLastError = true)]
    private static extern void SwitchToThisWindow(IntPtr hWnd, bool fAltTab);

    public static void Run(string[] args)
    {
        Application.ThreadException += new ThreadExceptionEventHandler(ApplicationThreadException);
        AppDomain.CurrentDomain.UnhandledException += CurrentDomainUnhandledException;
        // Must run before any window is created, which is why it comes before the login form is
        // built.
        Application.SetCompatibleTextRenderingDefault(false);
        CheckWindowsVersion();
        // The login form is built before Updater runs, so its constructor runs even on a start
        // that ends in Environment.Exit for an upgrade.
        clientLoginForm = new ClientLoginForm();
        Updater(args);
        Application.Run(clientLoginForm);
    }

    /// <summary>
    /// 检查系统版本
    /// </summary>
    private static void CheckWindowsVersion()
    {
        // Major version 6 and above gets the compatibility entry; older systems are left alone.
        // Any registry failure is swallowed so that startup goes on.
        var osVersion = Environment.OSVersion;
        if (osVersion.Version.Major >= 6)
        {
            try
            {
                SetRunInWinXP(System.Windows.Forms.Application.ExecutablePath, osVersion.Version.Minor);
            }
            catch
            {
            }
        }
    }

    public static void SetRunInWinXP(string EXEName, int minVer)
    {
        // Writes a per-user compatibility-mode value under AppCompatFlags\Layers, named by the
        // full executable path, and creates the key if it is absent. Only the minor version is
        // compared: minor 0 or 1 (e.g. 6.1) gives "WINXPSP2", and minor 2 or more (e.g. 6.2) gives
        // "~ WINXPSP2". The value is written only when it is missing or different.
        RegistryKey rkey = Microsoft.Win32.Registry.CurrentUser;
        rkey = rkey.OpenSubKey("SoftWare\\Microsoft\\Windows NT\\CurrentVersion\\AppCompatFlags\\Layers", true);
        if (rkey == null)
            rkey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey("SoftWare\\Microsoft\\Windows NT\\CurrentVersion\\AppCompatFlags\\Layers");
        string strVal = minVer < 2 ? "WINXPSP2" : "~ WINXPSP2";
        if (rkey.GetValue(EXEName) == null || rkey.GetValue(EXEName).ToString() != strVal)
        {
            rkey.SetValue(EXEName, strVal);
        }
        rkey.Close();
    }

    /// <summary>
    /// Reads UTF-8 key=value lines. Lines are trimmed and blank ones are skipped, and a line whose
    /// first '=' is missing or at position 0 is ignored. Key and value are not trimmed again, so "a
    /// = 1" gives key "a " and value " 1". Later lines overwrite earlier ones, and a value of -1
    /// removes the key: "a=1" followed by "a=-1" leaves no "a".
    /// </summary>
    private static Dictionary<string, string> LoadConfig(string path)
    {
        var lines = File.ReadAllLines(path, Encoding.UTF8);
        var dict = new Dictionary<string, string>();

        foreach (var line in lines)
        {
            if (string.IsNullOrEmpty(line.Trim()))
            {
                continue;
            }
            string str = line.Trim();
            int index = str.IndexOf("=");
            if (index > 0)
            {
                string key = str.Substring(0, index);
                string value = str.Substring(index + 1);
                if (value == "-1")
                {
                    dict.Remove(key);
                }
                else
                {
                    dict[key] = value;
                }
            }
        }
        return dict;
    }

    /// <summary>
    /// Decodes a fixed JSON reply (led by a byte-order mark), then takes the text between msg":"
    /// and the next quote. If CrawlHelper.TrySubString finds nothing, StringResource.FormError is
    /// used; otherwise the text goes through CrawlHelper.UnescapeUnicode.
    /// </summary>
    public static void Test2()
    {
        string result = "\uFEFF{\"error\":\"您今天的刷新点不够,您可以把房源保存到未发布！\"}";

        Hashtable ht1 = (Hashtable)JSON.JsonDecode(result);
        string formerror = null;
        if (!CrawlHelper.TrySubString(result, "msg\":\"", "\"", ref formerror))
        {
            formerror = StringResource.FormError;
        }
        else
        {
            formerror = CrawlHelper.UnescapeUnicode(formerror);
        }
    }

    /// <summary>
    /// Applies a chain of operators to the number in other, left to right with no precedence. The
    /// expression is cut into sign and operand parts, paired, and folded into a long. For the shown
    /// input the parts are *, 37, &gt;&gt;, 2, *, 44, *, 100, /, 2344, so the first steps are
    /// 20130514 * 37 = 744829018, then &gt;&gt; 2 = 186207254.
    /// </summary>
    public static void Test()
    {
        string other = "20130514";

        string str = "checkValue*37>>2*44*100/2344";
        // Removing the leading name leaves a string that starts with a sign, so each pair below
        // gets a sign as Key and a number as Value.
        str = str.Replace("checkValue", string.Empty);
        string[] signs = { "*", "/", ">>", "<<" };

        List<string> parts = new List<string>();
        List<KeyValuePair<string, string>> items = new List<KeyValuePair<string, string>>();

        #region 按关键字切割
        int start = 0;

        while (str.Length > 0)
        {
            string foundSgin = string.Empty;
            start = -1;
            // 找到第一个出现的关键字符
            foreach (var sign in signs)
            {
                int readIndex = str.IndexOf(sign);

                if (readIndex > -1)
                {
                    if (start == -1)
                    {
                        foundSgin = sign;
                        start = readIndex;
                    }
                    else if (readIndex < start)
                    {
                        foundSgin = sign;
                        start = readIndex;
                    }
                    if (start == 0)
                    {
                        break;
                    }
                }
            }

            // 没找到直接返回
            if (start == -1)
            {
                parts.Add(str);
                str = string.Empty;
                break;
            }
            // A sign at the front is taken alone; otherwise the operand before it and then the
            // sign are taken. The earliest sign always wins.
            if (start == 0)
            {
                parts.Add(foundSgin);
                str = str.Substring(foundSgin.Length);
            }
            else
            {
                // 添加关键字之前的数值
                parts.Add(str.Substring(0, start));
                str = str.Substring(start);

                parts.Add(foundSgin);
                str = str.Substring(foundSgin.Length);
            }
        }
        #endregion

        #region 重新拼接
        if (parts.Count > 0)
        {
            // Parts are paired two by two; an odd last part is dropped.
            int itemCount = parts.Count >> 1;
            for (int readIndex = 0, index = 0; readIndex < itemCount; readIndex++, index += 2)
            {
                var item = new KeyValuePair<string, string>(parts[index], parts[index + 1]);
                items.Add(item);
            }
        }
        #endregion

        if (items.Count > 0)
        {
            long reuslt = long.Parse(other);
            foreach (var item in items)
            {
                int v = int.Parse(item.Value);
                switch (item.Key)
                {
                    case "*":
                        reuslt = reuslt * v;
                        break;
                    case "/":
                        reuslt = reuslt / v;
                        break;
                    case ">>":
                        reuslt = reuslt >> v;
                        break;
                    case "<<":
                        reuslt = reuslt << v;
                        break;
                }
            }
        }
    }

    private static void Updater(string[] args)
    {
        // When notupgrade.txt is absent, a start without arguments runs the update check and
        // blocks in the modal dialog until CheckUpdater closes it or exits the process. A start
        // with arguments skips the check. ZalvavanHost.Init runs only when notupgrade.txt exists.
        string notUpgradeFile = Path.Combine(CityManager.CurrentPath, "notupgrade.txt");
        if (!File.Exists(notUpgradeFile))
        {
            if (args == null || args.Length == 0)
            {
                UpdaterManager.StartUpdater(CheckUpdater);

                checkUpgradeFrom = new CheckUpgradeForm();
                checkUpgradeFrom.ShowDialog();
            }
            return;
        }

        ZalvavanHost.Init();
    }

    /// <summary>
    /// Callback from UpdaterManager.StartUpdater. After a one-second pause it either starts the
    /// updater and ends this process with code 0, or closes the update dialog so that Updater
    /// returns and Run continues. Exceptions are logged and swallowed, which leaves the dialog
    /// open.
    /// </summary>
    public static void CheckUpdater(bool needUpgrade)
    {
        try
        {
            LogManager.Error("CheckUpdater start...");
            Thread.Sleep(1000);
            if (needUpgrade)
            {
                LogManager.Error("CheckUpdater needUpgrade.");
                UpdaterManager.StartUpdater();
                // 通知主程序退出
                System.Environment.Exit(0);
            }
            else
            {
                LogManager.Error("CheckUpdater no needUpgrade.");
                if (checkUpgradeFrom != null)
                {
                    // Invoke runs the close on the dialog's own thread; setting DialogResult on a
                    // modal form ends its ShowDialog call.
                    checkUpgradeFrom.Invoke((MethodInvoker)(() =>
                    {
                        checkUpgradeFrom.Visible = false;
                        checkUpgradeFrom.DialogResult = DialogResult.OK;
                    }));
                }
            }
        }
        catch (Exception ex)
        {
            LogManager.Error("Program.CheckUpdater error", ex);
        }
    }

    private static void HandleRunningInstance(Process instance)
    {
        Program.SetForegroundWindow(instance.MainWindowHandle);
    }

    /// <summary>
    /// 捕捉线程内未处理异常
    /// </summary>
    private static void ApplicationThreadException(object sender, ThreadExceptionEventArgs e)
    {
        // ThreadAbortException is skipped so that an aborted thread does not open the error
        // dialog.
        if (e.Exception is not ThreadAbortException)
        {
            HandleException(e.Exception);
        }
    }

    /// <summary>
    /// 捕捉全局未处理异常
    /// </summary>
    private static void CurrentDomainUnhandledException(object sender, UnhandledExceptionEventArgs e)
    {
        if (e.ExceptionObject is not ThreadAbortException)
        {
            HandleException((Exception)e.ExceptionObject);
        }
    }

    /// <summary>
    /// 处理异常
    /// </summary>
    private static void HandleException(Exception e)
    {
        using var errorForm = new ErrorForm();
        errorForm.SetException(e);
        errorForm.ShowDialog();
    }

    public static void ShowWindowForAnycase(String title)
    {
        // FindWindow matches a top-level window by exact title, with a null class matching any
        // class. The window is restored with SW_RESTORE (5) and then activated.
        IntPtr windowHandle = FindWindow(null, title);
        ShowWindow(windowHandle, SW_RESTORE);
        SwitchToThisWindow(windowHandle, true);
    }
}
