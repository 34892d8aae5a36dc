using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using HouseClient.CouldAres;
using HouseCommon;
using Xunit;

namespace HouseClient.Tests
{
    public class CloudTests
    {
        // Answers one request of CouldHelper as the cloud would: reads the protobuf message, sends a reply.
        private static string ServeOnce(Func<HttpListenerRequest, byte[]> answer)
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            new Thread(() =>
            {
                var context = listener.GetContext();
                byte[] reply = answer(context.Request);
                if (reply == null)
                    context.Response.StatusCode = 404;
                else
                {
                    context.Response.ContentLength64 = reply.Length;
                    context.Response.OutputStream.Write(reply, 0, reply.Length);
                }
                context.Response.Close();
                listener.Stop();
            }) { IsBackground = true }.Start();
            HouseGlobal.ServerIps = new[] { "http://127.0.0.1:" + port };
            HouseGlobal.CurrentUser.ServerId = 1;
            HouseGlobal.CurrentUser.UserName = "demo";
            HouseGlobal.CurrentUser.Password = "pw";
            return "http://127.0.0.1:" + port;
        }

        [Fact]
        public void SaveHouseFollowUpPostsItToTheCloud()
        {
            string url = null;
            HouseFollowUpAddArgs sent = null;
            ServeOnce(request =>
            {
                url = request.Url.PathAndQuery;
                sent = ProtoBuf.Serializer.Deserialize<HouseFollowUpAddArgs>(request.InputStream);
                var ms = new MemoryStream();
                ProtoBuf.Serializer.Serialize(ms, new HouseFollowUpAddResult { Code = 200 });
                return ms.ToArray();
            });

            var result = CouldHelper.SaveHouseFollowUp(new HouseFollowUpAddArgs { HouseFollowUp = new HouseFollowUp { HouseId = 7, Content = "看房" } });

            Assert.Equal(200, result.Code);
            Assert.Equal("/Handler/HouseFollowUpHandler.ashx?o=add&u=demo&p=pw&ischeck=1", url);
            Assert.Equal(7, sent.HouseFollowUp.HouseId);
            Assert.Equal("看房", sent.HouseFollowUp.Content);
        }

        [Fact]
        public void SaveHouseFollowUpAnswers500WhenTheCloudFails()
        {
            ServeOnce(request => null);
            Assert.Equal(500, CouldHelper.SaveHouseFollowUp(new HouseFollowUpAddArgs()).Code);
        }
    }
}
