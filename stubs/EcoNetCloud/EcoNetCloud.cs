// Stand-in for the EcoNet cloud (a server that commands devices, not to be had here): a small HTTP
// server on 127.0.0.1 that keeps the device documents in memory.
//   GET  /devices       the array of documents as they stand now
//   POST /devices/{id}  a JSON object of writes: each key sets the stored field's value where the
//                       field is an object, else the field itself; replies with each written field
//                       as now stored; 404 for an unknown id, 400 for a body that is not an object
// Start: dotnet run --project stubs/EcoNetCloud -- DOCUMENTS.json PORT
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public class EcoNetCloud : IDisposable
{
    private readonly JArray _documents;
    private readonly HttpListener _listener = new HttpListener();

    public EcoNetCloud(JArray documents, int port)
    {
        _documents = documents;
        _listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        _listener.Start();
        new Thread(serve) { IsBackground = true }.Start();
    }

    public static void Main(string[] args)
    {
        using (new EcoNetCloud(JArray.Parse(File.ReadAllText(args[0])), int.Parse(args[1])))
        {
            Console.WriteLine("EcoNet cloud stand-in on http://127.0.0.1:" + args[1] + "/");
            Thread.Sleep(Timeout.Infinite);
        }
    }

    public void Dispose() { _listener.Close(); }

    private void serve()
    {
        while (true)
        {
            HttpListenerContext context;
            try
            {
                context = _listener.GetContext();
            }
            catch (Exception)
            {
                return; // closed
            }
            string path = context.Request.Url.AbsolutePath.TrimEnd('/');
            lock (_documents)
            {
                if (context.Request.HttpMethod == "GET" && path == "/devices")
                    reply(context, 200, _documents);
                else if (context.Request.HttpMethod == "POST" && path.StartsWith("/devices/"))
                    write(context, Uri.UnescapeDataString(path.Substring("/devices/".Length)));
                else
                    reply(context, 404, "no such path");
            }
        }
    }

    private void write(HttpListenerContext context, string id)
    {
        JObject document = _documents.OfType<JObject>()
            .FirstOrDefault(d => (string)(d["applianceId"] ?? d["dsn"]) == id);
        if (document == null)
        {
            reply(context, 404, "unknown device " + id);
            return;
        }
        JObject writes;
        try
        {
            writes = JObject.Parse(new StreamReader(context.Request.InputStream).ReadToEnd());
        }
        catch (JsonException)
        {
            reply(context, 400, "the body is not a JSON object");
            return;
        }
        var written = new JObject();
        foreach (JProperty field in writes.Properties())
        {
            if (document[field.Name] is JObject parts)
                parts["value"] = field.Value;
            else
                document[field.Name] = field.Value;
            written[field.Name] = document[field.Name].DeepClone();
        }
        reply(context, 200, written);
    }

    private static void reply(HttpListenerContext context, int status, JToken body)
    {
        byte[] bytes = Encoding.UTF8.GetBytes(body.ToString(Formatting.None));
        context.Response.StatusCode = status;
        context.Response.ContentType = "application/json";
        context.Response.OutputStream.Write(bytes, 0, bytes.Length);
        context.Response.Close();
    }
}
