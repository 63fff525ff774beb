/*
 * A Windows Forms launcher window that loads settings and language, signs the user in against a
 * web API, keeps local game files in step with a remote manifest, and starts the game client.
 * Network work runs on background threads and returns to the form through Ui, which queues a
 * delegate onto the UI thread once the window handle exists. After the form is shown, one thread
 * probes the game server port, fetches news, then checks for updates, in that order. The loggedIn,
 * account and token fields carry the sign-in result to Play, which builds the client's command
 * line from them and the config.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Windows.Forms;

internal class ApexLauncher : Form
{
    /// <summary>
    /// Loaded once in the constructor, then saved on a language change, on a successful login and
    /// when the settings dialog returns OK.
    /// </summary>
    LauncherConfig cfg;
    Label lblStatus, lblServer, lblWelcome, lblNews, lblAuth, lblUser, lblPass;
    ProgressBar bar;
    NeoButton btnPlay, btnLogin;
    Button btnSite, btnReg, btnSet, btnRepair, btnLogout;
    TextBox txtNews, txtUser, txtPass;
    CheckBox chkRemember;
    ComboBox cbLang;
    Panel loginPanel;
    /// <summary>
    /// Set only by ApplyLoginResult and cleared by Logout, both on the UI thread; ApplyLang and
    /// DoUpdate read it so they don't overwrite the login status text.
    /// </summary>
    bool loggedIn = false;
    bool online = false;
    string account = "";
    /// <summary>
    /// Written by the background login thread from the reply and read later by Play to fill the
    /// {token} placeholder.
    /// </summary>
    string token = "";

    [STAThread]
    static void Main() { Application.EnableVisualStyles(); Application.SetCompatibleTextRenderingDefault(false); Application.Run(new ApexLauncher()); }

    private ApexLauncher()
    {
        cfg = LauncherConfig.Load();
        // A missing or unknown language code gives -1, which falls back to the first entry in
        // Localization.
        int langIndex = Array.IndexOf(Localization.Codes, cfg.lang);
        Localization.Cur = langIndex < 0 ? 0 : langIndex;

        Text = "MU Legend: Eternal";
        Width = 960; Height = 610;
        FormBorderStyle = FormBorderStyle.FixedSingle;
        MaximizeBox = false;
        StartPosition = FormStartPosition.CenterScreen;
        BackColor = Color.FromArgb(14, 11, 20);
        DoubleBuffered = true;

        string logoPath = Path.Combine(LauncherConfig.Dir, "logo.png");
        // GetHicon makes an unmanaged icon handle; cloning gives the form its own Icon so the
        // handle can be released at once. Any failure keeps the default icon.
        try { if (File.Exists(logoPath)) using (var bmp = new Bitmap(logoPath)) { IntPtr hIcon = bmp.GetHicon(); Icon = (Icon)Icon.FromHandle(hIcon).Clone(); DestroyIcon(hIcon); } }
        catch { }

        var logo = new PictureBox { SizeMode = PictureBoxSizeMode.Zoom, Location = new Point(28, 18), Width = 150, Height = 150, BackColor = Color.Transparent };
        // Copying into a new Bitmap lets the using dispose the FromFile image, which would
        // otherwise keep the file locked.
        try { if (File.Exists(logoPath)) using (Image img = Image.FromFile(logoPath)) logo.Image = new Bitmap(img); }
        catch { }
        Controls.Add(logo);

        Controls.Add(new Label { Text = "MU LEGEND", ForeColor = Color.FromArgb(224, 196, 128), Font = new Font("Segoe UI", 26f, FontStyle.Bold), AutoSize = true, BackColor = Color.Transparent, Location = new Point(196, 40) });
        Controls.Add(new Label { Text = "E T E R N A L", ForeColor = Color.FromArgb(170, 150, 210), Font = new Font("Segoe UI", 15f, FontStyle.Bold), AutoSize = true, BackColor = Color.Transparent, Location = new Point(200, 92) });

        cbLang = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Location = new Point(810, 60), Width = 118, Font = new Font("Segoe UI", 9f), FlatStyle = FlatStyle.Flat, BackColor = Color.FromArgb(32, 26, 42), ForeColor = Color.White };
        cbLang.Items.AddRange(Localization.Names);
        cbLang.SelectedIndex = Localization.Cur;
        // A language change is persisted right away and every translatable control is relabelled.
        cbLang.SelectedIndexChanged += delegate
        {
            Localization.Cur = cbLang.SelectedIndex;
            cfg.lang = Localization.Codes[Localization.Cur];
            cfg.Save();
            ApplyLang();
        };
        Controls.Add(cbLang);

        lblServer = new Label { Text = "Server: ...", ForeColor = Color.Gray, Font = new Font("Segoe UI", 10f, FontStyle.Bold), AutoSize = true, BackColor = Color.Transparent, Location = new Point(810, 30) };
        Controls.Add(lblServer);

        lblNews = new Label { ForeColor = Color.FromArgb(224, 196, 128), Font = new Font("Segoe UI", 11f, FontStyle.Bold), AutoSize = true, BackColor = Color.Transparent, Location = new Point(30, 196) };
        Controls.Add(lblNews);
        txtNews = new TextBox { Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical, BackColor = Color.FromArgb(22, 18, 30), ForeColor = Color.Gainsboro, BorderStyle = BorderStyle.FixedSingle, Font = new Font("Segoe UI", 10f), Location = new Point(30, 222), Width = 560, Height = 290 };
        Controls.Add(txtNews);

        loginPanel = new Panel { Location = new Point(620, 196), Width = 310, Height = 250, BackColor = Color.FromArgb(22, 18, 30) };
        loginPanel.Paint += (s, e) =>
        {
            // The border is drawn one pixel inside the panel so the right and bottom edges stay
            // visible.
            using (var pen = new Pen(Color.FromArgb(60, 198, 158, 74)))
                e.Graphics.DrawRectangle(pen, 0, 0, loginPanel.Width - 1, loginPanel.Height - 1);
        };
        lblAuth = new Label { ForeColor = Color.FromArgb(224, 196, 128), Font = new Font("Segoe UI", 11f, FontStyle.Bold), AutoSize = true, Location = new Point(18, 14) };
        lblUser = new Label { ForeColor = Color.Silver, Font = new Font("Segoe UI", 9f), AutoSize = true, Location = new Point(18, 48) };
        lblPass = new Label { ForeColor = Color.Silver, Font = new Font("Segoe UI", 9f), AutoSize = true, Location = new Point(18, 100) };
        loginPanel.Controls.Add(lblAuth);
        loginPanel.Controls.Add(lblUser);
        loginPanel.Controls.Add(lblPass);
        txtUser = Field(18, 68);
        txtUser.Text = cfg.savedUser;
        loginPanel.Controls.Add(txtUser);
        txtPass = Field(18, 120);
        txtPass.UseSystemPasswordChar = true;
        loginPanel.Controls.Add(txtPass);
        chkRemember = new CheckBox { ForeColor = Color.Silver, Font = new Font("Segoe UI", 9f), AutoSize = true, Location = new Point(18, 152), Checked = cfg.remember };
        loginPanel.Controls.Add(chkRemember);
        btnLogin = new NeoButton { Font = new Font("Segoe UI", 12f, FontStyle.Bold), Location = new Point(18, 182), Width = 274, Height = 46 };
        btnLogin.Click += delegate { DoLogin(); };
        loginPanel.Controls.Add(btnLogin);
        Controls.Add(loginPanel);

        // Enter moves from the user field to the password field; Enter in the password field
        // submits.
        txtUser.KeyDown += (s, e) => { if (e.KeyCode == Keys.Return) txtPass.Focus(); };
        txtPass.KeyDown += (s, e) => { if (e.KeyCode == Keys.Return) DoLogin(); };

        // The welcome label and logout button share the login panel's area; ShowLogged and Logout
        // swap which set is visible.
        lblWelcome = new Label { Text = "", ForeColor = Color.FromArgb(120, 220, 150), Font = new Font("Segoe UI", 12f, FontStyle.Bold), AutoSize = true, BackColor = Color.Transparent, Location = new Point(620, 210), Visible = false };
        Controls.Add(lblWelcome);
        btnLogout = MakeSmall(620, 244, 130, 32, Color.FromArgb(60, 40, 40));
        btnLogout.Visible = false;
        btnLogout.Click += delegate { Logout(); };
        Controls.Add(btnLogout);

        // Play stays disabled until a login succeeds.
        btnPlay = new NeoButton { Font = new Font("Segoe UI", 20f, FontStyle.Bold), Location = new Point(620, 300), Width = 310, Height = 84, Enabled = false };
        btnPlay.Click += delegate { Play(); };
        Controls.Add(btnPlay);

        btnSite = MakeSmall(620, 400, 100, 34, Color.FromArgb(40, 34, 54));
        btnSite.Click += delegate { Open(cfg.websiteUrl); };
        btnReg = MakeSmall(726, 400, 100, 34, Color.FromArgb(40, 34, 54));
        btnReg.Click += delegate { Open(cfg.registerUrl); };
        btnSet = MakeSmall(832, 400, 98, 34, Color.FromArgb(40, 34, 54));
        btnSet.Click += delegate { OpenSettings(); };
        btnRepair = MakeSmall(620, 442, 155, 34, Color.FromArgb(58, 40, 40));
        // The button disables itself; with force set, every exit path of DoUpdate, including the
        // failure path, re-enables it.
        btnRepair.Click += delegate
        {
            btnRepair.Enabled = false;
            new Thread(() => DoUpdate(true)) { IsBackground = true }.Start();
        };
        Controls.Add(btnSite); Controls.Add(btnReg); Controls.Add(btnSet); Controls.Add(btnRepair);

        lblStatus = new Label { ForeColor = Color.Silver, Font = new Font("Segoe UI", 9f), AutoSize = true, BackColor = Color.Transparent, Location = new Point(30, 528) };
        bar = new ProgressBar { Location = new Point(30, 552), Width = 900, Height = 14, Style = ProgressBarStyle.Continuous };
        Controls.Add(lblStatus); Controls.Add(bar);

        ApplyLang();
        // Starting the worker on Shown rather than in the constructor means the handle exists, so
        // Ui does not drop the thread's results.
        Shown += delegate { new Thread(Startup) { IsBackground = true }.Start(); };
    }

    /// <summary>
    /// Rewrites all translatable text in the current language and can run at any time. Status text
    /// is reset only when logged out, and the news box gets the default text only while it is empty
    /// or still tagged "def", so downloaded news (tagged "loaded") survives a language change.
    /// </summary>
    void ApplyLang()
    {
        lblNews.Text = Localization.Translate("news");
        lblAuth.Text = Localization.Translate("auth");
        lblUser.Text = Localization.Translate("user");
        lblPass.Text = Localization.Translate("pass");
        chkRemember.Text = Localization.Translate("remember");
        btnLogin.Text = Localization.Translate("login");
        btnPlay.Text = Localization.Translate("play");
        btnSite.Text = Localization.Translate("website");
        btnReg.Text = Localization.Translate("register");
        btnSet.Text = Localization.Translate("settings");
        btnRepair.Text = Localization.Translate("repair");
        btnLogout.Text = Localization.Translate("changeacc");
        lblServer.Text = Localization.Translate("srv") + " " + (online ? "ONLINE" : "OFFLINE");
        if (loggedIn) lblWelcome.Text = Localization.Translate("welcome") + "\n" + account;
        if (!loggedIn) lblStatus.Text = Localization.Translate("ready");
        if (txtNews.Text.Length == 0 || txtNews.Tag as string == "def")
        {
            txtNews.Text = Localization.Translate("newsdef");
            txtNews.Tag = "def";
        }
    }

    /// <summary>
    /// Fills the client area with a diagonal gradient and draws a divider at y=182 under the
    /// header, behind all controls.
    /// </summary>
    protected override void OnPaintBackground(PaintEventArgs e)
    {
        Graphics g = e.Graphics;
        using (var brush = new LinearGradientBrush(ClientRectangle, Color.FromArgb(24, 16, 34), Color.FromArgb(10, 8, 14), 115f))
            g.FillRectangle(brush, ClientRectangle);
        using (var pen = new Pen(Color.FromArgb(70, 198, 158, 74), 2f))
            g.DrawLine(pen, 24, 182, Width - 24, 182);
    }

    TextBox Field(int x, int y)
    {
        return new TextBox { Location = new Point(x, y), Width = 274, BackColor = Color.FromArgb(32, 26, 42), ForeColor = Color.White, BorderStyle = BorderStyle.FixedSingle, Font = new Font("Segoe UI", 11f) };
    }

    Button MakeSmall(int x, int y, int w, int h, Color bg)
    {
        return new Button { Font = new Font("Segoe UI", 9f, FontStyle.Bold), ForeColor = Color.White, BackColor = bg, FlatStyle = FlatStyle.Flat, Location = new Point(x, y), Width = w, Height = h };
    }

    /// <summary>
    /// Runs on a background thread; each call blocks, so the update check starts only after the
    /// news fetch has finished or failed.
    /// </summary>
    void Startup()
    {
        CheckServer();
        LoadNews();
        DoUpdate(false);
    }

    void DoLogin()
    {
        // Field values are read here on the UI thread and passed to the worker. The name is
        // trimmed but the password is taken exactly as typed.
        string username = txtUser.Text.Trim();
        string password = txtPass.Text;
        if (username.Length == 0 || password.Length == 0)
        {
            Set(Localization.Translate("enterboth"), 0);
            return;
        }
        btnLogin.Enabled = false;
        Set(Localization.Translate("authing"), 0);
        new Thread(() => AttemptLogin(username, password)) { IsBackground = true }.Start();
    }

    /// <summary>
    /// Posts a hand-built JSON body and treats the reply as success when it contains "ok":1 with or
    /// without one space. err starts as the connection-error text and becomes the bad-login text
    /// for a non-success reply or an error body containing err_login; other exceptions show their
    /// own message. The outcome is always posted back through Ui.
    /// </summary>
    void AttemptLogin(string username, string password)
    {
        bool ok = false;
        string err = Localization.Translate("connerr");
        string user = username;
        try
        {
            // Sets TLS 1.2 for the whole process before the request.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            using (var wc = new WebClient())
            {
                wc.Headers[HttpRequestHeader.ContentType] = "application/json";
                wc.Encoding = Encoding.UTF8;
                string body = "{\"username\":\"" + Esc(username) + "\",\"password\":\"" + Esc(password) + "\"}";
                string resp = wc.UploadString(cfg.apiUrl + "?action=login", body);
                if (resp.Contains("\"ok\":1") || resp.Contains("\"ok\": 1"))
                {
                    ok = true;
                    string name = JsonStr(resp, "user");
                    // The server's user name replaces the typed one only when the reply has a
                    // non-empty value.
                    if (name.Length > 0) user = name;
                    token = JsonStr(resp, "token");
                }
                else err = Localization.Translate("badlogin");
            }
        }
        catch (WebException ex)
        {
            try
            {
                // When the failure has no response, reading it throws, the inner catch swallows
                // that, and the connection-error text stays.
                using (var reader = new StreamReader(ex.Response.GetResponseStream()))
                    if (reader.ReadToEnd().Contains("err_login")) err = Localization.Translate("badlogin");
            }
            catch { }
        }
        catch (Exception ex) { err = ex.Message; }
        Ui(() => ApplyLoginResult(ok, err, user, username));
    }

    void ApplyLoginResult(bool ok, string err, string user, string typedUser)
    {
        btnLogin.Enabled = true;
        if (ok)
        {
            account = user;
            loggedIn = true;
            // The typed name, not the server's name, is what gets remembered; unticking the box
            // clears any saved name.
            cfg.savedUser = chkRemember.Checked ? typedUser : "";
            cfg.remember = chkRemember.Checked;
            cfg.Save();
            ShowLogged();
            Set(Localization.Translate("authok"), 100);
        }
        else Set(err, 0);
    }

    void ShowLogged()
    {
        loginPanel.Visible = false;
        lblWelcome.Text = Localization.Translate("welcome") + "\n" + account;
        lblWelcome.Visible = true;
        btnLogout.Visible = true;
        btnPlay.Enabled = true;
    }

    /// <summary>
    /// Only local state changes: the login panel returns and the password is cleared. The token
    /// keeps its value until the next successful login overwrites it.
    /// </summary>
    void Logout()
    {
        loggedIn = false;
        account = "";
        btnPlay.Enabled = false;
        lblWelcome.Visible = false;
        btnLogout.Visible = false;
        loginPanel.Visible = true;
        txtPass.Text = "";
        txtUser.Focus();
    }

    /// <summary>
    /// Opens a TCP connection to the configured game server and waits up to two seconds; the server
    /// counts as online only if the connect finishes in time and the socket is connected. Any
    /// exception leaves it offline, and leaving the using closes the connection.
    /// </summary>
    void CheckServer()
    {
        online = false;
        try
        {
            using (var client = new TcpClient())
            {
                IAsyncResult ar = client.BeginConnect(cfg.serverIp, cfg.serverPort, null, null);
                online = ar.AsyncWaitHandle.WaitOne(TimeSpan.FromSeconds(2)) && client.Connected;
            }
        }
        catch { }
        Ui(() =>
        {
            lblServer.Text = Localization.Translate("srv") + " " + (online ? "ONLINE" : "OFFLINE");
            lblServer.ForeColor = online ? Color.FromArgb(120, 220, 150) : Color.IndianRed;
        });
    }

    void LoadNews()
    {
        string text;
        try
        {
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            using (var wc = new WebClient())
            {
                wc.Encoding = Encoding.UTF8;
                text = wc.DownloadString(cfg.newsUrl);
            }
        }
        catch { text = null; }
        Ui(() => ApplyNews(text));
    }

    void ApplyNews(string text)
    {
        if (text != null)
        {
            // A multiline TextBox only breaks lines on CRLF, so bare LF is converted.
            txtNews.Text = text.Replace("\n", "\r\n");
            txtNews.Tag = "loaded";
        }
    }

    /// <summary>
    /// Holds the manifest version written after a pass that found nothing left to fetch or finished
    /// all downloads.
    /// </summary>
    string VerFile { get { return Path.Combine(LauncherConfig.Dir, "version.local"); } }

    /// <summary>
    /// Downloads the manifest, skips the work when the stored version matches (unless forced),
    /// hashes each listed file, and downloads only missing or mismatched ones. Any exception while
    /// fetching the manifest, hashing or downloading goes to the catch, reports the update as
    /// skipped and leaves the version file unwritten, so the next run checks again.
    /// </summary>
    void DoUpdate(bool force)
    {
        try
        {
            if (string.IsNullOrEmpty(cfg.manifestUrl))
            {
                Ui(() =>
                {
                    // The ready text is set only when logged out, so it doesn't replace the login
                    // message.
                    if (!loggedIn) Set(Localization.Translate("ready"), 100);
                    btnRepair.Enabled = true;
                });
                return;
            }
            Ui(() => Set(force ? Localization.Translate("repairing") : Localization.Translate("checkupd"), 0));

            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            string manifest;
            using (var wc = new WebClient())
            {
                wc.Encoding = Encoding.UTF8;
                manifest = wc.DownloadString(cfg.manifestUrl);
            }
            string version = JsonStr(manifest, "version");
            string baseUrl = JsonStr(manifest, "baseUrl");
            List<string[]> files = JsonFiles(manifest);

            // Repair ignores the version file and always hashes every listed file.
            if (!force && File.Exists(VerFile) && File.ReadAllText(VerFile).Trim() == version)
            {
                Ui(() => Set(Localization.Translate("latest"), 100));
                return;
            }

            var todo = new List<string[]>();
            foreach (string[] file in files)
            {
                string rel = file[0];
                string hash = file[1];
                string local = LocalPath(rel);
                // Entries that resolve outside the launcher folder are left out.
                if (local == null) continue;
                // Sha256 returns lowercase hex, so the comparison ignores case to accept uppercase
                // hashes in the manifest.
                if (!File.Exists(local) || !Sha256(local).Equals(hash, StringComparison.OrdinalIgnoreCase))
                    todo.Add(new string[] { rel, hash });
            }

            if (todo.Count == 0)
            {
                try { File.WriteAllText(VerFile, version); } catch { }
                Ui(() =>
                {
                    Set(force ? Localization.Translate("repdone") : Localization.Translate("latest"), 100);
                    btnRepair.Enabled = true;
                });
                return;
            }

            int completedCount = 0;
            foreach (string[] file in todo)
            {
                // Counting before the progress value means the first of four files shows 1/4 and
                // 25 while it downloads, and the last shows 100. current is a per-iteration copy
                // because the lambda runs later on the UI thread.
                completedCount++;
                string rel = file[0];
                int prog = (int)(100.0 * completedCount / todo.Count);
                int current = completedCount;
                Ui(() => Set(Localization.Translate("downloading") + " " + rel + " (" + current + "/" + todo.Count + ")", prog));
                string local = LocalPath(rel);
                if (local == null) continue;
                Directory.CreateDirectory(Path.GetDirectoryName(local));
                // The URL is baseUrl with trailing slashes removed plus the relative path as
                // listed; DownloadFile overwrites the local file.
                using (var wc = new WebClient())
                    wc.DownloadFile(baseUrl.TrimEnd('/') + "/" + rel, local);
            }
            try { File.WriteAllText(VerFile, version); } catch { }
            Ui(() =>
            {
                Set(force ? Localization.Translate("repdone") : Localization.Translate("updone"), 100);
                btnRepair.Enabled = true;
            });
        }
        catch
        {
            Ui(() =>
            {
                Set(Localization.Translate("updskip"), 100);
                btnRepair.Enabled = true;
            });
        }
    }

    /// <summary>
    /// The client path comes from the config, resolved against the launcher folder when relative,
    /// or when empty from the first matching file found by a recursive search. Arguments are
    /// launchArgs, the login argument with {user} and {token} filled in, a resolution when both
    /// sides are positive, then a window mode flag. For example, "-x", 1920x1080 and windowed give
    /// "-x -ResX=1920 -ResY=1080 -windowed".
    /// </summary>
    void Play()
    {
        if (!loggedIn)
        {
            Set(Localization.Translate("loginfirst"), 0);
            return;
        }
        string exe = cfg.clientExe;
        if (string.IsNullOrEmpty(exe))
        {
            string[] found = Directory.GetFiles(LauncherConfig.Dir, "MULegend.exe", SearchOption.AllDirectories);
            if (found.Length > 0) exe = found[0];
        }
        else if (!Path.IsPathRooted(exe)) exe = Path.Combine(LauncherConfig.Dir, exe);

        if (string.IsNullOrEmpty(exe) || !File.Exists(exe))
        {
            MessageBox.Show(Localization.Translate("noexe"));
            return;
        }
        string args = cfg.launchArgs;
        if (!string.IsNullOrEmpty(cfg.loginArg)) args = args + " " + cfg.loginArg.Replace("{user}", account).Replace("{token}", token);
        if (cfg.resWidth > 0 && cfg.resHeight > 0) args = args + " -ResX=" + cfg.resWidth + " -ResY=" + cfg.resHeight;
        args += cfg.windowed ? " -windowed" : " -fullscreen";
        try
        {
            // The runas verb with shell execute asks Windows to elevate the client; if the request
            // is refused, Process.Start throws and the launcher stays open with a message.
            var psi = new ProcessStartInfo(exe, args) { UseShellExecute = true, Verb = "runas", WorkingDirectory = Path.GetDirectoryName(exe) };
            Process.Start(psi);
            Application.Exit();
        }
        catch (Exception ex) { MessageBox.Show("Client error: " + ex.Message); }
    }

    /// <summary>
    /// Hands the URL to the shell; an empty URL is ignored and failures are silent.
    /// </summary>
    void Open(string url)
    {
        try { if (!string.IsNullOrEmpty(url)) Process.Start(url); }
        catch { }
    }

    void OpenSettings()
    {
        // The dialog is given cfg, and the config is written to disk only when it returns OK.
        using (var dlg = new SettingsForm(cfg))
            if (dlg.ShowDialog(this) == DialogResult.OK) cfg.Save();
    }

    /// <summary>
    /// BeginInvoke queues the action and returns at once; before the handle exists the action is
    /// dropped.
    /// </summary>
    void Ui(Action a)
    {
        if (IsHandleCreated) BeginInvoke(a);
    }

    /// <summary>
    /// Must run on the UI thread. Progress is clamped, so 120 shows as 100 and -5 as 0.
    /// </summary>
    void Set(string s, int p)
    {
        lblStatus.Text = s;
        bar.Value = Math.Max(0, Math.Min(100, p));
    }

    /// <summary>
    /// Backslashes are doubled first so the ones added before quotes are not doubled again: a"b
    /// becomes a\"b.
    /// </summary>
    static string Esc(string s) { return s.Replace("\\", "\\\\").Replace("\"", "\\\""); }

    /// <summary>
    /// Resolves a manifest path against the launcher folder, or the current folder when Dir is
    /// empty, collapsing any "..". It returns null unless the result lies under that folder. With
    /// base C:\G, "data/a.bin" gives C:\G\data\a.bin and "../x" gives null. The trailing separator
    /// stops C:\G2\x from matching C:\G.
    /// </summary>
    static string LocalPath(string rel)
    {
        string baseDir = Path.GetFullPath(string.IsNullOrEmpty(LauncherConfig.Dir) ? "." : LauncherConfig.Dir);
        string full = Path.GetFullPath(Path.Combine(baseDir, rel.Replace('/', Path.DirectorySeparatorChar)));
        string prefix = baseDir.EndsWith(Path.DirectorySeparatorChar.ToString()) ? baseDir : baseDir + Path.DirectorySeparatorChar;
        return full.StartsWith(prefix, StringComparison.OrdinalIgnoreCase) ? full : null;
    }

    [System.Runtime.InteropServices.DllImport("user32.dll")]
    static extern bool DestroyIcon(IntPtr hIcon);

    /// <summary>
    /// Streams the file through SHA-256 and returns 64 lowercase hex characters.
    /// </summary>
    static string Sha256(string path)
    {
        using (SHA256 sha = SHA256.Create())
        using (FileStream fs = File.OpenRead(path))
        {
            byte[] hash = sha.ComputeHash(fs);
            var sb = new StringBuilder();
            foreach (byte b in hash) sb.Append(b.ToString("x2"));
            return sb.ToString();
        }
    }

    /// <summary>
    /// Finds the first occurrence of the quoted key anywhere in the text, skips the colon, spaces
    /// and an opening quote, then reads up to a quote, comma or closing brace. {"version": "1.2"}
    /// gives 1.2, "ok": 1 gives 1, and a missing key gives an empty string.
    /// </summary>
    static string JsonStr(string json, string key)
    {
        int start = json.IndexOf("\"" + key + "\"");
        if (start < 0) return "";
        start = json.IndexOf(':', start) + 1;
        while (start < json.Length && (json[start] == ' ' || json[start] == '"')) start++;
        int end = start;
        while (end < json.Length && json[end] != '"' && json[end] != ',' && json[end] != '}') end++;
        return json.Substring(start, end - start).Trim();
    }

    /// <summary>
    /// Reads each {...} object between the [ after "files" and the first ] after the key, taking
    /// path and sha256 from it. An entry without a path is dropped.
    /// "files":[{"path":"a.dat","sha256":"ab"}] yields one pair, a.dat and ab.
    /// </summary>
    static List<string[]> JsonFiles(string json)
    {
        var result = new List<string[]>();
        int filesIdx = json.IndexOf("\"files\"");
        if (filesIdx < 0) return result;
        int listEnd = json.IndexOf(']', filesIdx);
        if (listEnd < 0) listEnd = json.Length;
        int pos = json.IndexOf('[', filesIdx);
        if (pos < 0) return result;
        while (true)
        {
            int open = json.IndexOf('{', pos);
            // Objects that start after the closing bracket belong to later parts of the manifest
            // and end the scan.
            if (open < 0 || open > listEnd) break;
            int close = json.IndexOf('}', open);
            if (close < 0) break;
            string entry = json.Substring(open, close - open + 1);
            string path = JsonStr(entry, "path");
            string hash = JsonStr(entry, "sha256");
            if (path.Length > 0) result.Add(new string[] { path, hash });
            pos = close + 1;
        }
        return result;
    }
}
