/*
 * Shows one image scaled and centred in the control and lets the user drag a dotted selection
 * rectangle over the drawn image. The zoom percentage and the drawn rectangle are kept in step.
 * Setting Zoom grows the control when the scaled image would not fit, then lays the image out. A
 * resize lays it out again, shrinking the image to fit and lowering the zoom to match. A press on
 * the image starts a selection, moves stretch it within the image bounds, and paint draws the
 * image and the outline.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace PreviewControls
{
    public class ImageBox : UserControl
    {
        /// <summary>
        /// Drawn area of the image in client coordinates, held as floats since fitting and centring
        /// give fractional sizes and offsets.
        /// </summary>
        protected RectangleF imageBounds;
        protected Image image;
        /// <summary>
        /// Bounds that Zoom clamps any requested percentage to, exposed read-only through MinZoom
        /// and MaxZoom.
        /// </summary>
        private int minZoom = 10;
        private int maxZoom = 400;
        /// <summary>
        /// zoomRatio is zoomPercent divided by 100; each place that changes one recomputes the
        /// other.
        /// </summary>
        private float zoomRatio = 1;
        private int zoomPercent = 100;
        /// <summary>
        /// Press point of the current drag; selectionSize holds the signed extent from it, and
        /// selectionRect the normalised, clamped rectangle that is drawn.
        /// </summary>
        private Point selectionStartPoint;
        private Size selectionSize;
        private Rectangle selectionRect;
        private Pen selectionPen;
        /// <summary>
        /// Set while Zoom enlarges the control, so the OnResize this causes does not refit the
        /// image and overwrite the zoom just chosen.
        /// </summary>
        private bool skipResize;

        #region Properties
        public int MaxZoom
        {
            get { return maxZoom; }
        }

        public int MinZoom
        {
            get { return minZoom; }
        }

        public bool SkipResize
        {
            get { return skipResize; }
            set { skipResize = value; }
        }

        public int Zoom
        {
            get
            {
                return zoomPercent;
            }
            set
            {
                // Without an image there is nothing to scale, so the value is dropped rather than
                // stored. The same value is laid out again, since a fit may have drawn it smaller.
                if (image == null)
                {
                    return;
                }

                if (value < minZoom)
                {
                    zoomPercent = minZoom;
                }
                else if (value > maxZoom)
                {
                    zoomPercent = maxZoom;
                }
                else
                {
                    zoomPercent = value;
                }
                zoomRatio = zoomPercent / 100.0f;

                int needWidth= (int)(image.Width * zoomRatio);
                int needHeight = (int)(image.Height * zoomRatio);
                // The control is only enlarged here, each side to the larger of its current and
                // needed size. For example, a 200x100 image at Zoom 200 needs 400x200; in a
                // 300x300 client the width overflows, so the client becomes 400x300.
                if (needWidth > this.ClientSize.Width || needHeight > this.ClientSize.Height)
                {
                    skipResize = true;
                    this.ClientSize = new Size(Math.Max(needWidth, this.ClientSize.Width), Math.Max(needHeight, this.ClientSize.Height));
                    skipResize = false;
                }

                // Passing false keeps the zoom just set, even if layout has to draw the image
                // smaller.
                SetDisplayArea(false);
            }
        }
        public Size DisplayAreaSize
        {
            get
            {
                return new Size((int)imageBounds.Width, (int)imageBounds.Height);
            }
        }
        public Image Image
        {
            get { return image; }
            set
            {
                // A new image is laid out at the current zoom, which is not reset; invalidating
                // for null too clears the old picture.
                image = value;
                if (image != null)
                {
                    SetDisplayArea(false);
                }
                this.Invalidate();
            }
        }
        #endregion

        public ImageBox()
        {
            selectionPen = new Pen(Color.LightGray, 1.0f);
            selectionPen.DashStyle = System.Drawing.Drawing2D.DashStyle.DashDotDot;
            this.SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
        }

        public ImageBox(Image img)
            : this()
        {
            this.Image = img;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                selectionPen.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Each resize refits the image and may lower the zoom to the fitted size; this is skipped
        /// while Zoom itself is growing the control.
        /// </summary>
        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            if (image != null)
            {
                if (!skipResize)
                {
                    SetDisplayArea(true);
                }
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            e.Graphics.Clear(this.BackColor);
            if (image != null)
            {
                e.Graphics.DrawImage(image, imageBounds);
            }
            // Width and Height minus 1 keep the outline on the rectangle's own pixels.
            e.Graphics.DrawRectangle(selectionPen, selectionRect.X, selectionRect.Y, selectionRect.Width - 1, selectionRect.Height - 1);
        }

        /// <summary>
        /// Scales the image by zoomRatio, shrinks it to fit the client with its aspect ratio kept
        /// if either side overflows, then centres it. With updateZoom true, a fit narrower than the
        /// natural width is written back into the zoom, truncated to a whole percent. Requires a
        /// non-null image.
        /// </summary>
        protected void SetDisplayArea(bool updateZoom)
        {
            float currentWidth = image.Width * zoomRatio;
            float currentHeight = image.Height * zoomRatio;

            if (currentWidth > ClientSize.Width || currentHeight > ClientSize.Height)
            {
                float imgRatio = currentWidth / currentHeight;

                float clientRatio = ClientSize.Width/ (float)ClientSize.Height;
                // A client that is relatively wider than the image makes height the limit;
                // otherwise width is. For example, a 400x200 image at ratio 1 in a 300x300 client
                // gives imgRatio 2 and clientRatio 1, so the drawn size is 300x150.
                if (clientRatio == imgRatio)
                {
                    currentWidth = this.ClientSize.Width;
                    currentHeight = this.ClientSize.Height;
                }
                else if (clientRatio > imgRatio)
                {
                    currentHeight = this.ClientSize.Height;
                    currentWidth = currentHeight * imgRatio;
                }
                else
                {
                    currentWidth = this.ClientSize.Width;
                    currentHeight = currentWidth / imgRatio;
                }
            }
            float x = this.ClientRectangle.X;
            float y = this.ClientRectangle.Y;
            // Only sides shorter than the client are centred; in the example y becomes (300 - 150)
            // / 2 = 75.
            if (currentWidth < ClientSize.Width)
            {
                x += (ClientSize.Width - currentWidth)/2.0f;
            }
            if (currentHeight < ClientSize.Height)
            {
                y += (ClientSize.Height - currentHeight) / 2.0f;
            }
            this.imageBounds = new RectangleF(x, y, currentWidth, currentHeight);

            // In the example 300 / 400 gives 75 percent. A fit never raises the zoom.
            if (currentWidth < image.Width && updateZoom)
            {
                zoomPercent = (int)((currentWidth / image.Width) * 100);
                zoomRatio = this.zoomPercent / 100.0f;
            }
            this.Invalidate();
        }

        protected override void OnClick(EventArgs e)
        {
            base.OnClick(e);
            Console.WriteLine("Size "+this.Size + " - ClientSize " +this.ClientSize);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            if (imageBounds.Contains(e.X, e.Y))
            {
                // Clears any earlier selection and captures the mouse, so moves outside the
                // control still extend it.
                selectionRect = new Rectangle(0, 0, 0, 0);
                selectionStartPoint = e.Location;
                this.Capture = true;
                this.Invalidate();
            }
            else
            {
                // The framework captured the mouse on the press; a press off the image selects
                // nothing.
                this.Capture = false;
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (this.Capture)
            {
                
                // The +1 puts the start pixel inside the selection, so a press without movement
                // gives 1x1. Dragging left or up gives negative sizes, which are made positive:
                // start (10,10) and mouse (5,20) give width -4, so X becomes 6 with Width 4, and
                // Height 11 from Y 10.
                selectionSize.Width = e.X - selectionStartPoint.X + 1;
                selectionSize.Height = e.Y - selectionStartPoint.Y + 1;
                selectionRect.X = selectionSize.Width > 0 ? selectionStartPoint.X : selectionStartPoint.X + selectionSize.Width;
                selectionRect.Y = selectionSize.Height > 0 ? selectionStartPoint.Y : selectionStartPoint.Y + selectionSize.Height;
                selectionRect.Width = Math.Abs(selectionSize.Width);
                selectionRect.Height = Math.Abs(selectionSize.Height);
                
                // The selection is clamped to the drawn image on each side; moving the left or top
                // edge shortens it by as much, so it still ends at the start point.
                if (selectionRect.X < imageBounds.X)
                {
                    selectionRect.Width -= (int)imageBounds.X - selectionRect.X;
                    selectionRect.X = (int)imageBounds.X;
                }

                if (selectionRect.Y < imageBounds.Y)
                {
                    selectionRect.Height -= (int)imageBounds.Y - selectionRect.Y;
                    selectionRect.Y = (int)imageBounds.Y;
                }

                // Right and bottom are cut back to the image's truncated edges, leaving X and Y
                // where the steps above put them.
                if (selectionRect.Right > imageBounds.Right)
                {
                    selectionRect.Width = (int)imageBounds.Right - selectionRect.X;
                }

                if (selectionRect.Bottom > imageBounds.Bottom)
                {
                    selectionRect.Height = (int)imageBounds.Bottom - selectionRect.Y;
                }

                this.Invalidate();
            }
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            // Releasing ends the drag; selectionRect keeps its last value and is still drawn.
            if (this.Capture)
            {
                this.Capture = false;
            }
        }
    }
}
