/*
 * Implements a WinForms canvas that shows an image on a sheet inset from the control's edges. The
 * user can resize the sheet with three edge handles and can draw, move and stretch a rectangular
 * selection on it. Starting a selection lifts the covered pixels into selectionImage and fills the
 * hole with the sheet colour; ending it flattens the selection back onto image through
 * CaptureSheet. Mouse down, move and up form a state machine keyed by sheetDragging,
 * selectionMarginDragging, isSelecting and isDraggingSelection. Sheet growth enlarges ClientSize
 * and the parent's AutoScrollMinSize so the parent can scroll.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace PreviewControls
{
	public class ImageEditorBox : Control
	{

		/// <summary>
		/// Raised with the new state from the SelectionActive setter, and from Paste and SelectAll
		/// only when no selection was already live.
		/// </summary>
		public event SelectionEventHandler SelectionChanged;

		#region Properties

		public Image Image
		{
			// While a selection is live this returns a new flattened bitmap of the sheet plus the
			// selection, because the stored image has a sheet-coloured hole where the selection
			// was lifted.
			get
			{
				if (selectionActive)
					return CaptureSheet(true);

				return image;
			}
			set
			{
				// Assigning only ever grows the sheet through SetSheetMinSize and never shrinks
				// it; a null value throws at image.Size.
				image = value;
				SetSheetMinSize(image.Size);

				Invalidate();
			}
		}

		public Color SheetColor
		{
			get
			{
				return sheetColor;
			}
			set
			{
				sheetColor = value;
				// The previous brush is disposed before it is replaced; on the constructor's first
				// assignment it is still null.
				if (sheetBrush != null)
					sheetBrush.Dispose();
				sheetBrush = new SolidBrush(sheetColor);
				Invalidate();
			}
		}

		public Image ImageSelection
		{
			get
			{
				// Returns the lifted bitmap itself, the same object OnPaint draws, not a copy.
				if (selectionActive)
					return selectionImage;

				return null;
			}
		}

		public bool SelectionActive
		{
			get
			{
				return selectionActive;
			}
			private set
			{
				// Assigning the current value does nothing and raises no event.
				if (selectionActive == value) return;

				if (selectionActive && !value)
				{
					//Copy the current selection to the image
					//and remove the selection.
					image = CaptureSheet(true);
					selectionImage = null;
					selectionActive = false;
					selectionRect = new Rectangle();
				}
				else
				{
					// The flag must be true before CaptureSelection and CaptureSheet(false): the
					// first returns null and the second cuts no hole while it is false.
					selectionActive = true;

					//Copy the current selection from the image
					//and remove the hole in the original image.
					selectionImage = CaptureSelection();
					image = CaptureSheet(false);

					UpdateSelectionDraggers();
				}

				Invalidate();

				if (SelectionChanged != null)
					SelectionChanged(this, new SelectionEventArgs(selectionActive));
			}
		}

		public bool CanSelect
		{
			get
			{
				return canSelect;
			}
			set
			{
				// Turning selection off while one is live first flattens it through the
				// SelectionActive setter.
				if (canSelect == true && value == false && selectionActive == true)
					SelectionActive = false;

				canSelect = value;
			}
		}

		#endregion

		/// <summary>
		/// Each member's value equals its magnification factor.
		/// </summary>
		public enum Zoom
		{
			x1 = 1,
			x2 = 2,
			x4 = 4,
			x8 = 8
		}

		#region Fields

		/// <summary>
		/// Gap on each side between the control edge and the sheet, so the sheet starts at (5,5)
		/// and every control-size computation adds this twice.
		/// </summary>
		private Size borderSize = new Size(5, 5);
		/// <summary>
		/// Every handle is a 3x3 square.
		/// </summary>
		private Size draggerSize = new Size(3, 3);
		private Point mousePosition = new Point(0, 0);
		private Point dragPoint;
		private GraphicsPath clippingPath;

		private Pen marginPen;
		private ScrollableControl parent;

		private bool canSelect = true;

		/// <summary>
		/// Sheet handles at bottom-middle (0), bottom-right corner (1) and right-middle (2);
		/// sheetDragging holds the grabbed index, or -1.
		/// </summary>
		private Rectangle[] sheetDraggers = new Rectangle[3];
		/// <summary>
		/// Selection handles run clockwise from top-left: 0 top-left, 1 top-middle, 2 top-right, 3
		/// right-middle, 4 bottom-right, 5 bottom-middle, 6 bottom-left, 7 left-middle;
		/// selectionMarginDragging holds the grabbed index, or -1.
		/// </summary>
		private Rectangle[] selectionDraggers = new Rectangle[8];
		private int sheetDragging = -1;
		private int selectionMarginDragging = -1;

		#region Sheet related

		/// <summary>
		/// Sheet bounds in control coordinates; selectionRect uses the same coordinates, so bitmap
		/// offsets subtract sheet.X and sheet.Y.
		/// </summary>
		private Rectangle sheet;
		private Color sheetColor;
		private Brush sheetBrush;

		#endregion

		#region Image related

		/// <summary>
		/// Sheet pixels with their origin at sheet.Location; while a selection is live this bitmap
		/// has a sheet-coloured hole under it.
		/// </summary>
		private Image image;
		private Image selectionImage;

		#endregion

		#region Selection related

		private Pen selectionPen;
		private bool isSelecting;
		private Point selectionStartPoint;
		private Rectangle selectionRect;
		private Size selectionSize;
		private bool selectionActive;
		private Brush selectionBrush;

		private bool isDraggingSelection;
		/// <summary>
		/// Preview of a handle resize; it is copied into selectionRect only on mouse up.
		/// </summary>
		private Rectangle selectionStretchRect;

		#endregion

		#endregion

		public ImageEditorBox(Image img, ScrollableControl parent)
		{
			// img must not be null; its size sets the initial sheet. parent receives this control
			// as a child and is kept for later AutoScrollMinSize updates.
			image = img;

			clippingPath = new GraphicsPath();
			for (int i = 0; i < sheetDraggers.Length; i++)
				sheetDraggers[i] = new Rectangle(new Point(0, 0), draggerSize);
			for (int i = 0; i < selectionDraggers.Length; i++)
				selectionDraggers[i] = new Rectangle(new Point(0, 0), draggerSize);

			// Example: a 200x100 image gives sheet (5,5,200,100) and ClientSize 210x110.
			sheet = new Rectangle(
				borderSize.Width,
				borderSize.Height,
				image.Width,
				image.Height);

			clippingPath.AddRectangle(sheet);
			UpdateSheetDraggers();

			ClientSize = sheet.Size + borderSize + borderSize;

			// Going through the property creates sheetBrush, which OnPaint and CaptureSheet rely
			// on.
			SheetColor = Color.White;
			this.BackColor = Color.DarkGray;

			selectionPen = new Pen(Color.LightGray, 1.0F);
			selectionPen.DashStyle = DashStyle.Dash;

			marginPen = new Pen(Color.DarkGray, 1.0F);
			marginPen.DashStyle = DashStyle.Dot;

			selectionBrush = Brushes.LightGray;

			// Painting happens only in WM_PAINT and into an off-screen buffer, which reduces
			// flicker while dragging.
			SetStyle(ControlStyles.AllPaintingInWmPaint |
					 ControlStyles.OptimizedDoubleBuffer,
					 true);

			Parent = parent;
			this.parent = parent;

			parent.AutoScrollMinSize = new Size(img.Width + 2 * borderSize.Width, img.Height + 2 * borderSize.Height);
		}

		#region Events

		/// <summary>
		/// The empty body skips Control.OnResize, so the Resize event is not raised from here.
		/// </summary>
		protected override void OnResize(EventArgs e)
		{
		}

		#endregion

		#region Sheet Handling

		/// <summary>
		/// Grows each sheet dimension only when it is below size, and then only grows ClientSize
		/// and the scroll minimum. Example: sheet 200x100 and a 150x300 image give sheet 200x300,
		/// and ClientSize goes from 210x110 to 210x310.
		/// </summary>
		private void SetSheetMinSize(Size size)
		{
			if (image != null)
			{
				bool changed = false;
				if (sheet.Width < size.Width)
				{
					sheet.Width = size.Width;
					changed = true;
				}
				if (sheet.Height < size.Height)
				{
					sheet.Height = size.Height;
					changed = true;
				}

				if (changed == true)
				{
					// The clip path and the handles follow the grown sheet, as in SetSheetSize.
					clippingPath.Reset();
					clippingPath.AddRectangle(sheet);
					UpdateSheetDraggers();

					bool updated = false;
					Size updatedSize = ClientSize;

					int widthNeed = sheet.Width + borderSize.Width * 2;
					int heightNeed = sheet.Height + borderSize.Height * 2;

					if (widthNeed > ClientSize.Width)
					{
						updatedSize.Width = widthNeed;
						updated = true;
					}

					if (heightNeed > ClientSize.Height)
					{
						updatedSize.Height = heightNeed;
						updated = true;
					}

					if (updated)
					{
						ClientSize = updatedSize;
						parent.AutoScrollMinSize = updatedSize;
					}
				}
			}
		}

		/// <summary>
		/// When either side shrinks, ClientSize can only grow, to fit a side that grew. Example:
		/// 200x100 to 150x300 gives needs of 160 and 310, so ClientSize goes from 210x110 to
		/// 210x310. When neither shrinks, ClientSize is set exactly to size plus both borders.
		/// </summary>
		private void SetSheetSize(Size size)
		{
			if (sheet.Size == size)
				return;

			bool updated = false;

			if (sheet.Width > size.Width || sheet.Height > size.Height)
			{
				Size updatedSize = ClientSize;

				int widthNeed = size.Width + borderSize.Width * 2;
				int heightNeed = size.Height + borderSize.Height * 2;

				if (widthNeed > ClientSize.Width)
				{
					updatedSize.Width = widthNeed;
					updated = true;
				}

				if (heightNeed > ClientSize.Height)
				{
					updatedSize.Height = heightNeed;
					updated = true;
				}

				if (updated == true)
				{
					ClientSize = updatedSize;
					parent.AutoScrollMinSize = updatedSize;
				}
			}
			else
			{
				int width = size.Width + borderSize.Width * 2;
				int height = size.Height + borderSize.Height * 2;
				Size newSize = new Size(width, height);
				ClientSize = newSize;
				parent.AutoScrollMinSize = newSize;
			}

			// Handles are not moved here; OnMouseUp calls UpdateSheetDraggers afterwards.
			sheet.Size = size;

			clippingPath.Reset();
			clippingPath.AddRectangle(sheet);
			Invalidate();
		}

		private void UpdateSheetDraggers()
		{
			// Handles sit just outside the sheet. Example: sheet (5,5,200,100) puts handle 0 at
			// (103,105), 1 at (205,105) and 2 at (205,53).
			sheetDraggers[0].X = (sheet.Width - draggerSize.Width) / 2 + sheet.X;
			sheetDraggers[0].Y = sheet.Bottom;
			sheetDraggers[1].X = sheet.Right;
			sheetDraggers[1].Y = sheet.Bottom;
			sheetDraggers[2].X = sheet.Right;
			sheetDraggers[2].Y = (sheet.Height - draggerSize.Height) / 2 + sheet.Y;
		}

		#endregion

		#region Selection Handling

		/// <summary>
		/// Left and top handles start one pixel outside the selection, right and bottom ones two
		/// pixels before its exclusive edge, and middle ones are centred. Call this after every
		/// change to selectionRect so the hit tests in OnMouseDown match what is drawn.
		/// </summary>
		private void UpdateSelectionDraggers()
		{
			selectionDraggers[0].X = selectionRect.X - 1;
			selectionDraggers[0].Y = selectionRect.Y - 1;
			selectionDraggers[1].X = (selectionRect.Width - draggerSize.Width) / 2 + selectionRect.X;
			selectionDraggers[1].Y = selectionDraggers[0].Y;
			selectionDraggers[2].X = selectionRect.Right - 2;
			selectionDraggers[2].Y = selectionDraggers[0].Y;
			selectionDraggers[3].X = selectionDraggers[2].X;
			selectionDraggers[3].Y = (selectionRect.Height - draggerSize.Height) / 2 + selectionRect.Y;
			selectionDraggers[4].X = selectionDraggers[2].X;
			selectionDraggers[4].Y = selectionRect.Bottom - 2;
			selectionDraggers[5].X = selectionDraggers[1].X;
			selectionDraggers[5].Y = selectionDraggers[4].Y;
			selectionDraggers[6].X = selectionDraggers[0].X;
			selectionDraggers[6].Y = selectionDraggers[4].Y;
			selectionDraggers[7].X = selectionDraggers[0].X;
			selectionDraggers[7].Y = selectionDraggers[3].Y;
		}

		#endregion

		protected override void OnPaint(PaintEventArgs e)
		{
			Graphics g = e.Graphics;
			g.Clear(BackColor);
			// Order matters: background, sheet and sheet handles are drawn first, and then
			// everything is clipped to clippingPath so the image and the selection stay inside the
			// sheet.
			g.FillRectangle(sheetBrush, sheet);

			// Dragger drawing
			for (int i = 0; i < sheetDraggers.Length; i++)
				g.FillRectangle(Brushes.Blue, sheetDraggers[i]);

			// Image drawing
			g.SetClip(clippingPath);
			if (image != null)
				g.DrawImageUnscaled(image, sheet.Location);

			// Mouse dragging
			if (sheetDragging == 0)
			{
				// While a sheet handle is dragged, only its guide lines are drawn and the
				// selection is skipped.
				g.DrawLine(marginPen, 0, mousePosition.Y, Width, mousePosition.Y);
				return;
			}
			else if (sheetDragging == 1)
			{
				g.DrawLine(marginPen, 0, mousePosition.Y, mousePosition.X, mousePosition.Y);
				g.DrawLine(marginPen, mousePosition.X, 0, mousePosition.X, mousePosition.Y);
				return;
			}
			else if (sheetDragging == 2)
			{
				g.DrawLine(marginPen, mousePosition.X, 0, mousePosition.X, Height);
				return;
			}

			// Selection drawing
			if (isSelecting)
			{
				// Subtracting one keeps the outline on the rectangle's own pixels.
				g.DrawRectangle(selectionPen, selectionRect.X, selectionRect.Y, selectionRect.Width - 1, selectionRect.Height - 1);
			}
			else if (selectionActive)
			{
				// selectionImage is stretched to selectionRect, so a handle resize scales the
				// lifted pixels.
				g.DrawImage(selectionImage, selectionRect);
				g.DrawRectangle(selectionPen, selectionRect.X, selectionRect.Y, selectionRect.Width - 1, selectionRect.Height - 1);
				// Handles are hidden while the selection is being moved or stretched.
				if (!isDraggingSelection && selectionMarginDragging == -1)
				{
					for (int i = 0; i < selectionDraggers.Length; i++)
						g.FillRectangle(selectionBrush, selectionDraggers[i]);
				}

				// Stretch rectangle
				if (selectionMarginDragging != -1)
				{
					g.DrawRectangle(marginPen, selectionStretchRect.X, selectionStretchRect.Y, selectionStretchRect.Width - 1, selectionStretchRect.Height - 1);
				}
			}
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			// Priority is selection handles, then a move inside both the selection and the sheet.
			// Any other press ends the selection and falls through, so the same click can start a
			// new rectangle or a sheet resize.
			if (selectionActive)
			{
				for (int i = 0; i < selectionDraggers.Length; i++)
				{
					if (selectionDraggers[i].Contains(e.Location))
					{
						selectionStretchRect = selectionRect;
						selectionMarginDragging = i;
						dragPoint = e.Location;
						Capture = true;
						return;
					}
				}

				if (selectionRect.Contains(e.Location) && sheet.Contains(e.Location))
				{
					isDraggingSelection = true;
					dragPoint = e.Location;
					Capture = true;
					return;
				}
				else
				{
					// Remove the selection.
					SelectionActive = false;
				}
			}

			// Sheet handles lie outside the sheet, so they are tested only when the press misses
			// it.
			if (sheet.Contains(e.Location))
			{
				if (canSelect)
				{
					Capture = true;
					selectionStartPoint = e.Location;
					isSelecting = true;
				}
			}
			else
			{
				for (int i = 0; i < sheetDraggers.Length; i++)
				{
					if (sheetDraggers[i].Contains(e.Location))
					{
						sheetDragging = i;
						dragPoint = e.Location;
						Capture = true;
						return;
					}
				}
			}
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			// The first matching drag state wins; with no drag in progress the method only picks
			// the cursor.
			if (selectionMarginDragging != -1)
			{
				UpdateSelectionStretchedRect(e.Location);
				Invalidate();
			}
			else if (isSelecting)
			{
				// Selection Sizing
				selectionSize.Width = e.X - selectionStartPoint.X;
				selectionSize.Height = e.Y - selectionStartPoint.Y;

				// Selection Rectangle Dimension
				selectionRect.X = selectionSize.Width > 0 ? selectionStartPoint.X : (selectionStartPoint.X + selectionSize.Width);
				selectionRect.Y = selectionSize.Height > 0 ? selectionStartPoint.Y : (selectionStartPoint.Y + selectionSize.Height);
				selectionRect.Width = Math.Abs(selectionSize.Width);
				selectionRect.Height = Math.Abs(selectionSize.Height);

				// Intersection with the sheet
				selectionRect.Intersect(sheet);

				Invalidate();
			}
			else if (isDraggingSelection)
			{
				// Moves are relative to the previous event point and are not limited to the sheet;
				// parts outside are clipped when painted.
				selectionRect.X += e.X - dragPoint.X;
				selectionRect.Y += e.Y - dragPoint.Y;
				dragPoint = e.Location;
				Invalidate();
			}
			else if (sheetDragging != -1)
			{
				// Keeps the guide at least one pixel past the sheet's top-left corner.
				mousePosition.X = Math.Max(sheet.X + 1, e.X);
				mousePosition.Y = Math.Max(sheet.Y + 1, e.Y);
				Invalidate();
			}
			else if (selectionActive && sheet.Contains(e.Location))
			{
				// Opposite handles share a cursor: 0 and 4 diagonal NW-SE, 1 and 5 vertical, 2 and
				// 6 NE-SW, 3 and 7 horizontal.
				if (selectionDraggers[0].Contains(e.Location) || selectionDraggers[4].Contains(e.Location))
					Cursor = Cursors.SizeNWSE;
				else if (selectionDraggers[1].Contains(e.Location) || selectionDraggers[5].Contains(e.Location))
					Cursor = Cursors.SizeNS;
				else if (selectionDraggers[2].Contains(e.Location) || selectionDraggers[6].Contains(e.Location))
					Cursor = Cursors.SizeNESW;
				else if (selectionDraggers[3].Contains(e.Location) || selectionDraggers[7].Contains(e.Location))
					Cursor = Cursors.SizeWE;
				else if (selectionRect.Contains(e.Location))
					Cursor = Cursors.SizeAll;
				else if (canSelect)
					Cursor = Cursors.Cross;
				else
					Cursor = Cursors.Default;
			}
			else if (sheetDraggers[0].Contains(e.Location))
			{
				Cursor = Cursors.SizeNS;
			}
			else if (sheetDraggers[1].Contains(e.Location))
			{
				Cursor = Cursors.SizeNWSE;
			}
			else if (sheetDraggers[2].Contains(e.Location))
			{
				Cursor = Cursors.SizeWE;
			}
			else if (sheet.Contains(e.Location) && canSelect)
			{
				Cursor = Cursors.Cross;
			}
			else
			{
				Cursor = Cursors.Default;
			}
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			if (Capture)
				Capture = false;

			if (selectionMarginDragging != -1)
			{
				selectionMarginDragging = -1;
				// The stretched rectangle becomes the selection; the lifted bitmap is kept and is
				// scaled into it both when drawn and when flattened.
				selectionRect = selectionStretchRect;
				UpdateSelectionDraggers();
				Invalidate();
			}
			else if (isDraggingSelection)
			{
				isDraggingSelection = false;
				selectionActive = true;
				UpdateSelectionDraggers();
				Invalidate();
			}
			else if (isSelecting)
			{
				isSelecting = false;
				// A click without a drag, or a rectangle clipped to nothing, is discarded without
				// raising SelectionChanged.
				if (selectionRect.Width == 0 || selectionRect.Height == 0)
				{
					selectionRect = new Rectangle();
					Invalidate();
				}
				else
				{
					// The setter lifts the pixels and raises SelectionChanged.
					SelectionActive = true;
				}
			}
			else if (sheetDragging != -1)
			{
				Console.WriteLine($"MouseLocation = ({e.X}, {e.Y});");

				// Each handle changes only its own axes, and results below 1 become 1. Example:
				// handle 2 released at X=155 on a sheet at X=5 gives width 150 and keeps the
				// height.
				int height = 1, width = 1;
				switch (sheetDragging)
				{
					case 0:
						width = sheet.Width;
						height = e.Y - sheet.Y;
						if (height < 1)
							height = 1;
						break;
					case 1:
						width = e.X - sheet.X;
						height = e.Y - sheet.Y;
						if (width < 1)
							width = 1;
						if (height < 1)
							height = 1;
						break;
					case 2:
						width = e.X - sheet.X;
						height = sheet.Height;
						if (width < 1)
							width = 1;
						break;
				}
				SetSheetSize(new Size(width, height));

				// Recapturing pads the enlarged area with sheetColor or crops image to the new
				// size. No selection is live here, since the press outside the sheet ended it.
				image = CaptureSheet(true);
				UpdateSheetDraggers();
				mousePosition = new Point(0, 0);
				sheetDragging = -1;
				Invalidate();
			}
		}

		#region Copy and paste selection
		/// <summary>
		/// Builds a new sheet-sized bitmap: the sheet colour, then image at its origin. With a live
		/// selection it then adds either a sheet-coloured hole (includeSelection false) or the
		/// scaled selection, translated to sheet coordinates. Example: selectionRect (25,15,40,30)
		/// on a sheet at (5,5) gives (20,10,40,30). The caller owns the result.
		/// </summary>
		private Image CaptureSheet(bool includeSelection)
		{
			Image img = new Bitmap(sheet.Width, sheet.Height);
			Graphics g = Graphics.FromImage(img);
			g.Clear(sheetColor);
			g.DrawImageUnscaled(image, 0, 0);
			if (includeSelection == false && selectionActive == true)
			{
				g.FillRectangle(
					sheetBrush,
					selectionRect.X - sheet.X,
					selectionRect.Y - sheet.Y,
					selectionRect.Width,
					selectionRect.Height);
			}
			else if (selectionActive && selectionImage != null)
			{
				g.DrawImage(selectionImage, new Rectangle(
					selectionRect.X - sheet.X,
					selectionRect.Y - sheet.Y,
					selectionRect.Width,
					selectionRect.Height));
			}

			IntPtr h = g.GetHdc();
			g.ReleaseHdc(h);
			g.Dispose();

			return img;
		}

		/// <summary>
		/// Returns a sheet-sized bitmap filled only with sheetColor.
		/// </summary>
		private Image BlankSheet()
		{
			Image img = new Bitmap(sheet.Width, sheet.Height);
			Graphics g = Graphics.FromImage(img);
			g.Clear(sheetColor);

			IntPtr h = g.GetHdc();
			g.ReleaseHdc(h);
			g.Dispose();

			return img;
		}

		public void RemoveSelection()
		{
			// Clearing selectionImage first means the setter's CaptureSheet(true) draws no
			// selection, so the selected pixels are discarded and the hole stays in image.
			if (selectionActive == false) return;

			//Discard the selected image
			//and remove the selection.
			selectionImage = null;
			SelectionActive = false;
		}

		public Image GetSelection(bool cut)
		{
			//Return the selected image
			if (selectionActive == false) return null;

			// Returns the live bitmap itself; with cut, the selection is then discarded, leaving
			// the hole, and the caller holds the only reference.
			Image img = selectionImage;

			//Cut the current selection
			if (cut == true)
				RemoveSelection();

			return img;
		}

		/// <summary>
		/// Copies the pixels under selectionRect by drawing image shifted by the selection's offset
		/// within the sheet. Example: a sheet at (5,5) and a selection at (25,15) draw image at
		/// (-20,-10). Areas beyond image stay sheetColor.
		/// </summary>
		private Image CaptureSelection()
		{
			Image img = null;
			if (selectionActive == true)
			{
				img = new Bitmap(selectionRect.Width, selectionRect.Height);
				Console.WriteLine(selectionRect.ToString());
				Graphics g = Graphics.FromImage(img);
				g.Clear(sheetColor);
				g.DrawImageUnscaled(image, -selectionRect.X + sheet.X, -selectionRect.Y + sheet.Y);

				IntPtr h = g.GetHdc();
				g.ReleaseHdc(h);
				g.Dispose();
			}

			return img;
		}

		public void Paste(Image img)
		{
			// A live selection is flattened into image first. The pasted bitmap is then held by
			// reference as the new selection at the sheet's top-left, with no hole cut beneath it.
			if (img == null) return;

			// If it was active then we don't want an event
			bool wasActive = selectionActive;
			//Copy the pasted image into a selection

			// We need to get rid of the old selection if it exists
			// Merge it into the image
			if (selectionActive)
				image = CaptureSheet(true);

			// Place the pasted image at the top left corner of the sheet.
			selectionRect = new Rectangle(sheet.X, sheet.Y, img.Width, img.Height);
			selectionImage = img;
			UpdateSelectionDraggers();

			// The field is set directly, bypassing the setter, so nothing is lifted from image.
			selectionActive = true;
			Invalidate();

			if (!wasActive)
				if (SelectionChanged != null)
					SelectionChanged(this, new SelectionEventArgs(selectionActive));
		}
		#endregion

		/// <summary>
		/// Like Paste, the event fires only if no selection was live.
		/// </summary>
		public void SelectAll()
		{
			// A live selection is flattened first; otherwise the flag is set directly so that
			// CaptureSelection and CaptureSheet(false) act on the selection.
			bool wasActive = selectionActive;
			// Merge the active selection into the sheet
			if (selectionActive)
				image = CaptureSheet(true);
			else
				selectionActive = true;

			// The whole sheet is lifted, so image becomes a plain sheet-coloured bitmap.
			selectionRect = new Rectangle(sheet.X, sheet.Y, sheet.Width, sheet.Height);
			selectionImage = CaptureSelection();
			image = CaptureSheet(false);
			UpdateSelectionDraggers();
			Invalidate();

			if (!wasActive)
				if (SelectionChanged != null)
					SelectionChanged(this, new SelectionEventArgs(selectionActive));
		}

		public void Crop()
		{
			// Only image is blanked; the selection bitmap and its rectangle remain, so afterwards
			// only the selected content is left on the sheet.
			if (selectionActive)
			{
				// Replace the image with a blank sheet.
				image = BlankSheet();
				Invalidate();
			}
		}

		/// <summary>
		/// Left and top edges are clamped between the sheet edge and two pixels before the opposite
		/// edge, and width or height is recomputed to keep the opposite edge fixed. Right and
		/// bottom edges change only size, clamped to at least 2 and to the sheet's far edge.
		/// Example, handle 0: selectionRect (20,20,50,40) and mouse (10,30) give (10,30,60,30).
		/// </summary>
		private void UpdateSelectionStretchedRect(Point mouse)
		{
			switch (selectionMarginDragging)
			{
				case 0: //0, 0
					if (mouse.X < sheet.X)
						selectionStretchRect.X = sheet.X;
					else if (mouse.X > selectionRect.Right - 2)
						selectionStretchRect.X = selectionRect.Right - 2;
					else
						selectionStretchRect.X = mouse.X;

					if (mouse.Y < sheet.Y)
						selectionStretchRect.Y = sheet.Y;
					else if (mouse.Y > selectionRect.Bottom - 2)
						selectionStretchRect.Y = selectionRect.Bottom - 2;
					else
						selectionStretchRect.Y = mouse.Y;

					selectionStretchRect.Width = selectionRect.Right - selectionStretchRect.X;
					selectionStretchRect.Height = selectionRect.Bottom - selectionStretchRect.Y;
					break;
				case 1: //Middle, 0
					if (mouse.Y < sheet.Y)
						selectionStretchRect.Y = sheet.Y;
					else if (mouse.Y > selectionRect.Bottom - 2)
						selectionStretchRect.Y = selectionRect.Bottom - 2;
					else
						selectionStretchRect.Y = mouse.Y;

					selectionStretchRect.Height = selectionRect.Bottom - selectionStretchRect.Y;
					break;
				case 2: //Right, 0
					if (mouse.X <= selectionRect.X)
						selectionStretchRect.Width = 2;
					else if (mouse.X > sheet.Right)
						selectionStretchRect.Width = sheet.Right - selectionRect.X;
					else
						selectionStretchRect.Width = mouse.X - selectionRect.X;

					if (mouse.Y < sheet.Y)
						selectionStretchRect.Y = sheet.Y;
					else if (mouse.Y > selectionStretchRect.Bottom - 2)
						selectionStretchRect.Y = selectionRect.Bottom - 2;
					else
						selectionStretchRect.Y = mouse.Y;

					selectionStretchRect.Height = selectionRect.Bottom - selectionStretchRect.Y;
					break;
				case 3: //Right, Middle
					if (mouse.X <= selectionRect.X)
						selectionStretchRect.Width = 2;
					else if (mouse.X > sheet.Right)
						selectionStretchRect.Width = sheet.Right - selectionRect.X;
					else
						selectionStretchRect.Width = mouse.X - selectionRect.X;
					break;
				case 4: //Right, Bottom
					if (mouse.X <= selectionRect.X)
						selectionStretchRect.Width = 2;
					else if (mouse.X > sheet.Right)
						selectionStretchRect.Width = sheet.Right - selectionRect.X;
					else
						selectionStretchRect.Width = mouse.X - selectionRect.X;

					if (mouse.Y <= selectionRect.Y)
						selectionStretchRect.Height = 2;
					else if (mouse.Y > sheet.Bottom)
						selectionStretchRect.Height = sheet.Bottom - selectionRect.Y;
					else
						selectionStretchRect.Height = mouse.Y - selectionRect.Y;
					break;
				case 5: //Middle, Bottom
					if (mouse.Y <= selectionRect.Y)
						selectionStretchRect.Height = 2;
					else if (mouse.Y > sheet.Bottom)
						selectionStretchRect.Height = sheet.Bottom - selectionRect.Y;
					else
						selectionStretchRect.Height = mouse.Y - selectionRect.Y;
					break;
				case 6: //Left, Bottom
					if (mouse.X < sheet.X)
						selectionStretchRect.X = sheet.X;
					else if (mouse.X > selectionRect.Right - 2)
						selectionStretchRect.X = selectionRect.Right - 2;
					else
						selectionStretchRect.X = mouse.X;

					if (mouse.Y <= selectionRect.Y)
						selectionStretchRect.Height = 2;
					else if (mouse.Y > sheet.Bottom)
						selectionStretchRect.Height = sheet.Bottom - selectionRect.Y;
					else
						selectionStretchRect.Height = mouse.Y - selectionRect.Y;

					selectionStretchRect.Width = selectionRect.Right - selectionStretchRect.X;
					break;
				case 7: //Left, Middle
					if (mouse.X < sheet.X)
						selectionStretchRect.X = sheet.X;
					else if (mouse.X > selectionRect.Right - 2)
						selectionStretchRect.X = selectionRect.Right - 2;
					else
						selectionStretchRect.X = mouse.X;

					selectionStretchRect.Width = selectionRect.Right - selectionStretchRect.X;
					break;
			}
		}
	}
}
