// Stand-in for the company's server: the upgrade hosts. This one server is the only upgrade host;
// the client's version is compared with the newest version kept in data/clientversion.txt.
//
// GET config/upgradeserverlist.html        -> "host,m" (this server as the main upgrade host)
// GET test.html                            -> "ok" (the client's probe that a host is alive)
// GET GetClientVersion.ashx?version=V      -> "0" when V is the newest version or later (no
//                                             upgrade), else the newest version
using System;
using System.Net;

namespace CompanyServer;

public static class Upgrade
{
    [Handler("config/upgradeserverlist.html")]
    static byte[] ServerList(HttpListenerRequest request, byte[] body) => Program.Text(Program.Host(request) + ",m");

    [Handler("test.html")]
    static byte[] Test(HttpListenerRequest request, byte[] body) => Program.Text("ok");

    [Handler("GetClientVersion.ashx")]
    static byte[] ClientVersion(HttpListenerRequest request, byte[] body)
    {
        var newest = new Version(Program.ReadData("clientversion.txt").Trim());
        return Program.Text(Version.TryParse(request.QueryString["version"], out var version) && version >= newest ? "0" : newest.ToString());
    }
}
