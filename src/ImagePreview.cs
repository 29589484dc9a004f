/*
 * Shows one image as a fixed 102 by 102 pixel tile with a scaled, centred thumbnail, and lets a
 * group of tiles share one selection through a list the caller passes to each tile. Setting Image
 * builds the thumbnail, sets a size tooltip and saves a bitmap copy in the temp directory, which
 * the Image getter reloads on each read. Mouse clicks and keyboard focus both go through
 * SetSelected, which updates the shared list and raises SelectionChanged. The selection border
 * takes the highlight colour only while the top-level form is active; this is tracked through that
 * form's Activated and Deactivate events, hooked whenever the parent changes.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.IO;
using System.Drawing.Imaging;
using System.Collections.Generic;

namespace PreviewControls
{
	public class ImagePreview : Control
	{
		private List<ImagePreview> previewList;
		/// <summary>
		/// Shared with the other tiles and changed only through SetSelected, so it holds the tiles
		/// that are selected now.
		/// </summary>
		private List<ImagePreview> selectedList;
		private ToolTip tooltip;
		private string filename;
		private Form parentForm;
		private Image thumbnail;
		private Size imageSize;
		/// <summary>
		/// Set by OnMouseDown just before Focus, so OnGotFocus can tell a click from keyboard
		/// focus; OnGotFocus clears it.
		/// </summary>
		private bool focusByClick;
		private int previewId;
		private bool selected;
		private Color borderColor;

		private bool activeForm = true;
		private string dirTmp = "temp";

		/// <summary>
		/// Inner area inside the widest border, set in OnResize; with the 102 pixel size it is (3,
		/// 3, 96, 96).
		/// </summary>
		private Rectangle thumbArea = new Rectangle(0, 0, 0, 0);
		/// <summary>
		/// Where the thumbnail is drawn inside thumbArea, scaled to fit and centred by
		/// GetThumbRect.
		/// </summary>
		private RectangleF thumbRect = new RectangleF(0, 0, 0, 0);

		/// <summary>
		/// Also sets how far thumbArea is inset from the edge, so a thick selected border never
		/// covers the thumbnail.
		/// </summary>
		private int selectedBorderWidth = 3;
		
		public event SelectionEventHandler SelectionChanged;
		
		// =============

		public ImagePreview(List<ImagePreview> list, List<ImagePreview> selectList, string dirTmp, int id)
		{
			this.borderColor = Color.LightGray;
			// Equal minimum, maximum and current sizes keep every tile the same size, whatever its
			// layout.
			Size size = new Size(102, 102);
			this.MaximumSize = size;
			this.MinimumSize = size;
			this.Size = size;
			
			this.previewList = list;
			this.selectedList = selectList;
			this.previewId = id;

			this.tooltip = new ToolTip();
			// Tooltip delays are in milliseconds.
			tooltip.AutoPopDelay = 5000;
			tooltip.InitialDelay = 1000;
			tooltip.ReshowDelay = 500;
			tooltip.ShowAlways = true;
			
			// Selectable lets the tile take keyboard focus, which OnGotFocus turns into a
			// selection.
			this.SetStyle(ControlStyles.Selectable | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);

			this.dirTmp = dirTmp;
		}
		
		public ImagePreview(List<ImagePreview> list, List<ImagePreview> selList, Image image, string dirTmp, int id) : this(list, selList, dirTmp, id)
		{			
			// The caller keeps the image; the setter only reads it to build the thumbnail and the
			// saved copy.
			this.Image = image;
		}
	
		public ImagePreview(List<ImagePreview> list, List<ImagePreview> selList, string imagePath, string dirTmp, int id) : this(list, selList, dirTmp, id)
		{
			// The setter keeps a thumbnail and a saved copy, so the loaded file is released at once.
			using(Image image = Image.FromFile(imagePath))
				this.Image = image;
		}
		
		// =============

		private bool ActiveForm
		{
			get { return this.activeForm; }
			set
			{
				// Repaints only on a real change, since the border colour depends on this value.
				if(value != this.activeForm)
				{
					this.activeForm = value;
					Invalidate();
				}
			}
		}

		public int Id
		{
			get { return previewId; }
		}

		private Form ParentForm
		{
			set {
				// Returning early on the same form stops the handlers from being added twice.
				if (this.parentForm == value)
					return;

				if (null != this.parentForm)
				{
					this.parentForm.Activated -= new EventHandler(FormActivated);
					this.parentForm.Deactivate -= new EventHandler(FormDeactivated);
				}
				this.parentForm = value;
				if (null != this.parentForm)
				{
					this.parentForm.Activated += new EventHandler(FormActivated);
					this.parentForm.Deactivate += new EventHandler(FormDeactivated);
				}
			}
		}


		public Image Image
		{
			get {
				// Each read loads a new Image from the saved copy, and that object belongs to the
				// caller.
				return Image.FromFile(this.filename);
			}
			set
			{
				// The old thumbnail is released before it is replaced.
				if (this.thumbnail != null)
					this.thumbnail.Dispose();

				if (value != null)
				{
					this.imageSize = value.Size;
					// Uses the current thumbArea, so the thumbnail takes the scale of the tile's
					// present size; the thumbnail size is then cut to whole pixels.
					this.thumbRect = this.GetThumbRect(this.thumbArea);
					this.thumbnail = value.GetThumbnailImage((int)this.thumbRect.Width, (int)this.thumbRect.Height, new Image.GetThumbnailImageAbort(ThumbnailCallback), System.IntPtr.Zero);
					this.tooltip.SetToolTip(this, "Size: " + value.Width + " x " + value.Height);

                    // The name joins the current file time with the thumbnail's hash code and ends
                    // in .bmp.
                    this.filename = Path.Combine(this.dirTmp, DateTime.Now.ToFileTime() + "-" + this.thumbnail.GetHashCode() + ".bmp");

				    // If a file with that name is there already, it is kept and not overwritten.
				    if(!File.Exists(this.filename)) {
					    value.Save(this.filename, ImageFormat.MemoryBmp);
				    }
				}
				else
				{
					this.thumbnail = null;
				}
				this.Invalidate();
			}
		}

		private bool ThumbnailCallback()
		{
			// Returning false tells GetThumbnailImage never to abort.
			return false;
		}

		public Image Thumbnail
		{
			get { return this.thumbnail; }
		}

		public bool Selected
		{
			get { return this.selected; }
		}

		public void SetSelected(bool value, bool removeOthers) {
			// Selecting with removeOthers deselects every other tile, also when this one was
			// selected already; each call removes its tile from selectedList.
			if(value && removeOthers)
			{
				// Iterates over a copy, because each deselected tile removes itself from the list
				// during the loop.
				foreach(ImagePreview other in this.selectedList.ToArray())
					if(other != this)
						other.SetSelected(false, false);
			}

			// Otherwise nothing happens when the state is unchanged, so no event fires and the list
			// never gets the same tile twice.
			if(this.selected != value)
			{
				this.selected = value;

				if(value)
				{
					this.selectedList.Add(this);
				}
				else
					this.selectedList.Remove(this);
				
				this.Invalidate();
				this.OnSelectionChanged(new SelectionEventArgs(value));

			}
		}

		public Color BorderColor
		{
			get { return this.borderColor; }
			set { this.borderColor = value; this.Invalidate(); }
		}

		// === PAINTER ===

		protected override void OnPaint(PaintEventArgs pea)
		{
			Graphics g = pea.Graphics;

			// border
			Color borderColor = this.Paint_ChooseBorderColor();
			// A selected tile gets a 3 pixel pen and an unselected one a 1 pixel pen, each paired
			// with its own rectangle below.
			Pen borderPen = new Pen(borderColor, this.Selected ? this.selectedBorderWidth : 1);
			Rectangle borderRect = this.Paint_ChooseBorderRectangle();
			g.DrawRectangle(borderPen, borderRect);
			borderPen.Dispose();

			// thumbnail
			if(this.Thumbnail != null)
				g.DrawImage(this.Thumbnail, thumbRect);

			//focus
			if(this.Focused)
			{
				Pen focusedPen = new Pen(Color.Black, 1);
				// Shrunk by one pixel so the dotted right and bottom edges stay inside thumbArea.
				Rectangle rectangle = new Rectangle(this.thumbArea.X, this.thumbArea.Y, this.thumbArea.Width - 1, this.thumbArea.Height - 1);
				focusedPen.DashStyle = System.Drawing.Drawing2D.DashStyle.Dot;
				g.DrawRectangle(focusedPen, rectangle);
				focusedPen.Dispose();
			}
		}

		private Color Paint_ChooseBorderColor()
		{
			// A selected tile in an inactive form falls back to BorderColor, so only the active
			// window shows the highlight.
			if(this.Selected && this.ActiveForm)
				return SystemColors.MenuHighlight;

			return this.BorderColor;
		}

		private Rectangle Paint_ChooseBorderRectangle()
		{
			if(this.Selected)
				return new Rectangle(1, 1, this.ClientSize.Width-(this.selectedBorderWidth), this.ClientSize.Height-(this.selectedBorderWidth));
			else
			{
				// For 102 pixels borderDouble is 5, giving (2, 2, 97, 97), a 1 pixel line just
				// outside thumbArea.
				int borderDouble = 2*(this.selectedBorderWidth-1) + 1;
				return new Rectangle(this.selectedBorderWidth-1, this.selectedBorderWidth-1, this.ClientRectangle.Width-borderDouble, this.ClientRectangle.Height-borderDouble);
			}

		}
		
		// ==================

		private Rectangle GetInnerArea()
		{
			int borderDouble = this.selectedBorderWidth * 2;
			return new Rectangle(this.selectedBorderWidth, this.selectedBorderWidth, this.ClientRectangle.Width - borderDouble, this.ClientRectangle.Height - borderDouble);
		}

		private RectangleF GetThumbRect(Rectangle containingRect)
		{
			float thumbnailWidth = this.imageSize.Width;
			float thumbnailHeight = this.imageSize.Height;
			float aspectRatio, containerAspectRatio;

			// Only images larger than the container are scaled down; smaller ones keep their own
			// size and are just centred.
			if (thumbnailWidth > containingRect.Width || thumbnailHeight > containingRect.Height)
			{
				aspectRatio = (float)this.imageSize.Width / this.imageSize.Height;
				containerAspectRatio = (float)containingRect.Width / containingRect.Height;

				if (containerAspectRatio == aspectRatio)
				{
					// == the same
					thumbnailWidth = containingRect.Width;
					thumbnailHeight = containingRect.Height;
				}
				else if (containerAspectRatio > aspectRatio)
				{
					// container is horizontally "wider"
					thumbnailHeight = containingRect.Height;
					thumbnailWidth = thumbnailHeight * aspectRatio;
				}
				else // containerAspectRatio < aspectRatio
				{
					// image is horizontally "wider"
					thumbnailWidth = containingRect.Width;
					// Example: a 400 by 200 image in (3, 3, 96, 96) has aspect 2 against 1, so it
					// becomes 96 by 48.
					thumbnailHeight = thumbnailWidth / aspectRatio;
				}
			}

			float x = containingRect.X;
			float y = containingRect.Y;

			if (thumbnailWidth < containingRect.Width)
				x += (containingRect.Width - thumbnailWidth)/2;

			if (thumbnailHeight < containingRect.Height)
				y += (containingRect.Height - thumbnailHeight)/2;

			return new RectangleF(x, y, thumbnailWidth, thumbnailHeight);
		}
		
		// ==========================

		protected virtual void OnSelectionChanged(SelectionEventArgs e)
		{
			if(this.SelectionChanged != null)
				this.SelectionChanged(this, e);
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown(e);
			// Read before Focus, so a Ctrl click toggles the state the tile had when it was
			// pressed.
			bool wasSelected = this.Selected;

			if(!this.Focused)
			{
				this.focusByClick = true;
				this.Focus();
			}

			// Only Ctrl alone toggles this tile and leaves the others; any other click, Ctrl+Shift
			// included, makes this the only selected tile.
			if(Control.ModifierKeys == Keys.Control)
				this.SetSelected(!wasSelected, false);
			else
				this.SetSelected(true, true);
		}

		protected override void OnResize(EventArgs e)
		{
			base.OnResize(e);
			// The thumbnail bitmap is not rebuilt here; only its drawing rectangle moves, and
			// DrawImage scales it.
			this.thumbArea = this.GetInnerArea();
			if(this.thumbnail != null)
				this.thumbRect = GetThumbRect(this.thumbArea);

			this.Invalidate();
		}

		protected override void OnGotFocus(EventArgs e)
		{
			base.OnGotFocus(e);
			// A press gives the focus before OnMouseDown runs under Mono: a held button means a click.
			if(this.focusByClick || Control.MouseButtons != MouseButtons.None)
				this.focusByClick = false;
			else // deselect others: focus was set by tab/arrow key
			{
				// Keyboard focus selects this tile alone, or adds it to the selection while Ctrl
				// alone is held.
				if(Control.ModifierKeys != Keys.Control)
					this.SetSelected(true, true);
				else
					this.SetSelected(true, false);
			}

			this.Invalidate();
		}

		protected override void OnLostFocus(EventArgs e)
		{
			base.OnLostFocus(e);
			this.Invalidate();
		}

		// ==========================

		protected void FormActivated(object sender, EventArgs e)
		{
			this.ActiveForm = true;
		}

		protected void FormDeactivated(object sender, EventArgs e)
		{
			this.ActiveForm = false;
		}

		protected override void OnParentChanged(EventArgs e)
		{
			base.OnParentChanged(e);

			try
			{
				// A top-level control that is no Form throws and is only logged; a null one
				// becomes null and unhooks the old form.
				this.ParentForm = (Form)this.TopLevelControl;
			}
			catch (InvalidCastException ex)
			{

				System.Console.WriteLine(ex.StackTrace);
			}
		}

		protected override void Dispose(bool disposing)
		{
			if(disposing)
				this.tooltip.Dispose();
			base.Dispose(disposing);
		}
		
	   
		public static string GetImageFormat(Image img)
		{
			string format;

			// Compares RawFormat GUIDs with the known formats and returns the matching
			// ImageFormat's name, or "unknown" when none match.
			if(img.RawFormat.Guid == ImageFormat.Jpeg.Guid)
				format = ImageFormat.Jpeg.ToString();
			else if(img.RawFormat.Guid == ImageFormat.Bmp.Guid)
				format = ImageFormat.Bmp.ToString();
			else if(img.RawFormat.Guid == ImageFormat.Gif.Guid)
				format = ImageFormat.Gif.ToString();
			else if(img.RawFormat.Guid == ImageFormat.Icon.Guid)
				format = ImageFormat.Icon.ToString();
			else if(img.RawFormat.Guid == ImageFormat.Png.Guid)
				format = ImageFormat.Png.ToString();
			else if(img.RawFormat.Guid == ImageFormat.Wmf.Guid)
				format = ImageFormat.Wmf.ToString();
			else if(img.RawFormat.Guid == ImageFormat.Exif.Guid)
				format = ImageFormat.Exif.ToString();
			else if(img.RawFormat.Guid == ImageFormat.Tiff.Guid)
				format = ImageFormat.Tiff.ToString();
			else if(img.RawFormat.Guid == ImageFormat.Emf.Guid)
				format = ImageFormat.Emf.ToString();
			else
				format = "unknown";

			return format;
		}
    }
}
