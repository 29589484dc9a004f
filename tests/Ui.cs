using System;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

// The forms share Mono's one X connection, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Drives the controls as the window system does: Mono's X11 driver records the button state,
/// then the control's WndProc gets the message, so a press gives the focus and sets Capture
/// before OnMouseDown runs, and a release frees Capture after OnMouseUp.
/// </summary>
static class Ui
{
    public static void Mouse(Control control, string what, int x, int y)
    {
        if (what != "Move")
            typeof(Control).Assembly.GetType("System.Windows.Forms.XplatUIX11").GetField("MouseState", BindingFlags.NonPublic | BindingFlags.Static)
                .SetValue(null, what == "Down" ? MouseButtons.Left : MouseButtons.None);
        int msg = what == "Down" ? 0x201 : what == "Up" ? 0x202 : 0x200;   // WM_LBUTTONDOWN, WM_LBUTTONUP, WM_MOUSEMOVE
        Message m = Message.Create(control.Handle, msg, (IntPtr)(what == "Up" ? 0 : 1), (IntPtr)((y << 16) | (x & 0xffff)));
        typeof(Control).GetMethod("WndProc", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, new object[] { m });
    }

    public static void Drag(Control control, int x0, int y0, int x1, int y1)
    {
        Mouse(control, "Down", x0, y0);
        Mouse(control, "Move", (x0 + x1) / 2, (y0 + y1) / 2);
        Mouse(control, "Move", x1, y1);
        Mouse(control, "Up", x1, y1);
    }

    public static void Click(Control control, int x, int y)
    {
        Drag(control, x, y, x, y);
    }

    /// <summary>
    /// Clicks the middle of a toolbar item, so the ToolStrip raises ItemClicked for it.
    /// </summary>
    public static void Click(ToolStripItem item)
    {
        Click(item.Owner, item.Bounds.X + item.Bounds.Width / 2, item.Bounds.Y + item.Bounds.Height / 2);
    }

    /// <summary>
    /// Holds the Control key down in Mono's keyboard state, which Control.ModifierKeys reads.
    /// </summary>
    public static void Ctrl(bool down)
    {
        object keyboard = typeof(Control).Assembly.GetType("System.Windows.Forms.XplatUIX11")
            .GetField("Keyboard", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        byte[] state = (byte[])keyboard.GetType().GetField("key_state_table", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(keyboard);
        state[(int)Keys.ControlKey] = (byte)(down ? 0x80 : 0);
    }

    public static void Pump(int milliseconds)
    {
        DateTime end = DateTime.Now.AddMilliseconds(milliseconds);
        do
        {
            Application.DoEvents();
            Thread.Sleep(10);
        } while (DateTime.Now < end);
    }

    /// <summary>
    /// A w x h image of one colour with a square of another at (x, y).
    /// </summary>
    public static Bitmap Image(int w, int h, Color color, Color square = default(Color), int x = 0, int y = 0, int side = 0)
    {
        Bitmap bmp = new Bitmap(w, h);
        using (Graphics g = Graphics.FromImage(bmp))
        {
            g.Clear(color);
            if (side > 0)
                g.FillRectangle(new SolidBrush(square), x, y, side, side);
        }
        return bmp;
    }

    public static Bitmap Render(Control control)
    {
        Bitmap bmp = new Bitmap(control.Width, control.Height);
        control.DrawToBitmap(bmp, new Rectangle(Point.Empty, control.Size));
        return bmp;
    }

    public static void At(Image image, int x, int y, Color expected)
    {
        Assert.Equal(expected.ToArgb(), ((Bitmap)image).GetPixel(x, y).ToArgb());
    }

    public static ToolStripItem Item(Form form, string text)
    {
        return form.MainMenuStrip.Items.Cast<ToolStripMenuItem>().SelectMany(m => m.DropDownItems.Cast<ToolStripItem>()).First(i => i.Text == text);
    }

    public static ToolStrip ToolBar(Form form)
    {
        return form.Controls.OfType<ToolStrip>().First(t => !(t is MenuStrip));
    }
}
