// The host's part for PreviewControls: opens one form or control of the library on image files.
// Usage: Example.exe viewer FILE | composer FILE... | box FILE [ZOOM] | previews FILE... | chooser
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using PreviewControls;

static class Program
{
    [STAThread]
    static int Main(string[] args)
    {
        // With no arguments the mode is empty, so the default branch prints the usage and returns
        // exit code 2 before any form runs.
        string mode = args.Length > 0 ? args[0] : "";
        // The box, previews and chooser modes put their content on this plain form; viewer and
        // composer replace it with the library's own form.
        Form form = new Form();
        switch (mode)
        {
            case "viewer":
                form = new ImageViewer(Image.FromFile(args[1]));
                break;
            case "composer":
                List<Image> images = new List<Image>();
                for (int i = 1; i < args.Length; i++)
                    images.Add(Image.FromFile(args[i]));
                form = new ImageComposer(images);
                break;
            case "box":
                ImageBox box = new ImageBox(Image.FromFile(args[1]));
                form.Controls.Add(box);
                // A third argument fixes the zoom, and the form scrolls so that a box larger than
                // the window stays reachable; without it, the box fills the form.
                if (args.Length > 2)
                {
                    form.AutoScroll = true;
                    box.Zoom = int.Parse(args[2]);
                }
                else
                    box.Dock = DockStyle.Fill;
                break;
            case "previews":
                FlowLayoutPanel panel = new FlowLayoutPanel();
                panel.Dock = DockStyle.Fill;
                form.Controls.Add(panel);
                // All previews copy into one shared folder under the system temp path;
                // CreateDirectory does nothing when the folder already exists.
                string dirTmp = Path.Combine(Path.GetTempPath(), "PreviewControls");
                Directory.CreateDirectory(dirTmp);
                List<ImagePreview> list = new List<ImagePreview>();
                List<ImagePreview> selectedList = new List<ImagePreview>();
                for (int i = 1; i < args.Length; i++)
                {
                    // Every tile gets the same two lists, one of all tiles and one of the selected
                    // tiles, and an index counted from 0, so the file in args[1] gets index 0.
                    ImagePreview preview = new ImagePreview(list, selectedList, args[i], dirTmp, i - 1);
                    list.Add(preview);
                    panel.Controls.Add(preview);
                }
                break;
            case "chooser":
                // The chooser opens only once the host form is shown, and the host form is passed
                // to it.
                form.Shown += delegate { new PrinterChooser(form).Show(); };
                break;
            default:
                Console.Error.WriteLine("usage: Example.exe viewer FILE | composer FILE... | box FILE [ZOOM] | previews FILE... | chooser");
                return 2;
        }
        // Runs the message loop until the form closes, then reports success with exit code 0.
        Application.Run(form);
        return 0;
    }
}
