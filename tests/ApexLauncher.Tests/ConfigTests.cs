/*
 * Tests that settings round-trip through launcher.cfg, that every key the launcher uses is
 * translated in each language, that a picked language survives a new window, and that the settings
 * dialog's Save keeps its values while Cancel drops them. Launcher.Open points LauncherConfig.Dir
 * at a fresh temp folder, so each window works on its own file.
 */
using System.IO;
using System.Windows.Forms;
using Xunit;

public class ConfigTests
{
    [Fact]
    public void SettingsSurviveSaveAndLoadThroughTheFile()
    {
        // Open saves this config to the new folder before building the window, so the file exists
        // once the window is disposed.
        Launcher.Open(c => { c.lang = "es"; c.serverPort = 44405; c.windowed = true; c.launchArgs = "-a -b"; }).Dispose();
        // The saved file already holds resWidth=0, so the appended resWidth=wide fails to parse
        // and leaves 0, and unknown=1 matches no field.
        File.AppendAllText(Path.Combine(LauncherConfig.Dir, "launcher.cfg"), "resWidth=wide\nunknown=1\n");
        LauncherConfig cfg = LauncherConfig.Load();
        Assert.Equal("es", cfg.lang);
        Assert.Equal(44405, cfg.serverPort);
        Assert.True(cfg.windowed);
        Assert.Equal("-a -b", cfg.launchArgs);
        Assert.Equal(0, cfg.resWidth);
    }

    [Fact]
    public void EveryKeyTheLauncherAsksForTranslatesInEveryLanguage()
    {
        string[] keys = { "news", "auth", "user", "pass", "remember", "login", "play", "website", "register", "settings", "repair", "changeacc", "srv", "welcome", "ready", "newsdef", "enterboth", "authing", "connerr", "badlogin", "authok", "repairing", "checkupd", "latest", "repdone", "downloading", "updone", "updskip", "loginfirst", "noexe" };
        try
        {
            // Cur is a shared static, so the finally block puts it back to English even when an
            // assertion fails. NotEqual works because Translate returns the key itself when a text
            // is missing.
            for (Localization.Cur = 0; Localization.Cur < Localization.Codes.Length; Localization.Cur++)
                foreach (string key in keys)
                    Assert.NotEqual(key, Localization.Translate(key));
        }
        finally { Localization.Cur = 0; }
    }

    [Fact]
    public void PickedLanguageChangesTextsAndIsStillPickedAfterRestart()
    {
        using (ApexLauncher form = Launcher.Open(c => c.lang = "en"))
        {
            Assert.Equal("PLAY", Launcher.Text(form, "btnPlay"));
            Launcher.Get<ComboBox>(form, "cbLang").SelectedIndex = 1;
            Assert.Equal("JUGAR", Launcher.Text(form, "btnPlay"));
            // Picking index 1 must save lang at once, not only on exit.
            Assert.Equal("es", LauncherConfig.Load().lang);
        }
        // A second window built over the same Dir stands in for a restart.
        using (var form = (ApexLauncher)System.Activator.CreateInstance(typeof(ApexLauncher), true))
        {
            Assert.Equal(1, Launcher.Get<ComboBox>(form, "cbLang").SelectedIndex);
            Assert.Equal("JUGAR", Launcher.Text(form, "btnPlay"));
        }
        // Cur is shared across tests, so it is reset to English.
        Localization.Cur = 0;
    }

    [Fact]
    public void SettingsDialogSaveWritesTheConfigAndCancelKeepsIt()
    {
        var cfg = new LauncherConfig { clientExe = "old.exe" };
        // Save runs first and Cancel second on the same cfg, so the final values show that Cancel
        // did not overwrite what Save stored.
        foreach (string button in new[] { "Save", "Cancel" })
            using (var dlg = new SettingsForm(cfg))
            {
                dlg.Show();
                Launcher.Get<ComboBox>(dlg, "cbRes").SelectedIndex = button == "Save" ? 3 : 1;
                Launcher.Get<CheckBox>(dlg, "chkWin").Checked = button == "Save";
                Launcher.Get<TextBox>(dlg, "tExe").Text = " " + button + "/game.exe ";
                Launcher.Get<TextBox>(dlg, "tCache").Text = button + "/cache";
                foreach (Control control in dlg.Controls)
                    if (control.Text == button) ((Button)control).PerformClick();
            }
        // The test expects Save's picks: index 3 gives 1920x1080, and the exe path is trimmed of
        // the spaces typed around it.
        Assert.Equal(1920, cfg.resWidth);
        Assert.Equal(1080, cfg.resHeight);
        Assert.True(cfg.windowed);
        Assert.Equal("Save/game.exe", cfg.clientExe);
        Assert.Equal("Save/cache", cfg.cachePath);
    }
}
