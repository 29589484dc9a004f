/*
 * Lays images on a resizable white sheet and lets the user pick, drag, paste, remove, copy and
 * crop them, and returns the sheet as a rendered bitmap through Image. imageDataList holds the
 * images in drawing order, and the selected image is the last entry, at lastImageIndex, so it is
 * drawn on top and found first by hit tests. Three small handles below and to the right of the
 * sheet resize it: a drag only moves a guide line, and the release calls SetSheetSize, which also
 * resizes this control and the parent's scroll area. Restore animates the images back to a cascade
 * on a Windows Forms timer.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;

namespace PreviewControls
{
    public class ImageComposerBox : Control
    {
        /// <summary>
        /// Gap kept around the sheet inside the control; the sheet itself starts at this offset.
        /// </summary>
        private Size borderSize = new Size(5, 5);
        /// <summary>
        /// Diagonal step between images in the starting cascade and in the layout Restore moves
        /// them back to.
        /// </summary>
        private Size initialImageSpacing = new Size(20, 20);
        private List<ImageDataContainer> imageDataList;
        private ScrollableControl parent;
        private Rectangle sheet;
        /// <summary>
        /// Resize handles: 0 at the bottom middle changes height, 1 at the bottom-right corner both
        /// sides, 2 at the right middle width. They lie just outside the sheet, so a press on one
        /// is not taken as a press on the sheet.
        /// </summary>
        private Rectangle[] sheetDraggers = new Rectangle[3];
        private Color sheetColor;
        private Brush sheetBrush;
        private Size draggerSize = new Size(3, 3);
        private Point dragPoint;
        /// <summary>
        /// Index of the handle being dragged, or -1 when none is.
        /// </summary>
        private int sheetDragging = -1;
        /// <summary>
        /// Outline of the sheet used to clip images while painting; rebuilt whenever the sheet size
        /// changes.
        /// </summary>
        private System.Drawing.Drawing2D.GraphicsPath clippingPath;
        private Pen selectionPen;
        private Pen marginPen;
        private Brush selectionBrush;
        private bool selected;
        /// <summary>
        /// Index of the top image, which is the selectable one; kept equal to imageDataList.Count -
        /// 1, so it is -1 for an empty list.
        /// </summary>
        private int lastImageIndex;
        private bool draggingImage;

        #region ImagePreviewContainer member
        private int remainingTime;
        private bool isRestoring;
        private Timer timer;
        /// <summary>
        /// Restore lasts 600 ms, in 60 ms ticks.
        /// </summary>
        private int restoreTime = 600;
        private int timerInterval = 60;

        public event SelectionEventHandler SelectionChanged;

        public bool Selected
        {
            get { return selected; }
            // SelectionChanged is raised only when the value actually changes.
            private set
            {
                if (selected == value)
                {
                    return;
                }

                selected = value;
                if (SelectionChanged != null)
                {
                    SelectionChanged(this, new SelectionEventArgs(selected));
                }
            }
        }

        public Image Image
        {
            get
            {
                // Each read renders a new bitmap of the sheet.
                return CaptureSheet();
            }
        }
        #endregion

        public ImageComposerBox(List<Image> imgList, ScrollableControl parent)
        {
            imageDataList = new List<ImageDataContainer>(imgList.Count);

            // Images cascade from (5,5), 20 pixels right and down each, and the sheet takes the
            // largest right and bottom edges as its size. Two 100x80 images end at right 105 and
            // 125 and bottom 85 and 105, so the sheet is Rectangle(5, 5, 125, 105) and the client
            // area 135x115.
            Point imagePoint = new Point(borderSize.Width, borderSize.Height);
            int sheetWidth = 0;
            int sheetHeight = 0;
            foreach (Image img in imgList)
            {
                ImageDataContainer item = new ImageDataContainer(img, imagePoint);
                imageDataList.Add(item);
                imagePoint.X += initialImageSpacing.Width;
                imagePoint.Y += initialImageSpacing.Height;

                if (item.DisplayArea.Right > sheetWidth)
                {
                    sheetWidth = item.DisplayArea.Right;
                }

                if (item.DisplayArea.Bottom > sheetHeight)
                {
                    sheetHeight = item.DisplayArea.Bottom;
                }
            }
            lastImageIndex = imageDataList.Count - 1;
            this.sheet = new Rectangle(borderSize.Width, borderSize.Height, sheetWidth, sheetHeight);

            for (int i = 0; i < this.sheetDraggers.Length; i++ )
            {
                this.sheetDraggers[i] = new Rectangle(new Point(0, 0), draggerSize);
            }

            UpdateSheetDraggers();

            this.clippingPath = new System.Drawing.Drawing2D.GraphicsPath();
            this.clippingPath.AddRectangle(sheet);

            this.ClientSize = sheet.Size + borderSize + borderSize;
            this.sheetColor = Color.White;
            this.sheetBrush = new SolidBrush(this.sheetColor);
            this.BackColor = Color.DarkGray;

            this.selectionPen = new Pen(Color.Blue, 1.0f);
            this.selectionPen.DashStyle = System.Drawing.Drawing2D.DashStyle.Dash;
            this.marginPen = new Pen(Color.DarkGray, 1.0f);
            this.marginPen.DashStyle = System.Drawing.Drawing2D.DashStyle.Dot;
            this.selectionBrush = Brushes.LightGray;
            // With any images, the last one in the cascade starts out selected.
            this.selected = imageDataList.Count > 0;

            this.SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);

            this.Parent = parent;
            this.parent = parent;
            this.sheetDragging = -1;

            // The parent scrolls to cover the sheet plus the border on its far sides.
            parent.AutoScrollMinSize = new Size(sheet.Right + borderSize.Width, sheet.Bottom + borderSize.Height);
        }

        /// <summary>
        /// If either side shrinks, the control never shrinks: it only grows, each side to what the
        /// new sheet plus both borders needs. If neither side shrinks, the control is set to
        /// exactly that size. The parent's scroll minimum follows each control resize, and the clip
        /// path is rebuilt for the new sheet.
        /// </summary>
        private void SetSheetSize(Size size)
        {
            if (this.sheet.Size == size)
            {
                return;
            }

            bool needUpdateMinSize = false;

            if (this.sheet.Width > size.Width || this.sheet.Height > size.Height)
            {
                Size controlSize = this.ClientSize;
                int widthNeed = size.Width + borderSize.Width * 2;
                int heightNeed = size.Height + borderSize.Height * 2;
                if (widthNeed > this.ClientSize.Width)
                {
                    controlSize.Width = widthNeed;
                    needUpdateMinSize = true;
                }
                if (heightNeed > this.ClientSize.Height)
                {
                    controlSize.Height = heightNeed;
                    needUpdateMinSize = true;
                }

                if (needUpdateMinSize)
                {
                    this.ClientSize = controlSize;
                    parent.AutoScrollMinSize = controlSize;
                }
            }
            else
            {
                int widthNeed = size.Width + borderSize.Width * 2;
                int heightNeed = size.Height + borderSize.Height * 2;
                Size controlSize = new Size(widthNeed, heightNeed);
                this.ClientSize = controlSize;
                parent.AutoScrollMinSize = controlSize;
            }
            this.sheet.Size = size;
            
            this.clippingPath.Reset();
            this.clippingPath.AddRectangle(sheet);
            this.Invalidate();
        }

        protected override void OnLayout(LayoutEventArgs levent)
        {
            // Each layout pass raises SelectionChanged with the current state, even when it has
            // not changed.
            if (SelectionChanged != null)
            {
                SelectionChanged(this, new SelectionEventArgs(selected));
            }
        }

        private void UpdateSheetDraggers()
        {
            // Handles are centred on their side or sit at the corner of the current sheet, so this
            // must run after each sheet size change.
            this.sheetDraggers[0].X = (sheet.Width - draggerSize.Width) / 2 + sheet.X;
            this.sheetDraggers[0].Y = sheet.Bottom;
            this.sheetDraggers[1].X = sheet.Right;
            this.sheetDraggers[1].Y = sheet.Bottom;
            this.sheetDraggers[2].X = sheet.Right;
            this.sheetDraggers[2].Y = (sheet.Height - draggerSize.Height) / 2 + sheet.Y;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
          
            g.Clear(BackColor);
            g.FillRectangle(sheetBrush, sheet);
            for (int i = 0; i < sheetDraggers.Length; i++)
            {
                g.FillRectangle(Brushes.Blue, sheetDraggers[i]);
            }

            // Images are clipped to the sheet; the handles, drawn before this, are outside it.
            g.SetClip(clippingPath);
            for (int i = 0; i < imageDataList.Count; i++)
            {
                g.DrawImage(imageDataList[i].Image, imageDataList[i].DisplayArea);
            }

            // The outline marks the selected image, which is the last in the list.
            if (selected && lastImageIndex >= 0)
            {
                g.DrawRectangle(selectionPen, imageDataList[lastImageIndex].DisplayArea.X, imageDataList[lastImageIndex].DisplayArea.Y, imageDataList[lastImageIndex].DisplayArea.Width - 1, imageDataList[lastImageIndex].DisplayArea.Height - 1);
            }

            // While a handle is dragged, dotted guides show where the edge will go: a full-width
            // line for the bottom handle, a full-height line for the right handle, and two lines
            // meeting at the pointer for the corner.
            if (sheetDragging == 0)
            {
                g.DrawLine(marginPen, 0, dragPoint.Y, Width, dragPoint.Y);
            }
            else if (sheetDragging == 1)
            {
                g.DrawLine(marginPen, 0, dragPoint.Y, dragPoint.X, dragPoint.Y);
                g.DrawLine(marginPen, dragPoint.X, 0, dragPoint.X, dragPoint.Y);
            }
            else if (sheetDragging == 2)
            {
                g.DrawLine(marginPen, dragPoint.X, 0, dragPoint.X, Height);
            }


        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            // Presses are ignored while Restore runs.
            if (isRestoring)
            {
                return;
            }

            if (sheet.Contains(e.Location))
            {
                // The hit test runs from the top image down. The hit image moves to the end of the
                // list, so it is drawn on top and becomes the selection, with lastImageIndex still
                // pointing at it.
                for (int i = lastImageIndex; i >= 0; i-- )
                {
                    if (imageDataList[i].DisplayArea.Contains(e.Location))
                    {
                        this.Capture = true;
                        this.Selected = true;

                        ImageDataContainer selectedItem = imageDataList[i];
                        imageDataList.RemoveAt(i);
                        imageDataList.Add(selectedItem);

                        dragPoint = e.Location;
                        draggingImage = true;
                        this.Invalidate();
                        return;
                    }
                    
                }

                // A press on bare sheet clears the selection.
                if (selected)
                {
                    Selected = false;
                    this.Invalidate();
                    return;
                }
            }
            else
            {
                // Outside the sheet only the handles react; the handle is recorded and the mouse
                // captured until release.
                for (int i = 0; i < sheetDraggers.Length; i++)
                {
                    if (sheetDraggers[i].Contains(e.Location))
                    {
                        sheetDragging = i;
                        dragPoint = e.Location;
                        this.Capture = true;
                        return;
                    }
                }
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (draggingImage)
            {
                // Moves the selected image by the pointer delta since the last event, then makes
                // the current point the new base.
                imageDataList[lastImageIndex].ImageX += e.X - dragPoint.X;
                imageDataList[lastImageIndex].ImageY += e.Y - dragPoint.Y;
                dragPoint = e.Location;
                this.Invalidate();
            }
            else if (sheetDragging != -1)
            {
                // The guide cannot go above or left of the sheet's first pixel; the final size is
                // taken from the release point instead.
                dragPoint.X = Math.Max(sheet.X + 1, e.X);
                dragPoint.Y = Math.Max(sheet.Y + 1, e.Y);

                this.Invalidate();
            }
            else
            {
                // Without a drag only the cursor changes: a move cursor over the selected image,
                // and resize cursors over the handles.
                if (selected && sheet.Contains(e.Location))
                {
                    if (imageDataList[lastImageIndex].DisplayArea.Contains(e.Location))
                    {
                        this.Cursor = Cursors.SizeAll;
                    }
                    else
                    {
                        this.Cursor = Cursors.Default;
                    }
                }
                else if (sheetDraggers[0].Contains(e.Location))
                {
                    this.Cursor = Cursors.SizeNS;
                }
                else if (sheetDraggers[1].Contains(e.Location))
                {
                    this.Cursor = Cursors.SizeNWSE;
                }
                else if (sheetDraggers[2].Contains(e.Location))
                {
                    this.Cursor = Cursors.SizeWE;
                }
                else
                {
                    this.Cursor = Cursors.Default;
                }
            }
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            if (Capture)
            {
                Capture = false;
            }

            if (draggingImage)
            {
                draggingImage = false;
            }
            else if (sheetDragging != -1)
            {
                // Each handle changes only its own sides, and each side is kept at least 1 pixel.
                // For example, a sheet at (5,5) with the corner handle released at (205,155)
                // becomes 200x150.
                int newWidth = 1;
                int newHeight = 1;

                switch (sheetDragging)
                {
                    case 0:
                        newWidth = sheet.Width;
                        newHeight = e.Y - sheet.Y;
                        if (newHeight < 1)
                        {
                            newHeight = 1;
                        }
                        break;
                    case 1:
                        newWidth = e.X - sheet.X;
                        newHeight = e.Y - sheet.Y;
                        if (newWidth < 1)
                        {
                            newWidth = 1;
                        }
                        if (newHeight < 1)
                        {
                            newHeight = 1;
                        }
                        break;
                    case 2:
                        newWidth = e.X - sheet.X;
                        newHeight = sheet.Height;
                        if (newWidth < 1)
                        {
                            newWidth = 1;
                        }
                        break;
                }
                SetSheetSize(new Size(newWidth, newHeight));
                UpdateSheetDraggers();
                sheetDragging = -1;
                this.Invalidate();
            }
        }

        public void Restore()
        {
            if (isRestoring)
            {
                return;
            }

            isRestoring = true;
            Point position = sheet.Location;
            // Each tick moves an image a tenth of its starting offset from its target, since 60 /
            // 600 gives 0.1. An image at X 125 with target 5 gets HSpan 12 and steps to 113, 101
            // and on.
            float timeRate = (float)timerInterval / restoreTime;
            foreach (ImageDataContainer item in imageDataList)
            {
                item.Target = position;
                item.HSpan = (item.ImageX - position.X) * timeRate;
                item.VSpan = (item.ImageY - position.Y) * timeRate;
                // Targets repeat the constructor's cascade from the sheet's top-left, in current
                // list order.
                position.X += initialImageSpacing.Width;
                position.Y += initialImageSpacing.Height;
            }
            if (timer == null)
            {
                timer = new Timer();
                timer.Interval = timerInterval;
                timer.Tick += new EventHandler(timer_Tick);
            }
            // Starting at 540 and losing 60 per tick, the count reaches 0 on the ninth tick: eight
            // ticks step the images, and the ninth snaps them to their targets and stops the
            // timer.
            remainingTime = restoreTime - timerInterval;
            timer.Start();
        }

        private void timer_Tick(object sender, EventArgs e)
        {
            remainingTime -= timerInterval;
            if (remainingTime <= 0)
            {
                for (int i = 0; i < imageDataList.Count; i++)
                {
                    // An image being dragged is left to the pointer.
                    if (!draggingImage || i != lastImageIndex)
                    {
                        imageDataList[i].ImageX = imageDataList[i].Target.X;
                        imageDataList[i].ImageY = imageDataList[i].Target.Y;
                    }
                }
                timer.Stop();
                isRestoring = false;
                this.Invalidate();
            }
            else
            {
                for (int i = 0; i < imageDataList.Count; i++)
                {
                    if (!draggingImage || i != lastImageIndex)
                    {
                        // Each step truncates the position to whole pixels.
                        imageDataList[i].ImageX = (int)(imageDataList[i].ImageX - imageDataList[i].HSpan);
                        imageDataList[i].ImageY = (int)(imageDataList[i].ImageY - imageDataList[i].VSpan);
                    }
                }
                this.Invalidate();
            }
        }

        private Image CaptureSheet()
        {
            // Images are shifted by the sheet's offset so the sheet's top-left becomes the bitmap
            // origin; parts outside the sheet fall off the bitmap's edges.
            Image img = new Bitmap(sheet.Width, sheet.Height);
            Graphics graphics = Graphics.FromImage(img);
            graphics.Clear(sheetColor);
            foreach (ImageDataContainer item in imageDataList)
            {
                graphics.DrawImage(item.Image, item.DisplayArea.X - sheet.X, item.DisplayArea.Y - sheet.Y, item.DisplayArea.Width, item.DisplayArea.Height);
            }
            IntPtr dc = graphics.GetHdc();
            graphics.ReleaseHdc(dc);
            graphics.Dispose();

            return img;
        }

        public void Paste(Image img)
        {
            if (img == null) return;

            // A pasted image goes to the sheet's top-left at its natural size. During an image
            // drag it is inserted just below the dragged image, which stays last and selected;
            // otherwise it is appended and becomes the selection.
            ImageDataContainer iData = new ImageDataContainer(img, sheet.Location);
            if (draggingImage)
            {
                imageDataList.Insert(lastImageIndex, iData);
            }
            else
            {
                imageDataList.Add(iData);
            }
            lastImageIndex++;
            Selected = true;
            this.Invalidate();
        }

        public void RemoveSelection()
        {
            if (!selected)
            {
                return;
            }
            if (lastImageIndex < 0)
            {
                return;
            }
            // Removes the top image; the one below it is not selected.
            imageDataList.RemoveAt(lastImageIndex);
            lastImageIndex--;
            Selected = false;
            this.Invalidate();
        }

        public void Crop()
        {
            if (!selected)
            {
                return;
            }

            // Keeps only the last, selected image and drops the rest.
            while (imageDataList.Count > 1)
            {
                imageDataList.RemoveAt(0);
                lastImageIndex--;
            }

            this.Invalidate();
        }

        public Image GetSelection(bool cut)
        {
            if (!selected)
            {
                return null;
            }

            ImageDataContainer dataItem = imageDataList[lastImageIndex];
            // Copies the selected image at its display size into a new bitmap; with cut true the
            // image is then removed from the sheet.
            Image selectedImage = new Bitmap(dataItem.DisplayArea.Width, dataItem.DisplayArea.Height);
            Graphics graphics = Graphics.FromImage(selectedImage);
            graphics.DrawImage(dataItem.Image, 0, 0, dataItem.DisplayArea.Width, dataItem.DisplayArea.Height);
            IntPtr dc = graphics.GetHdc();
            graphics.ReleaseHdc(dc);
            graphics.Dispose();

            if (cut)
            {
                this.RemoveSelection();
            }

            return selectedImage;
        }
    }
}
