/*
 * Finds a reachable upgrade server host and builds the client version check URL from it.
 * GetUpgradeUrl caches the host in a static field and, while it is empty, calls TryGetServerHost.
 * That method probes candidates in turn, each with a short request to the host's test page: the
 * host saved in settings, then a random main host, then every main host, then the backup hosts.
 * GetUpgardServer supplies the candidates, from a local config file or else from a download. The
 * first host that answers is saved to settings so later runs try it first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CrawlerManager;
using System.Net;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Web;
using HouseCommon;
using Melrovik.Client.Utils;
using Melrovik.Client.Controls;
using HouseCommon.Json;

namespace HouseClient.Updater
{
    public class UpgradeServerManager
    {
        
        private static string _DefaultServerHost = "http://updates.example/";
        private static string _ServerTestUrlFormat = "{0}test.html";

        /// <summary>
        /// Address of the host list, downloaded only when upgradeserver.config is absent.
        /// </summary>
        private static string _GetUpgradeServerUrl = ZalvavanHost.Main + "config/upgradeserverlist.html";
        private static string _ServerHost;

        public static string GetUpgradeUrl(string version)
        {
            string rootHost=string.Empty;
            if (string.IsNullOrEmpty(_ServerHost))
            {
                // The out argument writes straight into the cache. On success it holds the host
                // found; on failure it is set to empty, so the next call probes again.
                if (TryGetServerHost(out _ServerHost))
                {
                    rootHost = _ServerHost;
                }
                else
                {
                    // The default is saved to settings but not cached, so the next call probes it
                    // as the saved host and keeps it only if it answers.
                    rootHost = _DefaultServerHost;
                    SystemSettingManager.SaveUpgradeServerHost(rootHost);
                }

            }
            else 
            {
                rootHost = _ServerHost;
            }
            

            // The version fills the {0} placeholder after the path is joined to the host; version
            // 1.2 gives GetClientVersion.ashx?version=1.2 under the chosen host.
            return string.Format(CrawlHelper.CombineUrl(rootHost, "GetClientVersion.ashx?version={0}"), version);
        }
        /// <summary>
        /// 从服务端获取
        /// </summary>
        /// <returns></returns>
        public static bool TryGetServerHost(out string host)
        {
            host = string.Empty;
            
                try
                {
                    string testUrl;
                    if (!string.IsNullOrEmpty(SystemSettingManager.Setting.UpgradeServerHost))
                    {
                        //先检查本地的是否可以用
                        testUrl = string.Format(_ServerTestUrlFormat, SystemSettingManager.Setting.UpgradeServerHost);
                        //检查本机的是否可用，可用的话就是他了
                        if (TryCall(testUrl))
                        {
                            host = SystemSettingManager.Setting.UpgradeServerHost;
                        }
                        else 
                        {
                            host = string.Empty; 
                        }
                    }

                    if (string.IsNullOrEmpty(host))
                    {
                        //否则重新获取地址
                        List<string> mainList = new List<string>();
                        List<string> backupList = new List<string>();

                        //先从服务端获取升级服务器信息
                        GetUpgardServer(out mainList, out backupList);

                        //先看那台随机获取的是否可用
                        string randomHost = GetUpgardServerFromMainList(mainList);
                        // With an empty main list randomHost is empty, the URL is just test.html,
                        // and TryCall returns false, so the loops below run.
                        testUrl = string.Format(_ServerTestUrlFormat, randomHost);
                        if (TryCall(testUrl))
                        {
                            host = randomHost;
                        }
                        else
                        {
                            // Every main host is probed in list order, including the one tried at
                            // random; the first that answers wins. Backups are tried only when
                            // none does.
                            foreach (string s in mainList)
                            {
                                testUrl = string.Format(_ServerTestUrlFormat, s);
                                //检查本机的是否可用，可用的话就是他了
                                if (TryCall(testUrl))
                                {
                                    host = s;
                                    break;
                                }

                            }
                            if (string.IsNullOrEmpty(host))
                            {
                                foreach (string s in backupList)
                                {
                                    testUrl = string.Format(_ServerTestUrlFormat, s);
                                    //检查本机的是否可用，可用的话就是他了
                                    if (TryCall(testUrl))
                                    {
                                        host = s;
                                        break;
                                    }
                                }
                            }
                        }
                    }


                    
                    // Saving the winner makes it the first candidate on the next call or run.
                    if (!string.IsNullOrEmpty(host))
                    {
                        // 本地保存下这次最后可用的地球  
                        SystemSettingManager.SaveUpgradeServerHost(host);
                    }
                    //记录
                    LogManager.Error("UpgradeServerManager.TryGetServerHost:" + host);
                }
                catch (Exception ex)
                {
                    // Any exception, including one from reading or parsing the list, ends the
                    // search. The return value still reflects a host found before the failure.
                    LogManager.Error("UpgradeServerManager.TryGetServerHost error", ex);
                }
                return !string.IsNullOrEmpty(host);
        }


        private static void GetUpgardServer(out List<string> mainList,out List<string> backupList)
        {
            mainList = new List<string>();
            backupList = new List<string>();

            string body=string.Empty;

            //再从本地获取，有可能离线的时候没有,没有的话从服务端获取
            string configFile = Path.Combine(HouseAreaManager.GetCurrentPath, "upgradeserver.config");
            // When the local file exists it takes precedence, and the list is not downloaded.
            if (File.Exists(configFile))
            {
                body = File.ReadAllText(configFile);
                //记录
                LogManager.Error("UpgradeServerManager.GetUpgardServer.fromlocal.body:" + body);
            }
            else
            {
                HttpWebResponse response = (HttpWebResponse)HouseHelper.Instance.doGet(_GetUpgradeServerUrl, _GetUpgradeServerUrl, null, false);
                body = HouseHelper.Instance.GetResponseBody(response);
                //记录
                LogManager.Error("UpgradeServerManager.GetUpgardServer.fromserver.body:" + body);
            }

           

            // Lowercasing lets an uppercase M flag match and makes the Contains checks treat case
            // variants of a host as one.
            body = body.ToLower();
            //格式：http://a.example/,m;http://b.example/,m;http://c.example/,b
            string[] hostarray = body.Split(new char[] { ';', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
          
            foreach(string host in hostarray)
            {
                if (host.IndexOf(',') < 0)
                {
                    continue;
                }
                string v = host.Split(new char[] { ',' })[0];
                if (!v.EndsWith("/"))
                {
                    v = v + "/";
                }

                if (host.Split(new char[] { ',' })[1] == "m")
                {
                    if (!mainList.Contains(v))
                    {
                        mainList.Add(v);
                    }
                }
                else
                {
                    if (!backupList.Contains(v))
                    {
                        backupList.Add(v);
                    }
                }
            }
           
        }

        private static string GetUpgardServerFromMainList(List<string> mainList)
        {
            string s = string.Empty;
            if (mainList.Count == 0)
            {
                return s;
            }
            Random r = new Random();
            // The upper bound of Next is exclusive, so any index from 0 to Count-1 can be picked.
            int randIndex = r.Next(0, mainList.Count);
            s = mainList[randIndex];
            return s;

        }

        /// <summary>
        /// A host counts as reachable when GetResponse returns within the 3000 ms timeout. Error
        /// statuses, timeouts and malformed URLs throw, are logged, and give false.
        /// </summary>
        private static bool TryCall(string url)
        {
            bool result = false;
            try
            {
                HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(url);
                request.Method = "get";
                request.Timeout = 3000;
                request.GetResponse().Close();
                result = true;
                LogManager.Error("UpgradeServer TryCall ok: " + url);
            }
            catch (Exception ex)
            {
                LogManager.Error("UpgradeServer TryCall fail: " + url, ex);
            }
            return result;

        }
    }
}
