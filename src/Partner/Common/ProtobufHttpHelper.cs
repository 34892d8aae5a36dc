using System.IO;
using System.Net;
using ProtoBuf;

namespace Partner.Common
{
    /// <summary>
    /// Sends a protobuf message by HTTP POST and reads the protobuf reply (protobuf-net does the encoding).
    /// An HTTP error status is thrown as a WebException, whose message names the status (e.g. 404).
    /// </summary>
    public static class ProtobufHttpHelper
    {
        public static TResp Post<TReq, TResp>(string url, TReq req)
        {
            return Post<TReq, TResp>(url, req, 30);
        }

        /// <param name="timeout">seconds</param>
        public static TResp Post<TReq, TResp>(string url, TReq req, int timeout)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "POST";
            request.ContentType = "application/x-protobuf";
            request.Timeout = timeout * 1000;
            request.ReadWriteTimeout = timeout * 1000;
            using (MemoryStream body = new MemoryStream())
            {
                Serializer.Serialize(body, req);
                request.ContentLength = body.Length;
                using (Stream stream = request.GetRequestStream())
                {
                    body.WriteTo(stream);
                }
            }
            using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
            using (Stream stream = response.GetResponseStream())
            using (MemoryStream reply = new MemoryStream())
            {
                stream.CopyTo(reply);
                reply.Position = 0;
                return Serializer.Deserialize<TResp>(reply);
            }
        }
    }
}
