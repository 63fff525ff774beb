/*
 * Paints the whole button itself, without calling the base painting: a top-to-bottom gradient from
 * gold to purple, a 2-pixel border and centred text. Each of these switches to muted colours when
 * the button is disabled.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

// The launcher's large button: gold on dark purple, in the main window's palette; dimmed when disabled.
internal class NeoButton : Button
{
    protected override void OnPaint(PaintEventArgs e)
    {
        Graphics g = e.Graphics;
        // One pixel comes off each size so the border's right and bottom edges stay inside the
        // control.
        var rect = new Rectangle(0, 0, Width - 1, Height - 1);
        using (var brush = new LinearGradientBrush(rect, Enabled ? Color.FromArgb(198, 158, 74) : Color.FromArgb(92, 80, 70), Enabled ? Color.FromArgb(60, 36, 84) : Color.FromArgb(40, 32, 50), 90f))
            g.FillRectangle(brush, rect);
        using (var pen = new Pen(Enabled ? Color.FromArgb(224, 196, 128) : Color.FromArgb(90, 80, 70), 2f))
            g.DrawRectangle(pen, rect);
        TextRenderer.DrawText(g, Text, Font, rect, Enabled ? Color.White : Color.Gray, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
    }
}
