/*
 * Drives the ImageViewer form through its ImageEditorBox, the single one inside the form's single
 * Panel, on a 60x40 red image with a lime square at sheet (10,10) to (19,19). The tests cover the
 * menus and toolbar, and how a drag lifts a selection and turns the edit commands on. They then
 * move, stretch, copy, cut, paste, remove and crop that selection, resize the sheet by its
 * handles, save with a live selection and call the print handler. Box coordinates are sheet
 * coordinates plus 5, so box (15,15) is sheet (10,10), the lime square's corner. The expected
 * colours below follow from that offset.
 */
using System.Drawing;
using System.Drawing.Printing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using PreviewControls;
using Xunit;

public class ImageViewerTests
{
    // A 60x40 red image with a green 10 px square at (10, 10); on the sheet it starts at (5, 5).
    static ImageViewer Open(out ImageEditorBox box)
    {
        ImageViewer form = new ImageViewer(Ui.Image(60, 40, Color.Red, Color.Lime, 10, 10, 10));
        form.Show();
        Ui.Pump(50);
        box = form.Controls.OfType<Panel>().Single().Controls.OfType<ImageEditorBox>().Single();
        return form;
    }

    [Fact]
    public void OpensWithIconMenusToolbarAndImageOnInsetSheet()
    {
        ImageEditorBox box;
        using (ImageViewer form = Open(out box))
        {
            Assert.Equal(new Size(16, 16), form.Icon.Size);
            Assert.Equal(new[] { "&File", "&Edit", "&Tools" }, form.MainMenuStrip.Items.Cast<ToolStripItem>().Select(i => i.Text));
            Assert.Equal(7, Ui.ToolBar(form).Items.Count);

            Bitmap shown = Ui.Render(box);
            // Box (2,2) lies in the 5 px border around the sheet; box (64,44) is the image's last
            // pixel, sheet (59,39).
            Ui.At(shown, 2, 2, Color.DarkGray);
            Ui.At(shown, 5, 5, Color.Red);
            Ui.At(shown, 15, 15, Color.Lime);
            Ui.At(shown, 64, 44, Color.Red);
            Ui.At(shown, 5 + 60, 5 + 40, Color.Blue);   // corner handle
            Ui.At(shown, 5 + 60, 5 + 20, Color.Blue);   // right handle
            Ui.At(shown, 5 + 30, 5 + 40, Color.Blue);   // bottom handle

            box.Image = Ui.Image(80, 50, Color.Navy);    // a larger image grows the sheet, its clip and handles
            shown = Ui.Render(box);
            // Box (84,54) is sheet (79,49), the last pixel of the 80x50 image.
            Ui.At(shown, 84, 54, Color.Navy);
            Ui.At(shown, 5 + 80, 5 + 50, Color.Blue);
        }
    }

    [Fact]
    public void SelectingTurnsCutCopyRemoveCropOnAndEndingTurnsThemOff()
    {
        ImageEditorBox box;
        using (ImageViewer form = Open(out box))
        {
            string[] names = { "Cut", "Copy", "Remove", "Crop" };
            // These are the four commands from the menus followed by the same four from the
            // toolbar, matched by tooltip, eight items in all.
            ToolStripItem[] items = names.Select(n => Ui.Item(form, n))
                .Concat(names.Select(n => Ui.ToolBar(form).Items.Cast<ToolStripItem>().Single(b => b.ToolTipText == n))).ToArray();
            Assert.All(items, i => Assert.False(i.Enabled));
            Assert.True(Ui.Item(form, "Paste").Enabled);   // Ctrl+V pastes before the Edit menu has opened

            // The drag covers sheet (10,10) to (19,19), exactly the lime square, so the lifted
            // selection starts with lime.
            Ui.Drag(box, 15, 15, 25, 25);
            Assert.True(box.SelectionActive);
            Assert.All(items, i => Assert.True(i.Enabled));
            Ui.At(box.ImageSelection, 0, 0, Color.Lime);

            // Sheet (45,35) lies outside the selection, so the click ends it and the eight
            // commands turn off.
            Ui.Click(box, 50, 40);
            Assert.False(box.SelectionActive);
            Assert.All(items, i => Assert.False(i.Enabled));

            Ui.Drag(box, 5, 20, -20, 30);          // from the sheet's left edge outwards: nothing to lift
            Assert.False(box.SelectionActive);

            box.SelectAll();
            Assert.All(items, i => Assert.True(i.Enabled));
            foreach (ToolStripSeparator separator in Ui.ToolBar(form).Items.OfType<ToolStripSeparator>())
                Ui.Click(separator);
            Assert.True(box.SelectionActive && form.Visible);
            // Indices 0 to 3 are the menu items and 4 to 7 the toolbar buttons, so names.Length +
            // 2 is the toolbar's Remove; removing the whole image leaves (15,15) white.
            Ui.Click(items[names.Length + 2]);       // the toolbar's Remove
            Assert.False(box.SelectionActive);
            Assert.All(items, i => Assert.False(i.Enabled));
            Ui.At(box.Image, 15, 15, Color.White);
        }
    }

