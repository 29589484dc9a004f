/*
 * Checks the ImageBox control on a 200x200 box placed on a shown form. It covers how an assigned
 * image is fitted and centred, how Zoom is held between MinZoom and MaxZoom and how it interacts
 * with the control's size, and how a drag paints a selection outline kept inside the image. Each
 * test builds its own form through Open and disposes it at the end. Dashes finds the outline by
 * its LightGray pixels, so the expected rectangles below are pixel bounds on the rendered box.
 */
using System.Drawing;
using System.Windows.Forms;
using PreviewControls;
using Xunit;

public class ImageBoxTests
{
    /// <summary>
    /// The box is fixed at 200x200 so that the fit sizes expected in the tests below follow from
    /// it.
    /// </summary>
    static ImageBox Open(Form form)
    {
        ImageBox box = new ImageBox();
        box.Size = new Size(200, 200);
        form.Controls.Add(box);
        form.Show();
        return box;
    }

    [Fact]
    public void AssignedImageIsFittedAndCentred()
    {
        using (Form form = new Form())
        {
            ImageBox box = Open(form);
            // A 400x200 image scales by 200/400 to 200x100 and is centred vertically, which leaves
            // 50 rows of background above and below it: rows 50 to 149 hold the image, and rows 49
            // and 150 show the back colour.
            box.Image = Ui.Image(400, 200, Color.Navy);
            Assert.Equal(new Size(200, 100), box.DisplayAreaSize);
            Bitmap shown = Ui.Render(box);
            Ui.At(shown, 0, 50, Color.Navy);
            Ui.At(shown, 199, 149, Color.Navy);
            Ui.At(shown, 100, 49, box.BackColor);
            Ui.At(shown, 100, 150, box.BackColor);

            // A 50x100 image already fits, so the display area keeps its size rather than being
            // enlarged; centred, it spans columns 75 to 124, so columns 74 and 125 show
            // background.
            box.Image = Ui.Image(50, 100, Color.Red);
            Assert.Equal(new Size(50, 100), box.DisplayAreaSize);
            shown = Ui.Render(box);
            Ui.At(shown, 75, 50, Color.Red);
            Ui.At(shown, 74, 50, box.BackColor);
            Ui.At(shown, 125, 50, box.BackColor);
        }
    }

    [Fact]
    public void ZoomIsHeldInItsRangeGrowsTheControlAndIsLoweredByAShrinkingResize()
    {
        using (Form form = new Form())
        {
            ImageBox box = Open(form);
            box.Image = Ui.Image(400, 200, Color.Navy);
            box.Zoom = 100;                                   // the fit drew it at half size
            // At Zoom 100 the display area equals the image's own size, and the control grows its
            // client area to match it.
            Assert.Equal(new Size(400, 200), box.ClientSize);
            Assert.Equal(new Size(400, 200), box.DisplayAreaSize);

            box.Image = Ui.Image(100, 50, Color.Navy);
            // A 100x50 image at the top zoom is shown at 400x200, so MaxZoom works out as 400
            // percent here.
            box.Zoom = 1000;
            Assert.Equal(box.MaxZoom, box.Zoom);
            Assert.Equal(new Size(400, 200), box.ClientSize);
            Assert.Equal(new Size(400, 200), box.DisplayAreaSize);

            // The 100x50 image shown at 10x5 puts MinZoom at 10 percent, yet the client area stays
            // 400x200: lowering the zoom never shrank the control.
            box.Zoom = 1;
            Assert.Equal(box.MinZoom, box.Zoom);
            Assert.Equal(new Size(10, 5), box.DisplayAreaSize);
            Assert.Equal(new Size(400, 200), box.ClientSize);

            box.Zoom = 200;
            // Shrinking the control to 60x60 fits the 100x50 image to 60x30, which lowers Zoom
            // from 200 to the fitted 60.
            box.Size = new Size(60, 60);
            Assert.Equal(new Size(60, 30), box.DisplayAreaSize);
            Assert.Equal(60, box.Zoom);
        }
    }

    // The bounds of the pixels that the dashed selection outline paints; Empty when there are none.
    static Rectangle Dashes(ImageBox box)
    {
        Bitmap shown = Ui.Render(box);
        Rectangle bounds = Rectangle.Empty;
        // Each LightGray pixel is unioned in as a 1x1 rectangle, so the result is the smallest
        // rectangle covering them all, with right and bottom edges one past the last pixel.
        for (int x = 0; x < shown.Width; x++)
            for (int y = 0; y < shown.Height; y++)
                if (shown.GetPixel(x, y).ToArgb() == Color.LightGray.ToArgb())
                    bounds = bounds.IsEmpty ? new Rectangle(x, y, 1, 1) : Rectangle.Union(bounds, new Rectangle(x, y, 1, 1));
        return bounds;
    }

    [Fact]
    public void DragPaintsADashedRectangleClampedToTheImage()
    {
        using (Form form = new Form())
        {
            ImageBox box = Open(form);
            box.Image = Ui.Image(50, 100, Color.Navy);       // drawn over (75, 50)-(124, 149)
            Ui.Drag(box, 10, 10, 100, 100);                   // a press in the margin selects nothing
            Assert.Equal(Rectangle.Empty, Dashes(box));

            // The drag ends at x 20, left of the image's first column 75, so the left edge clamps
            // to 75; the end row 120 is included, which makes the exclusive bottom 121.
            Ui.Drag(box, 110, 100, 20, 120);                  // leftwards past the left edge
            Assert.Equal(Rectangle.FromLTRB(75, 100, 110, 121), Dashes(box));

            Ui.Drag(box, 80, 60, 300, 300);                   // past the right and bottom edges
            // Clamped at the image's last column 124 and last row 149, so the exclusive edges are
            // 125 and 150; navy just inside the corner shows the interior is not painted over.
            Assert.Equal(Rectangle.FromLTRB(80, 60, 125, 150), Dashes(box));
            Ui.At(Ui.Render(box), 81, 61, Color.Navy);
        }
    }
}
