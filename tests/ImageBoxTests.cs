using System.Drawing;
using System.Windows.Forms;
using PreviewControls;
using Xunit;

public class ImageBoxTests
{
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
            box.Image = Ui.Image(400, 200, Color.Navy);
            Assert.Equal(new Size(200, 100), box.DisplayAreaSize);
            Bitmap shown = Ui.Render(box);
            Ui.At(shown, 0, 50, Color.Navy);
            Ui.At(shown, 199, 149, Color.Navy);
            Ui.At(shown, 100, 49, box.BackColor);
            Ui.At(shown, 100, 150, box.BackColor);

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
            box.Image = Ui.Image(100, 50, Color.Navy);
            box.Zoom = 1000;
            Assert.Equal(box.MaxZoom, box.Zoom);
            Assert.Equal(new Size(400, 200), box.ClientSize);
            Assert.Equal(new Size(400, 200), box.DisplayAreaSize);

            box.Zoom = 1;
            Assert.Equal(box.MinZoom, box.Zoom);
            Assert.Equal(new Size(10, 5), box.DisplayAreaSize);
            Assert.Equal(new Size(400, 200), box.ClientSize);

            box.Zoom = 200;
            box.Size = new Size(60, 60);
            Assert.Equal(new Size(60, 30), box.DisplayAreaSize);
            Assert.Equal(60, box.Zoom);
        }
    }

    [Fact]
    public void DragPaintsADashedRectangleClampedToTheImage()
    {
        using (Form form = new Form())
        {
            ImageBox box = Open(form);
            box.Image = Ui.Image(400, 200, Color.Navy);
            Ui.Drag(box, 20, 60, 300, 300);
            Bitmap shown = Ui.Render(box);
            int inside = 0;
            for (int x = 0; x < shown.Width; x++)
                for (int y = 0; y < shown.Height; y++)
                    if (shown.GetPixel(x, y).ToArgb() == Color.LightGray.ToArgb())
                    {
                        Assert.InRange(x, 20, 200);
                        Assert.InRange(y, 60, 150);
                        inside++;
                    }
            Assert.True(inside > 200, inside + " dashed pixels");
            Ui.At(shown, 20, 60, Color.LightGray);
            Ui.At(shown, 21, 61, Color.Navy);
        }
    }
}