    [Fact]
    public void MovedSelectionMergesAtItsNewPlace()
    {
        ImageEditorBox box;
        using (Open(out box))
        {
            Ui.Drag(box, 15, 15, 25, 25);
            // The second drag starts inside the selection and moves it by (20,10); the click
            // outside then merges it. Lime lands at sheet (30,20) to (39,29), with red around it
            // and white where it was lifted.
            Ui.Drag(box, 20, 20, 40, 30);
            Ui.Click(box, 50, 40);
            Ui.At(box.Image, 30, 20, Color.Lime);
            Ui.At(box.Image, 39, 29, Color.Lime);
            Ui.At(box.Image, 29, 19, Color.Red);
            Ui.At(box.Image, 10, 10, Color.White);
        }
    }

    [Fact]
    public void StretchHandleResizesSelectionWithinTheSheet()
    {
        ImageEditorBox box;
        using (Open(out box))
        {
            Ui.Drag(box, 15, 15, 25, 25);
            // Dragging the bottom-right handle by (11,6) stretches the lime selection over sheet
            // (27,22), while (31,17) and (20,26) stay outside it and show red.
            Ui.Drag(box, 24, 24, 35, 30);      // bottom right handle
            Ui.At(box.Image, 27, 22, Color.Lime);
            Ui.At(box.Image, 31, 17, Color.Red);
            Ui.At(box.Image, 20, 26, Color.Red);

            // Both handles are dragged past the sheet's edges, and the clicks outside merge the
            // result. The sheet is still 60x40, and the stretched lime covers at least (5,5) to
            // (54,34).
            Ui.Drag(box, 14, 14, -50, -50);    // top left handle, dragged past the sheet
            Ui.Drag(box, 33, 28, 200, 200);    // bottom right handle, dragged past the sheet
            Ui.Click(box, 2, 2);
            Assert.Equal(new Size(60, 40), box.Image.Size);
            Ui.At(box.Image, 5, 5, Color.Lime);
            Ui.At(box.Image, 54, 34, Color.Lime);
        }
    }

    [Fact]
    public void GetSelectionCopiesOrCutsTheSelectedPixels()
    {
        ImageEditorBox box;
        using (Open(out box))
        {
            Assert.Null(box.GetSelection(false));
            // Box (10,10) to (25,25) is sheet (5,5) to (19,19), 15x15. The copy's (0,0) is sheet
            // (5,5), which is red, and its (5,5) is sheet (10,10), which is lime.
            Ui.Drag(box, 10, 10, 25, 25);
            Image copy = box.GetSelection(false);
            Assert.Equal(new Size(15, 15), copy.Size);
            Ui.At(copy, 0, 0, Color.Red);
            Ui.At(copy, 5, 5, Color.Lime);
            Assert.True(box.SelectionActive);
            Ui.At(box.Image, 10, 10, Color.Lime);

            // Cutting ends the selection and whitens its sheet area up to (19,19); (20,20) stays
            // red.
            Image cut = box.GetSelection(true);
            Ui.At(cut, 5, 5, Color.Lime);
            Assert.False(box.SelectionActive);
            Ui.At(box.Image, 5, 5, Color.White);
            Ui.At(box.Image, 19, 19, Color.White);
            Ui.At(box.Image, 20, 20, Color.Red);
        }
    }

    [Fact]
    public void PastePlacesALiveSelectionAtTheTopLeftAndSignalsOnlyANewOne()
    {
        ImageEditorBox box;
        using (Open(out box))
        {
            int events = 0;
            box.SelectionChanged += (s, e) => events++;
            // The 8x6 paste lands at sheet (0,0), so (8,6) lies just outside it and is red; only
            // this first paste raises SelectionChanged.
            box.Paste(Ui.Image(8, 6, Color.Blue));
            Assert.True(box.SelectionActive);
            Assert.Equal(1, events);
            Ui.At(box.Image, 0, 0, Color.Blue);
            Ui.At(box.Image, 7, 5, Color.Blue);
            Ui.At(box.Image, 8, 6, Color.Red);

            // The count stays at 1 because a selection was already live when this paste replaced
            // it. The 12x12 yellow covers (11,11), and (12,5) lies right of both pastes.
            box.Paste(Ui.Image(12, 12, Color.Yellow));
            Assert.Equal(1, events);
            Ui.At(box.Image, 11, 11, Color.Yellow);
            Ui.At(box.Image, 12, 5, Color.Red);

            Ui.Drag(box, 11, 11, 51, 41);        // moves the yellow selection; the blue one was merged
            // Blue shows again at (0,0) once yellow moves away, because it was merged into the
            // sheet before yellow covered it.
            Ui.At(box.Image, 0, 0, Color.Blue);
            Ui.At(box.Image, 40, 30, Color.Yellow);
        }
    }

