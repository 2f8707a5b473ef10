// Stand-ins for two web services the game talks to, run on this machine by the player (not those services' own code):
// - ConfigurationServer stands in for the host of the remote configuration: it serves the files of a folder (the
//   configuration and the outbound prompt's image) to HTTP GET requests.
// - MailServer stands in for the mail API the support ticket posts to: it accepts POST <domain>/messages with basic
//   authentication as the user "api" and the form fields from, to, subject and text, prints what it received and keeps it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;

/// <summary>A small HTTP server on the address a URL names, answering each request on a background thread.</summary>
public abstract class LocalHttpServer
{
    readonly HttpListener listener = new HttpListener();

    protected LocalHttpServer(string url)
    {
        var uri = new Uri(url);
        listener.Prefixes.Add("http://" + uri.Host + ":" + uri.Port + "/");
        listener.Start();
        Task.Run(Serve);
    }

    async Task Serve()
    {
        while (listener.IsListening)
        {
            var context = await listener.GetContextAsync();
            try { Handle(context.Request, context.Response); }
            catch (Exception e) { context.Response.StatusCode = 500; Console.Out.WriteLine("[" + GetType().Name + "] " + e.Message); }
            context.Response.Close();
        }
    }

    protected abstract void Handle(HttpListenerRequest request, HttpListenerResponse response);

    protected static void Reply(HttpListenerResponse response, int status, byte[] body)
    {
        response.StatusCode = status;
        response.OutputStream.Write(body, 0, body.Length);
    }
}

public class ConfigurationServer : LocalHttpServer
{
    /// <summary>The folder whose files are served.</summary>
    public static string Folder;

    public ConfigurationServer(string url) : base(url) { }

    protected override void Handle(HttpListenerRequest request, HttpListenerResponse response)
    {
        var path = Path.Combine(Folder ?? "", Path.GetFileName(request.Url.AbsolutePath));
        if (request.HttpMethod != "GET" || !File.Exists(path)) Reply(response, 404, Encoding.UTF8.GetBytes("not found"));
        else Reply(response, 200, File.ReadAllBytes(path));
    }
}

public class MailServer : LocalHttpServer
{
    /// <summary>The messages received, each its form fields.</summary>
    public static readonly List<Dictionary<string, string>> Received = new List<Dictionary<string, string>>();

    public MailServer(string url) : base(url) { }

    protected override void Handle(HttpListenerRequest request, HttpListenerResponse response)
    {
        var auth = request.Headers["Authorization"] ?? "";
        var user = auth.StartsWith("Basic ") ? Encoding.UTF8.GetString(Convert.FromBase64String(auth.Substring(6))).Split(':')[0] : null;
        if (request.HttpMethod != "POST" || !request.Url.AbsolutePath.EndsWith("/messages")) { Reply(response, 404, Encoding.UTF8.GetBytes("not found")); return; }
        if (user != "api") { Reply(response, 401, Encoding.UTF8.GetBytes("Forbidden")); return; }
        string body;
        using (var reader = new StreamReader(request.InputStream, Encoding.UTF8)) body = reader.ReadToEnd();
        var fields = body.Split('&').Where(p => p.Contains('=')).Select(p => p.Split(new[] { '=' }, 2))
            .ToDictionary(p => WebUtility.UrlDecode(p[0]), p => WebUtility.UrlDecode(p[1]));
        lock (Received) Received.Add(fields);
        Console.Out.WriteLine("[mail] " + request.Url.AbsolutePath + ": " + string.Join(", ", new[] { "from", "to", "subject", "text" }.Select(f => f + " " + (fields.TryGetValue(f, out var v) ? v : "(none)"))));
        Reply(response, 200, Encoding.UTF8.GetBytes("{\"message\": \"Queued. Thank you.\"}"));
    }
}
