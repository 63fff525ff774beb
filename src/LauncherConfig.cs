/*
 * Keeps the launcher's settings in launcher.cfg by reflection. Load matches each line's key to a
 * public instance field of the same name and converts the text to that field's type. Save writes
 * every public instance field back as name=value. Dir is static and writable, so changing it moves
 * both calls to another folder.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text;

// The launcher's settings: launcher.cfg beside the exe, one key=value a line; a missing key keeps its default.
internal class LauncherConfig
{
    public static string Dir = AppDomain.CurrentDomain.BaseDirectory;

    public string lang, savedUser, websiteUrl, registerUrl, apiUrl, serverIp, newsUrl, manifestUrl, clientExe, launchArgs, loginArg, cachePath;
    public int serverPort, resWidth, resHeight;
    public bool remember, windowed;

    static string FilePath { get { return Path.Combine(Dir, "launcher.cfg"); } }

    public static LauncherConfig Load()
    {
        var cfg = new LauncherConfig();
        if (!File.Exists(FilePath)) return cfg;
        foreach (string line in File.ReadAllLines(FilePath))
        {
            int eq = line.IndexOf('=');
            // A line with no '=', or with '=' first, gets no field and is skipped, as is a key
            // that names no field.
            FieldInfo field = eq > 0 ? typeof(LauncherConfig).GetField(line.Substring(0, eq).Trim(), BindingFlags.Public | BindingFlags.Instance) : null;
            if (field == null) continue;
            // A value that does not parse, such as resWidth=wide, leaves the field as it was.
            try { field.SetValue(cfg, Convert.ChangeType(line.Substring(eq + 1).Trim(), field.FieldType)); }
            catch (FormatException) { }
        }
        return cfg;
    }

    public void Save()
    {
        var sb = new StringBuilder();
        foreach (FieldInfo field in typeof(LauncherConfig).GetFields(BindingFlags.Public | BindingFlags.Instance))
            sb.Append(field.Name).Append('=').Append(field.GetValue(this)).AppendLine();
        File.WriteAllText(FilePath, sb.ToString());
    }
}
