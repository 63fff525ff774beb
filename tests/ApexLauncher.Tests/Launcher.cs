using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Opens the main window as Main does, on settings saved in a fresh folder, and reaches its private members.
static class Launcher
{
    public static ApexLauncher Open(Action<LauncherConfig> setup = null)
    {
        LauncherConfig.Dir = Path.Combine(Path.GetTempPath(), "apex-" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
        Directory.CreateDirectory(LauncherConfig.Dir);
        var cfg = new LauncherConfig();
        if (setup != null) setup(cfg);
        cfg.Save();
        var form = (ApexLauncher)Activator.CreateInstance(typeof(ApexLauncher), true);
        Assert.NotEqual(IntPtr.Zero, form.Handle);
        return form;
    }

    public static T Get<T>(object o, string name)
    {
        return (T)o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
    }

    public static string Text(object o, string name) { return Get<Control>(o, name).Text; }

    // Runs a private method on the calling thread, then lets the window apply what it queued with BeginInvoke.
    public static void Call(object o, string name, params object[] args)
    {
        o.GetType().GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(o, args);
        Pump(() => true);
    }

    public static void Pump(Func<bool> done)
    {
        DateTime end = DateTime.Now.AddSeconds(15);
        do { Application.DoEvents(); Thread.Sleep(20); } while (!done() && DateTime.Now < end);
        Application.DoEvents();
    }
}
