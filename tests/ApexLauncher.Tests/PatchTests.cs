using System;
using System.IO;
using System.Security.Cryptography;
using Xunit;

// DoUpdate as Startup (check) and Repair run it, against a file:// manifest and patch files.
public class PatchTests
{
    /// <summary>
    /// Uppercase hex SHA-256 of the UTF-8 text, without dashes.
    /// </summary>
    static string Sha256(string text)
    {
        using (SHA256 sha = SHA256.Create())
            return BitConverter.ToString(sha.ComputeHash(System.Text.Encoding.UTF8.GetBytes(text))).Replace("-", "");
    }

    // Serves new.txt, sub/changed.txt, same.txt and ../escape.txt in version 2 from a folder beside the launcher's.
    static ApexLauncher OpenWithManifest()
    {
        string www = Path.Combine(Path.GetTempPath(), "apex-www-" + Guid.NewGuid().ToString("N"));
        string files = Path.Combine(www, "files");
        Directory.CreateDirectory(Path.Combine(files, "sub"));
        // ../escape.txt is written next to files, inside www, and the manifest lists it to check
        // that nothing lands outside the launcher's folder.
        string[] names = { "new.txt", "sub/changed.txt", "same.txt", "../escape.txt" };
        string list = "";
        foreach (string name in names)
        {
            File.WriteAllText(Path.Combine(files, name), "served " + name);
            // Each hash is of the exact content served, so a local file with that content matches
            // its entry.
            list += (list.Length > 0 ? ", " : "") + "{ \"path\": \"" + name + "\", \"sha256\": \"" + Sha256("served " + name) + "\" }";
        }
        File.WriteAllText(Path.Combine(www, "manifest.json"), "{ \"version\": \"2\", \"baseUrl\": \"" + new Uri(files).AbsoluteUri + "\", \"files\": [ " + list + " ] }");
        // The local files are written only after Open, because Open chooses the fresh Dir.
        ApexLauncher form = Launcher.Open(c => c.manifestUrl = new Uri(Path.Combine(www, "manifest.json")).AbsoluteUri);
        Directory.CreateDirectory(Path.Combine(LauncherConfig.Dir, "sub"));
        // changed.txt differs from the served content, so it must be downloaded.
        File.WriteAllText(Path.Combine(LauncherConfig.Dir, "sub", "changed.txt"), "old");
        File.WriteAllText(Path.Combine(LauncherConfig.Dir, "same.txt"), "served same.txt");
        // same.txt already matches and is given an old timestamp, so an unchanged write time later
        // shows it was not rewritten.
        File.SetLastWriteTime(Path.Combine(LauncherConfig.Dir, "same.txt"), new DateTime(2001, 1, 1));
        return form;
    }

    static string Local(string rel) { return File.ReadAllText(Path.Combine(LauncherConfig.Dir, rel)); }

    [Fact]
    public void NewVersionDownloadsMissingAndChangedFilesOnlyAndTheSameVersionNothing()
    {
        using (ApexLauncher form = OpenWithManifest())
        {
            // false is the normal update check; true, used below, is repair. Call pumps events so
            // the queued status text is applied before the assertion.
            Launcher.Call(form, "DoUpdate", false);
            Assert.Equal(Localization.Translate("updone"), Launcher.Text(form, "lblStatus"));
            Assert.Equal("served new.txt", Local("new.txt"));
            Assert.Equal("served sub/changed.txt", Local("sub/changed.txt"));
            Assert.Equal(new DateTime(2001, 1, 1), File.GetLastWriteTime(Path.Combine(LauncherConfig.Dir, "same.txt")));
            Assert.False(File.Exists(Path.Combine(LauncherConfig.Dir, "..", "escape.txt")));
            // version.local records the manifest's version once the update finishes.
            Assert.Equal("2", Local("version.local"));

            // With version 2 already recorded, a second check reports latest and leaves the
            // deleted new.txt missing.
            File.Delete(Path.Combine(LauncherConfig.Dir, "new.txt"));
            Launcher.Call(form, "DoUpdate", false);
            Assert.Equal(Localization.Translate("latest"), Launcher.Text(form, "lblStatus"));
            Assert.False(File.Exists(Path.Combine(LauncherConfig.Dir, "new.txt")));
        }
    }

    [Fact]
    public void RepairRestoresAChangedFileWhenTheVersionMatches()
    {
        using (ApexLauncher form = OpenWithManifest())
        {
            // Marking the local version as 2 makes only repair mode able to restore changed.txt.
            File.WriteAllText(Path.Combine(LauncherConfig.Dir, "version.local"), "2");
            Launcher.Call(form, "DoUpdate", true);
            Assert.Equal(Localization.Translate("repdone"), Launcher.Text(form, "lblStatus"));
            Assert.Equal("served sub/changed.txt", Local("sub/changed.txt"));
        }
    }

    [Fact]
    public void UnreachableManifestShowsUpdateSkipped()
    {
        // Nothing listens on loopback port 1, so fetching the manifest fails.
        using (ApexLauncher form = Launcher.Open(c => c.manifestUrl = "http://127.0.0.1:1/manifest.json"))
        {
            Launcher.Call(form, "DoUpdate", false);
            Assert.Equal(Localization.Translate("updskip"), Launcher.Text(form, "lblStatus"));
        }
    }
}
