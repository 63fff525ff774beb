/*
 * Loads a LauncherConfig's values into the dialog's controls and writes them back to that same
 * object when Save is clicked. ResIndex maps the stored width to a list entry on the way in, and
 * Apply maps the entry back on the way out, so both must follow the item order in cbRes. Cancel
 * leaves the config untouched. Clear cache acts on whatever folder the text box holds, whether or
 * not it has been saved.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Drawing;

// settings dialog: resolution, client path, cache folder, windowed.
internal class SettingsForm : Form
{
    /// <summary>
    /// The caller's config object, so changes made by Apply are visible to the caller without
    /// returning anything.
    /// </summary>
    private LauncherConfig c;
    private TextBox tExe, tCache;
    private ComboBox cbRes;
    private CheckBox chkWin;

    public SettingsForm(LauncherConfig cfg)
    {
        c = cfg;
        Text = "Settings - MU Legend: Eternal";
        Width = 480;
        Height = 300;
        FormBorderStyle = FormBorderStyle.FixedDialog;
        MaximizeBox = false;
        MinimizeBox = false;
        StartPosition = FormStartPosition.CenterParent;
        BackColor = Color.FromArgb(24, 18, 32);
        Font = new Font("Segoe UI", 9);
        ForeColor = Color.Gainsboro;

        Add("Resolution:", 20, 20);
        cbRes = new ComboBox();
        cbRes.Location = new Point(150, 18);
        cbRes.Width = 200;
        cbRes.DropDownStyle = ComboBoxStyle.DropDownList;
        cbRes.Items.AddRange(new object[] { "Auto (default)", "1280 x 720", "1600 x 900", "1920 x 1080", "2560 x 1440" });
        // A stored width not in the list, such as 1366, falls back to Auto.
        cbRes.SelectedIndex = ResIndex(cfg.resWidth);
        Controls.Add(cbRes);

        chkWin = new CheckBox();
        chkWin.Text = "Windowed";
        chkWin.Location = new Point(150, 55);
        chkWin.Checked = cfg.windowed;
        chkWin.Width = 220;
        chkWin.ForeColor = Color.Gainsboro;
        Controls.Add(chkWin);

        Add("Client path:", 20, 95);
        tExe = new TextBox();
        tExe.Location = new Point(150, 93);
        tExe.Width = 200;
        tExe.Text = cfg.clientExe;
        Button bb = new Button();
        bb.Text = "...";
        bb.Location = new Point(355, 92);
        bb.Width = 30;
        bb.Height = 24;
        bb.Click += delegate(object s, EventArgs e) {
            using (OpenFileDialog dlg = new OpenFileDialog()) {
                dlg.Filter = "MULegend.exe|MULegend.exe|All|*.*";
                if (dlg.ShowDialog() == DialogResult.OK) tExe.Text = dlg.FileName;
            }
        };
        Controls.Add(tExe);
        Controls.Add(bb);

        Add("Cache (optional):", 20, 135);
        tCache = new TextBox();
        tCache.Location = new Point(150, 133);
        tCache.Width = 200;
        tCache.Text = cfg.cachePath;
        Button bc = new Button();
        bc.Text = "Clear cache";
        bc.Location = new Point(355, 132);
        bc.Width = 100;
        bc.Height = 24;
        bc.Click += delegate(object s, EventArgs e) { ClearCache(); };
        Controls.Add(tCache);
        Controls.Add(bc);

        Button save = new Button();
        save.Text = "Save";
        // The OK result lets the caller tell Save from Cancel, while the Click handler below
        // copies the control values into the config.
        save.DialogResult = DialogResult.OK;
        save.Location = new Point(150, 200);
        save.Width = 100;
        save.Height = 34;
        save.BackColor = Color.FromArgb(198, 158, 74);
        save.ForeColor = Color.Black;
        save.FlatStyle = FlatStyle.Flat;
        save.Click += delegate(object s, EventArgs e) { Apply(); };
        Button cancel = new Button();
        cancel.Text = "Cancel";
        cancel.DialogResult = DialogResult.Cancel;
        cancel.Location = new Point(270, 200);
        cancel.Width = 100;
        cancel.Height = 34;
        cancel.BackColor = Color.FromArgb(50, 42, 60);
        cancel.ForeColor = Color.White;
        cancel.FlatStyle = FlatStyle.Flat;
        Controls.Add(save);
        Controls.Add(cancel);
        // Pressing Enter triggers Save, so it also applies the settings.
        AcceptButton = save;
    }

    private void Add(string t, int x, int y)
    {
        Label lbl = new Label();
        lbl.Text = t;
        // Callers pass a y 2 pixels above their control's, so 20 places the label at 22 beside a
        // box at 18.
        lbl.Location = new Point(x, y + 2);
        lbl.AutoSize = true;
        lbl.ForeColor = Color.Gainsboro;
        Controls.Add(lbl);
    }

    /// <summary>
    /// Matches on width only, so 1920 gives index 3 whatever the stored height is.
    /// </summary>
    private int ResIndex(int w)
    {
        if (w == 1280) return 1;
        if (w == 1600) return 2;
        if (w == 1920) return 3;
        if (w == 2560) return 4;
        return 0;
    }

    private void Apply()
    {
        // Each index sets both width and height. Auto or no selection stores 0 for both.
        switch (cbRes.SelectedIndex) {
            case 1: c.resWidth = 1280; c.resHeight = 720; break;
            case 2: c.resWidth = 1600; c.resHeight = 900; break;
            case 3: c.resWidth = 1920; c.resHeight = 1080; break;
            case 4: c.resWidth = 2560; c.resHeight = 1440; break;
            default: c.resWidth = 0; c.resHeight = 0; break;
        }
        c.windowed = chkWin.Checked;
        // Trimming drops stray spaces around a path, and an empty box stores an empty string.
        c.clientExe = tExe.Text.Trim();
        c.cachePath = tCache.Text.Trim();
    }

    private void ClearCache()
    {
        string path = tCache.Text.Trim();
        if (string.IsNullOrEmpty(path) || !Directory.Exists(path)) {
            MessageBox.Show("Set a valid cache folder first.");
            return;
        }
        try {
            // Deletes every file in the folder and its subfolders but keeps the folders. An
            // exception on one file ends the loop, so files already deleted stay gone and the rest
            // remain.
            foreach (string f in Directory.GetFiles(path, "*", SearchOption.AllDirectories))
                File.Delete(f);
            MessageBox.Show("Cache cleared.");
        } catch (Exception ex) {
            // Catches errors from both listing and deleting, such as a file in use.
            MessageBox.Show("Cannot delete: " + ex.Message);
        }
    }
}
