// Stand-in for the BI server that HttpRequestTest signs in to. It serves the two servlets that
// the client calls, /{app}/vision/RMIServlet and /{app}/vision/ExportServlet, from the account,
// business view and report in data.json, or in the file that the setting --data names. Start it
// with --urls http://localhost:8060; the setting --encoding (UTF-8 unless set) decodes the request
// bodies and encodes the answers.
using System.Collections.Concurrent;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using ClosedXML.Excel;

Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
var builder = WebApplication.CreateBuilder(args);
var encoding = Encoding.GetEncoding(builder.Configuration["encoding"] ?? "UTF-8");
var data = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, builder.Configuration["data"] ?? "data.json")));
var jsonOptions = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
// Each signed-in session holds its open views and reports under their clientIds.
var sessions = new ConcurrentDictionary<string, ConcurrentDictionary<string, object>>();
var app = builder.Build();

ConcurrentDictionary<string, object> SessionOf(HttpContext ctx) =>
    sessions.TryGetValue(ctx.Request.Cookies["JSESSIONID"] ?? "", out var session) ? session : null;

T Handle<T>(ConcurrentDictionary<string, object> session, string clientId) =>
    session.TryGetValue(clientId, out var handle) && handle is T t ? t : throw new Exception("unknown clientId " + clientId);

string Open(ConcurrentDictionary<string, object> session, object handle)
{
    var clientId = Guid.NewGuid().ToString("N");
    session[clientId] = handle;
    return clientId;
}

JsonNode Call(HttpContext ctx, string method, JsonArray args)
{
    if (method == "UserService.login")
    {
        if ((string)args[0] != (string)data["account"]["user"] || (string)args[1] != (string)data["account"]["password"])
            return false;
        var id = Guid.NewGuid().ToString("N");
        sessions[id] = new ConcurrentDictionary<string, object>();
        ctx.Response.Cookies.Append("JSESSIONID", id, new CookieOptions { Path = "/" });
        return true;
    }
    var session = SessionOf(ctx) ?? throw new Exception("not logged in");
    switch (method)
    {
        case "BusinessViewService.openLoadDataView":
            var view = data["views"][(string)args[0]] ?? throw new Exception("unknown resource " + args[0]);
            var rows = view["rows"].AsArray().Select(row => row.AsArray()).ToList();
            foreach (var param in JsonNode.Parse((string)args[1]).AsArray())
            {
                if ((string)param["id"] != (string)view["parameter"]) continue;
                var values = ((string)param["value"]).Split(',');
                rows = rows.Where(row => values.Contains((string)row[(int)view["field"]])).ToList();
            }
            if (rows.Count == 0 && !(bool)args[3]) throw new Exception("no data");
            var clientId = Open(session, rows.Chunk((int)args[2]).ToList());
            return new JsonObject { ["clientId"] = clientId, ["totalRowCount"] = rows.Count, ["fieldNames"] = view["fieldNames"].DeepClone() };
        case "BusinessViewService.loadViewData":
            var pages = Handle<List<JsonArray[]>>(session, (string)args[0]);
            var index = (int)args[1];
            return new JsonArray((index < pages.Count ? pages[index] : []).Select(row => row.DeepClone()).ToArray());
        case "ClientReportService.openQuery":
            var report = data["reports"][(string)args[0]] ?? throw new Exception("unknown resource " + args[0]);
            var reportBean = new JsonObject { ["id"] = (string)args[0], ["name"] = report["name"].DeepClone() };
            return new JsonObject { ["clientId"] = Open(session, report), ["reportBean"] = reportBean };
        case "BusinessViewService.closeLoadDataView":
        case "ClientReportService.removeFromSession":
            return session.TryRemove((string)args[0], out _) ? null : throw new Exception("unknown clientId " + args[0]);
        default:
            throw new Exception("unknown method " + method);
    }
}

app.MapPost("/{app}/vision/RMIServlet", async (HttpContext ctx) =>
{
    using var reader = new StreamReader(ctx.Request.Body, encoding);
    // The client posts className, methodName and params, the JSON array of arguments, as a
    // URL-encoded form in the same encoding.
    var form = (await reader.ReadToEndAsync()).Split('&').Select(pair => pair.Split('=', 2))
        .ToDictionary(pair => pair[0], pair => pair.Length > 1 ? System.Web.HttpUtility.UrlDecode(pair[1], encoding) : "");
    JsonObject answer;
    try
    {
        var args = JsonNode.Parse(form.GetValueOrDefault("params", "[]")).AsArray();
        var result = Call(ctx, form.GetValueOrDefault("className") + "." + form.GetValueOrDefault("methodName"), args);
        answer = new JsonObject { ["retCode"] = 0, ["result"] = result };
    }
    catch (Exception e)
    {
        answer = new JsonObject { ["retCode"] = 1, ["result"] = e.Message };
    }
    return Results.Bytes(encoding.GetBytes(answer.ToJsonString(jsonOptions)), "application/json; charset=" + encoding.WebName);
});

app.MapPost("/{app}/vision/ExportServlet", (HttpContext ctx, string type, string clientId) =>
{
    var session = SessionOf(ctx);
    if (session == null) return Results.Unauthorized();
    if (type != "EXCEL2007" || !session.TryGetValue(clientId, out var handle) || handle is not JsonObject report)
        return Results.BadRequest();
    using var workbook = new XLWorkbook();
    var sheet = workbook.AddWorksheet((string)report["name"]);
    var lines = new[] { report["header"].AsArray() }.Concat(report["rows"].AsArray().Select(row => row.AsArray())).ToList();
    for (int r = 0; r < lines.Count; r++)
        for (int c = 0; c < lines[r].Count; c++)
            sheet.Cell(r + 1, c + 1).Value = (string)lines[r][c];
    var stream = new MemoryStream();
    workbook.SaveAs(stream);
    return Results.Bytes(stream.ToArray(), "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet", report["name"] + ".xlsx");
});

app.Run();
