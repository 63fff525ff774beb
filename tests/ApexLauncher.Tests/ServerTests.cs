/*
 * Runs the launcher window against StubServer on loopback. The server is started once, from a
 * static initializer, and each test opens a fresh window whose API, news and game-server settings
 * point at it. Login fills the form, calls DoLogin and pumps events until the login button is
 * enabled again, which marks the end of the attempt.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;
using Xunit;

// Login, status, news and Play against the stand-in server on loopback.
public class ServerTests
{
    /// <summary>
    /// Static fields initialize in textual order, so both ports and Data are set before Started
    /// calls Start.
    /// </summary>
    static readonly int HttpPort = FreePort(), GamePort = FreePort();
    static readonly string Data = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data");
    static readonly bool Started = Start();

    static int FreePort()
    {
        // Port 0 lets the system pick an unused port; stopping the listener releases it for the
        // server or, in the status test, leaves it closed.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    static bool Start()
    {
        new StubServer(Path.Combine(Data, "www"), Path.Combine(Data, "accounts.txt"), HttpPort, GamePort).Start();
        return true;
    }

    static ApexLauncher Open(Action<LauncherConfig> setup = null)
    {
        // Reading Started makes sure the server is running before any window is opened.
        Assert.True(Started);
        return Launcher.Open(c =>
        {
            // StubServer treats any request with action=login in its query as a login, whatever
            // the path.
            c.apiUrl = "http://127.0.0.1:" + HttpPort + "/api";
            c.newsUrl = "http://127.0.0.1:" + HttpPort + "/news.txt";
            c.serverIp = "127.0.0.1";
            c.serverPort = GamePort;
            if (setup != null) setup(c);
        });
    }

    static void Login(ApexLauncher form, string user, string pass, bool remember = false)
    {
        Launcher.Get<TextBox>(form, "txtUser").Text = user;
        Launcher.Get<TextBox>(form, "txtPass").Text = pass;
        Launcher.Get<CheckBox>(form, "chkRemember").Checked = remember;
        Launcher.Call(form, "DoLogin");
        // Pump waits up to 15 seconds for the button to come back.
        Launcher.Pump(() => Launcher.Get<Button>(form, "btnLogin").Enabled);
    }

    [Fact]
    public void RightPasswordLogsInAndRemembersTheUserOnlyWhenChecked()
    {
        foreach (bool remember in new[] { true, false })
            using (ApexLauncher form = Open())
            {
                Login(form, "hero", "hero123", remember);
                Assert.Equal(Localization.Translate("authok"), Launcher.Text(form, "lblStatus"));
                Assert.True(Launcher.Get<Button>(form, "btnPlay").Enabled);
                // When remember is unchecked, the saved user is "" rather than null, since Load
                // reads the empty value after savedUser= as an empty string.
                Assert.Equal(remember ? "hero" : "", LauncherConfig.Load().savedUser);
            }
    }

    [Fact]
    public void WrongPasswordShowsTheBadLoginText()
    {
        using (ApexLauncher form = Open())
        {
            Login(form, "hero", "nope");
            Assert.Equal(Localization.Translate("badlogin"), Launcher.Text(form, "lblStatus"));
            Assert.False(Launcher.Get<Button>(form, "btnPlay").Enabled);
        }
    }

    [Fact]
    public void EmptyFieldShowsEnterBothAndSendsNothing()
    {
        // The API points at a closed port, so a sent request would show connerr instead of
        // enterboth.
        using (ApexLauncher form = Open(c => c.apiUrl = "http://127.0.0.1:1/api"))
        {
            Login(form, "hero", "");
            Assert.Equal(Localization.Translate("enterboth"), Launcher.Text(form, "lblStatus"));
        }
    }

    [Fact]
    public void StatusReadsOnlineWithThePortOpenAndOfflineWithItClosed()
    {
        // This port was released by FreePort and nothing listens on it.
        int closed = FreePort();
        using (ApexLauncher form = Open())
        {
            Launcher.Call(form, "CheckServer");
            Assert.EndsWith("ONLINE", Launcher.Text(form, "lblServer"));
            // The window's own cfg is changed in place, so the next check uses the closed port
            // without reloading.
            Launcher.Get<LauncherConfig>(form, "cfg").serverPort = closed;
            Launcher.Call(form, "CheckServer");
            Assert.EndsWith("OFFLINE", Launcher.Text(form, "lblServer"));
        }
    }

    [Fact]
    public void NewsFillsTheBoxAndAnUnreachableAddressKeepsTheDefault()
    {
        using (ApexLauncher form = Open())
        {
            Launcher.Call(form, "LoadNews");
            // The expected text has its line breaks as \r\n to match the text box.
            Assert.Equal(File.ReadAllText(Path.Combine(Data, "www", "news.txt")).Replace("\n", "\r\n"), Launcher.Text(form, "txtNews"));
        }
        using (ApexLauncher form = Open(c => c.newsUrl = "http://127.0.0.1:1/news.txt"))
        {
            Launcher.Call(form, "LoadNews");
            Assert.Equal(Localization.Translate("newsdef"), Launcher.Text(form, "txtNews"));
        }
    }

    [Fact]
    public void PlayNeedsLoginThenStartsTheClientWithItsArguments()
    {
        string client = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "GameClient.exe");
        string argsFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "args.txt");
        File.Delete(argsFile);
        using (ApexLauncher form = Open(c => { c.clientExe = client; c.launchArgs = "-connect here"; c.loginArg = "-user={user} -token={token}"; c.resWidth = 1280; c.resHeight = 720; c.windowed = true; }))
        {
            Launcher.Call(form, "Play");
            // Play before any login only shows loginfirst.
            Assert.Equal(Localization.Translate("loginfirst"), Launcher.Text(form, "lblStatus"));
            Login(form, "elf", "elf456");
            Launcher.Call(form, "Play");
            // The client runs as a separate process, so the test waits until args.txt has content.
            Launcher.Pump(() => File.Exists(argsFile) && File.ReadAllText(argsFile).Length > 0);
            string token = Launcher.Get<string>(form, "token");
            // The stub issues tokens as a Guid in "N" format, which is 32 hex digits.
            Assert.Equal(32, token.Length);
            // The expected line is launchArgs, then loginArg with {user} and {token} filled in,
            // then -ResX and -ResY from the resolution, then -windowed.
            Assert.Equal("-connect here -user=elf -token=" + token + " -ResX=1280 -ResY=720 -windowed", File.ReadAllText(argsFile));
        }
    }
}
