/*
 * Checks ImagePreview tiles, both alone and as a group sharing one list of all tiles and one list
 * of selected tiles. A tile built from a file copies it into the given temp folder and keeps both
 * the full image and a thumbnail with the same aspect ratio. Plain clicks, Ctrl+clicks and
 * keyboard focus each change the shared selected list in their own way. GetImageFormat names a
 * loaded image's format. Each test works in a fresh folder with a random name under the system
 * temp path.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using PreviewControls;
using Xunit;

public class ImagePreviewTests
{
    static string TempFolder()
    {
        // GetRandomFileName returns a new name on each call, so each test gets its own folder.
        string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        Directory.CreateDirectory(dir);
        return dir;
    }

    [Fact]
    public void TileKeepsItsCopyInTheTempFolderAndAnAspectKeepingThumbnail()
    {
        string dir = TempFolder();
        string file = Path.Combine(dir, "wide.png");
        Ui.Image(400, 200, Color.Navy).Save(file, ImageFormat.Png);
        string tmp = Path.Combine(dir, "tmp");
        Directory.CreateDirectory(tmp);

        // The arguments are the list of all tiles, the list of selected tiles, the source path,
        // the folder for copies and the tile's index.
        ImagePreview tile = new ImagePreview(new List<ImagePreview>(), new List<ImagePreview>(), file, tmp, 0);
        Assert.Equal(new Size(102, 102), tile.Size);
        Assert.Single(Directory.GetFiles(tmp));
        Assert.Equal(new Size(400, 200), tile.Image.Size);
        // The thumbnail is 96 pixels wide, so the 400x200 image scales by 96/400 to 96x48.
        Assert.Equal(new Size(96, 48), tile.Thumbnail.Size);

        Bitmap shown = Ui.Render(tile);
        // The thumbnail is resampled, so its navy is only nearly exact.
        Assert.True(shown.GetPixel(3, 27).R < 20 && shown.GetPixel(98, 74).R < 20);
        Ui.At(shown, 50, 25, tile.BackColor);
        Ui.At(shown, 50, 76, tile.BackColor);
    }

    [Fact]
    public void ClickSelectsOneAloneCtrlClickTogglesAndTabFocusSelects()
    {
        string dir = TempFolder();
        List<ImagePreview> list = new List<ImagePreview>();
        List<ImagePreview> selected = new List<ImagePreview>();
        using (Form form = new Form())
        {
            FlowLayoutPanel panel = new FlowLayoutPanel();
            panel.Dock = DockStyle.Fill;
            form.Controls.Add(panel);
            int changes = 0;
            for (int i = 0; i < 3; i++)
            {
                // This constructor takes an Image instead of a file path, with the same shared
                // lists, folder and index.
                ImagePreview tile = new ImagePreview(list, selected, Ui.Image(10, 10, Color.Red), dir, i);
                tile.SelectionChanged += (s, e) => changes++;
                list.Add(tile);
                panel.Controls.Add(tile);
            }
            form.Show();
            Ui.Pump(50);

            Ui.Click(list[0], 5, 5);
            Ui.Click(list[1], 5, 5);
            Assert.Equal(new[] { list[1] }, selected);
            // The three changes are tile 0 selected, tile 0 deselected and tile 1 selected; the
            // counter sums the events of all three tiles.
            Assert.Equal(3, changes);

            // Each Ctrl+click lands on a tile without the focus, which the press gives it first.
            Ui.Ctrl(true);
            try
            {
                Ui.Click(list[2], 5, 5);
                Assert.Equal(new[] { list[1], list[2] }, selected);
                Ui.Click(list[0], 5, 5);
                Ui.Click(list[1], 5, 5);
                // Ctrl+click toggles a tile and appends newly selected ones at the end: tile 0 is
                // added after 2 and tile 1 is dropped, giving [2, 0] and three more changes.
                Assert.Equal(new[] { list[2], list[0] }, selected);
                Assert.False(list[1].Selected);
            }
            finally
            {
                Ui.Ctrl(false);
            }
            Assert.Equal(6, changes);

            // A plain click on tile 2, which is already selected, drops tile 0 alone, so there is
            // just one change.
            Ui.Click(list[2], 5, 5);
            Assert.Equal(new[] { list[2] }, selected);
            Assert.Equal(7, changes);

            form.SelectNextControl(list[1], false, true, true, true);   // Shift+Tab
            Ui.Pump(50);
            Assert.True(list[0].Focused);
            // Moving the focus back from tile 1 reaches tile 0, and taking the focus selects it
            // alone.
            Assert.Equal(new[] { list[0] }, selected);
        }
    }

    [Fact]
    public void GetImageFormatNamesTheFormat()
    {
        string dir = TempFolder();
        Bitmap bmp = Ui.Image(4, 4, Color.Red);
        // A bitmap made in memory names no format and gives "unknown"; an image loaded from a file
        // gives the ImageFormat's ToString, such as "Png".
        Assert.Equal("unknown", ImagePreview.GetImageFormat(bmp));
        foreach (ImageFormat format in new[] { ImageFormat.Png, ImageFormat.Jpeg, ImageFormat.Gif })
        {
            string file = Path.Combine(dir, format.ToString());
            bmp.Save(file, format);
            using (Image loaded = Image.FromFile(file))
                Assert.Equal(format.ToString(), ImagePreview.GetImageFormat(loaded));
        }
    }
}
