/*
 * Calls a remote service over HTTP. invokeMethod serializes an argument array to JSON, and
 * invokeBIOfficeRMIService posts the class name, method name and URL-encoded JSON as form data to
 * serviceUrl + "/vision/RMIServlet". It returns the "result" token when retCode is 0, otherwise
 * null. InvokeBIOfficeDownload sends a request to a full URL and streams the response body into a
 * caller's stream through CopyStream. The static encode field is shared by all calls and sets the
 * charset for URL-encoding, the request body and response decoding.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Cache;
using System.Text;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace HttpRequestTest
{
    public class RemoteInvoker
    {

        /// <summary>
        /// The name is passed to Encoding.GetEncoding, and setEncode changes it for every later
        /// call.
        /// </summary>
        public static string encode = "UTF-8";

        public static void setEncode(string settingEncode)
        {
            RemoteInvoker.encode = settingEncode;
        }
        public static Object invokeMethod(CookieContainer cookieContainer, String serviceUrl, String serviceName, String methodName,
            Object[] methodParams)
        {
            // An array such as {"admin", "x"} becomes ["admin","x"] before posting.
            return invokeBIOfficeRMIService(cookieContainer, serviceUrl, serviceName, methodName, JsonConvert.SerializeObject(methodParams));
        }

        public static Object invokeBIOfficeRMIService(CookieContainer cookieContainer, String serviceUrl, String serviceName, String methodName, String paramInfo)
        {
            System.Net.WebResponse htmlRes = null;
            System.Net.HttpWebRequest requestHTML = null;
            try
            {
                //构建URL
                String postUrl = serviceUrl + "/vision/RMIServlet";
                //构建参数体
                String postContent = "className=" + serviceName + "&methodName=" + methodName + "&params=" + System.Web.HttpUtility.UrlEncode(paramInfo, Encoding.GetEncoding(RemoteInvoker.encode));
                //将参数转换为字节码
                byte[] Post_Data = Encoding.GetEncoding(RemoteInvoker.encode).GetBytes(postContent);
                //创建请求request对象
                requestHTML = (System.Net.HttpWebRequest)WebRequest.Create(postUrl);
                //设置cookies
                requestHTML.CookieContainer = cookieContainer;
                //设置请求方法，为POST信息
                requestHTML.Method = "POST";
                //设置请求头
                requestHTML.ContentType = "application/x-www-form-urlencoded";
                //设置字节码流大小
                requestHTML.ContentLength = Post_Data.Length;
                //创建请求流
                Stream postDataStream = requestHTML.GetRequestStream();
                //将参数头写入请求流中
                postDataStream.Write(Post_Data, 0, Post_Data.Length);
                //关闭POST数据流
                postDataStream.Close();
                //获取服务器返回响应
                htmlRes = requestHTML.GetResponse();
                //创建数据流对象
                Stream htmlRes_Stream = htmlRes.GetResponseStream();
                //指定编码读取流
                StreamReader htmlRes_StreamReader = new StreamReader(htmlRes_Stream, Encoding.GetEncoding(RemoteInvoker.encode));
                //将流中内容读取到字符串中
                String html = htmlRes_StreamReader.ReadToEnd();
                //解析
                JObject resultJson = JObject.Parse(html);
                // Any exception is swallowed by the empty catch and ends with null, including a
                // network error, invalid JSON, or a missing or non-numeric retCode.
                if ((Int32)resultJson["retCode"] == 0)
                {
                    // The result is a JToken, so callers cast it to JObject or JArray to match the
                    // method's reply.
                    return resultJson["result"];
                }
            }
            catch
            {
            }
            finally
            {
                //关闭响应流
                if (htmlRes != null)
                {
                    // These cleanup steps also run after the early return above.
                    htmlRes.Close();
                }
                //abort请求
                if (requestHTML != null)
                {
                    requestHTML.Abort();
                }
            }
            // Reached on a nonzero retCode or after any caught exception.
            return null;
        }
        /// <summary>
        /// There is no catch, so request and copy errors reach the caller, and the caller keeps
        /// ownership of the output stream.
        /// </summary>
        public static void InvokeBIOfficeDownload(CookieContainer cookieContainer, String requestUrl, String method, Stream stream)
        {
            System.Net.WebResponse htmlRes = null;
            try
            {
                //创建请求request对象
                System.Net.HttpWebRequest requestHTML = (HttpWebRequest)HttpWebRequest.Create(requestUrl);
                // NoCacheNoStore makes each download come from the server and not from a cache.
                requestHTML.CachePolicy = new HttpRequestCachePolicy(HttpRequestCacheLevel.NoCacheNoStore);
                //设置请求方法
                requestHTML.Method = method;
                //设置cookies
                requestHTML.CookieContainer = cookieContainer;
                //获取服务器返回响应
                htmlRes = requestHTML.GetResponse();
                CopyStream(htmlRes.GetResponseStream(), stream);
                requestHTML.Abort();
            }
            finally
            {
                try
                {
                    // If GetResponse threw, htmlRes is still null here, and the empty catch
                    // swallows that failure so the original exception propagates.
                    htmlRes.Close();
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Copies in chunks of up to 32768 bytes until Read returns 0, writing only the bytes read,
        /// so a 70000-byte body is written as 32768, 32768 and 4464. Neither stream is flushed or
        /// closed.
        /// </summary>
        public static void CopyStream(Stream input, Stream output)
        {
            byte[] buffer = new byte[32768];
            while (true)
            {
                //从input读取
                Int32 read = input.Read(buffer, 0, buffer.Length);
                if (read <= 0)
                {
                    return;
                }
                //将读取的内容写入output
                output.Write(buffer, 0, read);
            }
        }

    }
}