    [Fact]
    public void RemoveCropAndSelectAll()
    {
        ImageEditorBox box;
        using (Open(out box))
        {
            Ui.Drag(box, 15, 15, 25, 25);
            // Removing whitens the lifted sheet area (10,10) to (19,19), and the red beyond it is
            // kept.
            box.RemoveSelection();
            Assert.False(box.SelectionActive);
            Ui.At(box.Image, 15, 15, Color.White);
            Ui.At(box.Image, 20, 20, Color.Red);

            Ui.Drag(box, 25, 25, 35, 35);
            // The area selected is sheet (20,20) to (29,29). After the crop that red block
            // remains, (0,0) and (59,39) are white, and the sheet is still 60x40, as the SelectAll
            // below shows.
            box.Crop();
            Ui.Click(box, 50, 40);
            Ui.At(box.Image, 20, 20, Color.Red);
            Ui.At(box.Image, 29, 29, Color.Red);
            Ui.At(box.Image, 0, 0, Color.White);
            Ui.At(box.Image, 59, 39, Color.White);

            box.SelectAll();
            Assert.True(box.SelectionActive);
            Assert.Equal(new Size(60, 40), box.ImageSelection.Size);
            Ui.At(box.ImageSelection, 25, 25, Color.Red);
        }
    }

    [Fact]
    public void SheetHandlesGrowWithTheSheetColourOrCropNeverBelowOnePixel()
    {
        ImageEditorBox box;
        using (ImageViewer form = Open(out box))
        {
            Ui.Drag(box, 65, 45, 35, 25);       // corner handle
            // The corner handle at box (65,45) is the sheet's corner plus 5; dragging it by
            // (-30,-20) leaves 30x20 from the top-left, so the lime at (15,15) remains.
            Assert.Equal(new Size(30, 20), box.Image.Size);
            Ui.At(box.Image, 15, 15, Color.Lime);

            Ui.Drag(box, 35, 14, -50, 14);      // right handle
            // The right handle at box x 35 is the new width 30 plus 5; dragged far past zero, the
            // width stops at 1.
            Assert.Equal(new Size(1, 20), box.Image.Size);

            Ui.Drag(box, 4, 25, 4, 65);         // bottom handle
            // The bottom handle at box y 25 is height 20 plus 5; dragged to 65 it makes the height
            // 60, the added rows are white, and the original red stays at (0,0).
            Assert.Equal(new Size(1, 60), box.Image.Size);
            Ui.At(box.Image, 0, 50, Color.White);
            // The minimum scroll size is the sheet plus a 5 px border on each side: 1+10 and
            // 60+10.
            Assert.Equal(new Size(11, 70), form.Controls.OfType<Panel>().Single().AutoScrollMinSize);
            Ui.At(box.Image, 0, 0, Color.Red);
        }
    }

    [Fact]
    public void SaveWritesTheShownSheetWithTheLiveSelectionMerged()
    {
        ImageEditorBox box;
        using (Open(out box))
        {
            Ui.Drag(box, 15, 15, 25, 25);
            // The lifted lime square moves by (30,0) to sheet (40,10) and is still a live
            // selection when the image is saved; the saved file has lime there and white where it
            // was lifted.
            Ui.Drag(box, 20, 20, 50, 20);
            string file = System.IO.Path.GetTempFileName();
            box.Image.Save(file, System.Drawing.Imaging.ImageFormat.Png);
            using (Image saved = Image.FromFile(file))
            {
                Assert.Equal(new Size(60, 40), saved.Size);
                Ui.At(saved, 40, 10, Color.Lime);
                Ui.At(saved, 10, 10, Color.White);
                Ui.At(saved, 0, 0, Color.Red);
            }
        }
    }

    [Fact]
    public void PrintPageDrawsTheImageAtTheMarginsTopLeft()
    {
        ImageEditorBox box;
        using (ImageViewer form = Open(out box))
        {
            Bitmap page = new Bitmap(200, 200);
            using (Graphics g = Graphics.FromImage(page))
            {
                g.Clear(Color.White);
                // The margin rectangle starts at (20,30) on a 200x200 page, and the page settings
                // are null. The handler is private, so it is reached by reflection and called with
                // a null sender.
                PrintPageEventArgs e = new PrintPageEventArgs(g, new Rectangle(20, 30, 160, 160), new Rectangle(0, 0, 200, 200), null);
                typeof(ImageViewer).GetMethod("document_PrintPage", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { null, e });
            }
            // The 60x40 image is drawn unscaled from the margin corner, so it covers (20,30) to
            // (79,69); the lime square falls at (30,40) to (39,49), and the pixels just outside
            // stay white.
            Ui.At(page, 20, 30, Color.Red);
            Ui.At(page, 35, 45, Color.Lime);
            Ui.At(page, 79, 69, Color.Red);
            Ui.At(page, 80, 70, Color.White);
            Ui.At(page, 19, 29, Color.White);
        }
    }
}
