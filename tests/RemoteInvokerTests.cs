/*
 * Calls RemoteInvoker.invokeMethod directly against the StandIn server, checking that an error
 * answer gives null and that the setEncode charset is used both for the request and for reading
 * the answer.
 */
using System.Net;
using Newtonsoft.Json.Linq;
using Xunit;

namespace HttpRequestTest.Tests
{
    public class RemoteInvokerTests
    {
        const string ServiceUrl = "http://localhost:8060/bi";
        const string ViewId = "I2c94907127855da201278df551b62602";

        [Fact]
        public void NonzeroRetCodeGivesNull()
        {
            using (new StandIn())
            {
                // No login has set a session cookie, so the server answers with retCode 1.
                Assert.Null(RemoteInvoker.invokeMethod(new CookieContainer(), ServiceUrl, "BusinessViewService", "loadViewData", new object[] { "none", 0 }));
            }
        }

        [Fact]
        public void SetEncodeEncodesTheRequestAndDecodesTheAnswer()
        {
            // setEncode changes static state that every later call uses, so the finally block puts
            // UTF-8 back.
            RemoteInvoker.setEncode("GBK");
            try
            {
                using (new StandIn("GBK"))
                {
                    var cookies = new CookieContainer();
                    // The same container carries the session cookie that login sets into the next
                    // call.
                    Assert.Equal("True", RemoteInvoker.invokeMethod(cookies, ServiceUrl, "UserService", "login", new string[] { "admin", "YOUR_PASSWORD" }).ToString());
                    var param = new JArray(new JObject { ["id"] = "OutputParameter." + ViewId + ".产品名称参数_列表对话框", ["value"] = "牛奶,大米" });
                    // The page size is 2, and the final false makes an empty result an error
                    // rather than an empty view.
                    var view = (JObject)RemoteInvoker.invokeMethod(cookies, ServiceUrl, "BusinessViewService", "openLoadDataView", new object[] { ViewId, param.ToString(), 2, false });
                    Assert.Equal(2, (int)view["totalRowCount"]);
                    Assert.Equal("产品名称", (string)view["fieldNames"][0]);
                }
            }
            finally
            {
                RemoteInvoker.setEncode("UTF-8");
            }
        }
    }
}
