/*
 * Drives the ImageComposer form through its ImageComposerBox, the single one inside the form's
 * single Panel, using three 40x30 images. The tests cover the initial diagonal layout and
 * selection, raising and moving an image by clicks and drags, the animated Align button, the copy,
 * cut, paste, remove and crop commands, and the sheet's resize handles. Box coordinates are sheet
 * coordinates plus 5, so a press at box (10,10) lands on sheet pixel (5,5). Each expected colour
 * follows from which images cover a point and which of them lies on top.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using PreviewControls;
using Xunit;

public class ImageComposerTests
{
    // Three 40x30 images laid at (5, 5), (25, 25) and (45, 45): red, lime, then yellow on top.
    static ImageComposer Open(out ImageComposerBox box)
    {
        ImageComposer form = new ImageComposer(new List<Image> {
            Ui.Image(40, 30, Color.Red), Ui.Image(40, 30, Color.Lime), Ui.Image(40, 30, Color.Yellow) });
        form.Show();
        Ui.Pump(50);
        // Single throws unless the form holds exactly one Panel and that panel exactly one
        // ImageComposerBox.
        box = form.Controls.OfType<Panel>().Single().Controls.OfType<ImageComposerBox>().Single();
        return form;
    }

    [Fact]
    public void OpensWithImagesLaidDiagonallyTheLastOnTopAndSelected()
    {
        ImageComposerBox box;
        using (ImageComposer form = Open(out box))
        {
            Assert.Equal(new Size(16, 16), form.Icon.Size);
            Assert.True(box.Selected);
            Assert.True(Ui.Item(form, "Cut").Enabled);

            Image sheet = box.Image;
            // In sheet coordinates the images start at (0,0), (20,20) and (40,40). Yellow ends at
            // (79,69), which leaves white up to the 85x75 edge. (19,31) lies below red's rows 0 to
            // 29 and left of lime's column 20, so it is white.
            Assert.Equal(new Size(85, 75), sheet.Size);
            Ui.At(sheet, 0, 0, Color.Red);
            Ui.At(sheet, 25, 25, Color.Lime);
            Ui.At(sheet, 40, 40, Color.Yellow);
            Ui.At(sheet, 79, 69, Color.Yellow);
            Ui.At(sheet, 80, 70, Color.White);
            Ui.At(sheet, 19, 31, Color.White);
        }

        using (ImageComposer form = new ImageComposer(new List<Image> { Ui.Image(4, 4, Color.Red) }))
        {
            bool loaded = false;
            form.Load += (s, e) => loaded = true;   // a host's Load handler runs when the form is shown
            form.Show();
            Assert.True(loaded);
        }
    }

    [Fact]
    public void ClickBringsTheTopmostImageToTheFrontDragMovesItEmptyClickDeselects()
    {
        ImageComposerBox box;
        using (ImageComposer form = Open(out box))
        {
            Ui.Drag(box, 40, 40, 50, 35);          // lime and red lie under the point; lime is higher
            Image sheet = box.Image;
            // Only lime covers sheet (35,35), so it is raised and moved from (20,20) to (30,15).
            // It now spans (30,15) to (69,44), so (70,45) shows yellow and (29,15) shows red
            // beside it.
            Ui.At(sheet, 30, 15, Color.Lime);      // moved by (10, -5), over red and yellow
            Ui.At(sheet, 69, 44, Color.Lime);
            Ui.At(sheet, 70, 45, Color.Yellow);
            Ui.At(sheet, 29, 15, Color.Red);

            // Sheet (75,5) lies outside every image, so the click clears the selection and the
            // commands that need one turn off.
            Ui.Click(box, 80, 10);
            Assert.False(box.Selected);
            Assert.False(Ui.Item(form, "Cut").Enabled);
            Assert.False(Ui.ToolBar(form).Items[2].Enabled);
            Assert.Null(box.GetSelection(false));

            // Sheet (5,5) lies on red alone; clicking raises it, so (35,20), where red and the
            // moved lime overlap, now shows red.
            Ui.Click(box, 10, 10);
            Assert.True(box.Selected);
            Assert.True(Ui.Item(form, "Crop").Enabled);
            Ui.At(box.Image, 35, 20, Color.Red);   // red is in front now
        }
    }

    [Fact]
    public void AlignSlidesAllImagesBackToTheDiagonalInStackingOrder()
    {
        ImageComposerBox box;
        using (ImageComposer form = Open(out box))
        {
            Ui.Drag(box, 10, 10, 57, 3);           // red to (52, 0), now on top
            Ui.Drag(box, 50, 50, 13, 51);          // yellow to (8, 46), now on top
            foreach (ToolStripSeparator separator in Ui.ToolBar(form).Items.OfType<ToolStripSeparator>())
                Ui.Click(separator);
            Assert.True(box.Selected && form.Visible);
            Ui.At(box.Image, 25, 25, Color.Lime);
            // Align moves the images step by step: partway through, the top-left pixel is not lime
            // yet, and the later checks see the finished layout.
            Ui.Click(Ui.ToolBar(form).Items.Cast<ToolStripItem>().Single(b => b.Text == "Align"));
            Ui.Pump(300);
            Assert.NotEqual(Color.Lime.ToArgb(), ((Bitmap)box.Image).GetPixel(0, 0).ToArgb());
            Ui.Pump(500);

            Image sheet = box.Image;
            // The stacking order after the two drags is lime at the bottom (it never moved), then
            // red, then yellow. Align lays them out diagonally in that order: lime at (0,0), red
            // at (20,20), yellow at (40,40). (39,19) is lime because it lies above red's first
            // row.
            Ui.At(sheet, 0, 0, Color.Lime);
            Ui.At(sheet, 20, 20, Color.Red);
            Ui.At(sheet, 40, 40, Color.Yellow);
            Ui.At(sheet, 79, 69, Color.Yellow);
            Ui.At(sheet, 80, 70, Color.White);
            Ui.At(sheet, 39, 19, Color.Lime);
            Ui.At(sheet, 19, 31, Color.White);
        }
    }

    [Fact]
    public void CutCopyPasteRemoveAndCrop()
    {
        ImageComposerBox box;
        using (ImageComposer form = Open(out box))
        {
            // Yellow, the last image added, starts selected, so the copy is a 40x30 yellow image
            // and the sheet keeps it.
            Image copy = box.GetSelection(false);
            Assert.Equal(new Size(40, 30), copy.Size);
            Ui.At(copy, 0, 0, Color.Yellow);
            Ui.At(box.Image, 40, 40, Color.Yellow);

            // Cutting takes yellow off the sheet and clears the selection; (70,60) was covered by
            // yellow alone and turns white.
            Image cut = box.GetSelection(true);
            Ui.At(cut, 39, 29, Color.Yellow);
            Assert.False(box.Selected);
            Ui.At(box.Image, 70, 60, Color.White);

            Ui.Item(form, "Paste").PerformClick();  // the clipboard holds no image: nothing changes
            Assert.False(box.Selected);
            Ui.At(box.Image, 70, 60, Color.White);

            // A pasted image goes to the sheet's top-left corner, on top of the others, and
            // becomes the selection.
            box.Paste(cut);
            Assert.True(box.Selected);
            Ui.At(box.Image, 0, 0, Color.Yellow);
            Ui.At(box.Image, 39, 29, Color.Yellow);

            // Removing the pasted yellow uncovers red at (0,0).
            box.RemoveSelection();
            Assert.False(box.Selected);
            Ui.At(box.Image, 0, 0, Color.Red);

            box.Crop();                             // nothing selected: nothing cropped
            Ui.At(box.Image, 0, 0, Color.Red);
            Ui.Click(box, 10, 10);
            // Sheet (5,5) selects red, and cropping to it keeps red at (0,0); (45,35), where lime
            // used to be, is white afterwards.
            box.Crop();
            Ui.At(box.Image, 0, 0, Color.Red);
            Ui.At(box.Image, 45, 35, Color.White);
        }
    }

    [Fact]
    public void SheetHandlesResizeTheSheet()
    {
        ImageComposerBox box;
        using (ImageComposer form = Open(out box))
        {
            Ui.Drag(box, 90, 80, 110, 60);         // corner handle
            // The corner handle sits at box (90,80), which is the 85x75 sheet's corner plus 5;
            // dragging it by (20,-20) makes the sheet 105x55, and (100,10) lies outside every
            // image.
            Assert.Equal(new Size(105, 55), box.Image.Size);
            Ui.At(box.Image, 100, 10, Color.White);
            Ui.Drag(box, 110, 31, -20, 31);        // right handle
            // The right handle at box x 110 is dragged past zero, so the width stops at 1; the
            // bottom handle dragged from y 60 to 300 gives a height of 295. The panel's minimum
            // scroll size adds 5 on each side: 1+10 and 295+10.
            Ui.Drag(box, 5, 60, 5, 300);           // bottom handle
            Assert.Equal(new Size(1, 295), box.Image.Size);
            Assert.Equal(new Size(11, 305), form.Controls.OfType<Panel>().Single().AutoScrollMinSize);
        }
    }
}
