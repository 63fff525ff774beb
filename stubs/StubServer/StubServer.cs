// Stand-in for the launcher's servers, which do not exist here: the web server (news, manifest,
// patch files), the account API and the game server's port, all on 127.0.0.1.
// Usage: StubServer <web folder> <accounts file (user:password lines)> <http port> <game port>
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

public class StubServer
{
    readonly string webDir, accountsFile;
    readonly HttpListener http = new HttpListener();
    readonly TcpListener game;

    public StubServer(string webDir, string accountsFile, int httpPort, int gamePort)
    {
        this.webDir = Path.GetFullPath(webDir);
        this.accountsFile = accountsFile;
        http.Prefixes.Add("http://127.0.0.1:" + httpPort + "/");
        game = new TcpListener(IPAddress.Loopback, gamePort);
    }

    static void Main(string[] args)
    {
        new StubServer(args[0], args[1], int.Parse(args[2]), int.Parse(args[3])).Start();
        Console.WriteLine("Stand-in server on http://127.0.0.1:" + args[2] + "/, game port " + args[3]);
        Thread.Sleep(Timeout.Infinite);
    }

    public void Start()
    {
        http.Start();
        game.Start();
        new Thread(() => { while (true) game.AcceptTcpClient().Close(); }) { IsBackground = true }.Start();
        new Thread(() => { while (true) Handle(http.GetContext()); }) { IsBackground = true }.Start();
    }

    void Handle(HttpListenerContext ctx)
    {
        try
        {
            if (ctx.Request.QueryString["action"] == "login") Login(ctx);
            else
            {
                string file = Path.GetFullPath(Path.Combine(webDir, ctx.Request.Url.AbsolutePath.TrimStart('/')));
                if (file.StartsWith(webDir) && File.Exists(file)) Reply(ctx, 200, File.ReadAllBytes(file));
                else Reply(ctx, 404, Encoding.UTF8.GetBytes("not found"));
            }
        }
        catch (Exception ex) { Console.WriteLine(ex.Message); }
    }

    void Login(HttpListenerContext ctx)
    {
        string body;
        using (var reader = new StreamReader(ctx.Request.InputStream, Encoding.UTF8)) body = reader.ReadToEnd();
        string user = JsonStr(body, "username"), pass = JsonStr(body, "password");
        foreach (string line in File.ReadAllLines(accountsFile))
        {
            int colon = line.IndexOf(':');
            if (colon > 0 && line.Substring(0, colon) == user && line.Substring(colon + 1) == pass)
            {
                string token = Guid.NewGuid().ToString("N");
                Reply(ctx, 200, Encoding.UTF8.GetBytes("{\"ok\":1,\"user\":\"" + user + "\",\"token\":\"" + token + "\"}"));
                return;
            }
        }
        Reply(ctx, 401, Encoding.UTF8.GetBytes("{\"ok\":0,\"error\":\"err_login\"}"));
    }

    static string JsonStr(string json, string key)
    {
        Match m = Regex.Match(json, "\"" + key + "\"\\s*:\\s*\"((?:\\\\.|[^\"\\\\])*)\"");
        return m.Success ? Regex.Unescape(m.Groups[1].Value) : null;
    }

    static void Reply(HttpListenerContext ctx, int status, byte[] data)
    {
        ctx.Response.StatusCode = status;
        ctx.Response.OutputStream.Write(data, 0, data.Length);
        ctx.Response.Close();
    }
}
