using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace PreviewControls
{
	/// <summary>
	/// Composer di immagini
	/// </summary>
	public class ImageComposer : System.Windows.Forms.Form
	{
		private ImageComposerBox icBox;
		// pannello contenente l'immagine e il bordo di selezione
		private System.Windows.Forms.Panel mainPanel;
		// menu
		private System.Windows.Forms.ToolStrip toolBar;
		// classe per il salvataggio di immagini
		private System.Windows.Forms.SaveFileDialog saveDlg;
		private System.Windows.Forms.ToolStripMenuItem miSave;
		private System.Windows.Forms.ToolStripMenuItem miClose;
		private System.Windows.Forms.ToolStripMenuItem miCut;
		private System.Windows.Forms.ToolStripMenuItem miCopy;
		private System.Windows.Forms.ToolStripMenuItem miPaste;
		private System.Windows.Forms.ToolStripMenuItem miRemove;
		private System.Windows.Forms.ToolStripMenuItem miRestore;
		private System.Windows.Forms.ToolStripMenuItem miCrop;
		private System.Windows.Forms.ToolStripButton tsbSave;
		private System.Windows.Forms.ToolStripButton tsbCut;
		private System.Windows.Forms.ToolStripButton tsbCopy;
		private System.Windows.Forms.ToolStripButton tsbRemove;
		private System.Windows.Forms.ToolStripButton tsbRestore;
		private System.Windows.Forms.ToolStripButton tsbCrop;

		// editor di immagini
		public ImageComposer(List<Image> imgList)
		{
			// ImageComposer
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(409, 329);
			this.Name = "ImageComposer";
			this.Text = "ImageComposer";
			this.ResumeLayout(false);

			#region Loaded from InitializeComponent()...
			Icon = new Icon(GetType(), "Icons.Image.ico");
		
			#region Aggiunta dei controlli
			// pannello immagine con scrollbars
			mainPanel = new System.Windows.Forms.Panel();
			mainPanel.AutoScroll = true;
			mainPanel.Dock = DockStyle.Fill;
			mainPanel.BackColor = System.Drawing.Color.WhiteSmoke;
			mainPanel.Parent = this;
			// creazione editor immagini
			icBox = new ImageComposerBox(imgList, mainPanel);
			icBox.Dock = DockStyle.Fill;
			#endregion

			#region Aggiunta del menu
			CreateMenuAndToolBar();

			#endregion

			#endregion
		
		
		
		}

		protected override void OnLoad(System.EventArgs e)
		{
			base.OnLoad(e);
			#region Loaded from InitializeComponent()...
			/// evento cambio selezione
			icBox.SelectionChanged += new SelectionEventHandler(icBox_SelectionChanged);
		
			#endregion
		}

        // --------------------------------------------------------------------
        #region Private methods
        // --------------------------------------------------------------------

        // --------------------------------------------------------------------
        #region Creazione dei Menu

        protected void CreateContextMenu()
        {
            ContextMenuStrip = new ContextMenuStrip();
            ContextMenuStrip.Items.Add(miSave);
            ContextMenuStrip.Items.Add(new ToolStripSeparator());
            ContextMenuStrip.Items.Add(miClose);
        }

        protected void CreateMenuAndToolBar()
        {
            Bitmap saveIco = new Bitmap(GetType(), "Icons.Save.gif");
            Bitmap cutIco = new Bitmap(GetType(), "Icons.Cut.gif");
            Bitmap copyIco = new Bitmap(GetType(), "Icons.Copy.gif");
            Bitmap pasteIco = new Bitmap(GetType(), "Icons.Paste.gif");
            Bitmap removeIco = new Bitmap(GetType(), "Icons.Remove.gif");
            Bitmap cropIco = new Bitmap(GetType(), "Icons.Crop.gif");

            // toolbar
            toolBar = new ToolStrip();
            toolBar.Parent = this;
            toolBar.Dock = DockStyle.Bottom;
            toolBar.ItemClicked += toolBar_ItemClicked;

            #region Definizione menu principale
            MenuStrip mainMenu = new MenuStrip();
            mainMenu.BackColor = System.Drawing.Color.FromArgb(213, 231, 253);

            // File
            ToolStripMenuItem fileMi = new ToolStripMenuItem("&File");
            mainMenu.Items.Add(fileMi);

            // Edit
            ToolStripMenuItem edit = new ToolStripMenuItem("&Edit");
            edit.DropDownOpening += (new System.EventHandler(edit_DropDownOpening));
            mainMenu.Items.Add(edit);

            // Tools
            ToolStripMenuItem tools = new ToolStripMenuItem("&Tools");
            mainMenu.Items.Add(tools);

            this.Controls.Add(mainMenu);
            #endregion


            #region ----------------- - Menu FILE ---------------------------- -

            // salva con nome
            miSave = new ToolStripMenuItem("&Save as", saveIco);
            miSave.ShortcutKeys = Keys.Control | Keys.S;
            miSave.Click += (new System.EventHandler(miSave_Click));
            fileMi.DropDownItems.Add(miSave);

            // esci
            miClose = new ToolStripMenuItem("Close");
            miClose.Click += (new System.EventHandler(miClose_Click));
            miClose.ShortcutKeyDisplayString = "ALT+F4";
            fileMi.DropDownItems.Add(miClose);

            #endregion

            #region ------------- - Menu EDIT - -------------------------------

            // taglia
            miCut = new ToolStripMenuItem("Cut", cutIco);
            miCut.Click += new System.EventHandler(miCut_Click);
            miCut.ShortcutKeys = Keys.Control | Keys.X;
            edit.DropDownItems.Add(miCut);

            // copia
            miCopy = new ToolStripMenuItem("Copy", copyIco);
            miCopy.Click += new System.EventHandler(miCopy_Click);
            miCopy.ShortcutKeys = Keys.Control | Keys.C;
            edit.DropDownItems.Add(miCopy);

            // incolla
            miPaste = new ToolStripMenuItem("Paste", pasteIco);
            miPaste.Click += (new System.EventHandler(miPaste_Click));
            miPaste.ShortcutKeys = Keys.Control | Keys.V;
            edit.DropDownItems.Add(miPaste);

            // separatore
            edit.DropDownItems.Add(new ToolStripSeparator());

            miRemove = new ToolStripMenuItem("Remove", removeIco);
            miRemove.Click += new System.EventHandler(miRemove_Click);
            miRemove.ShortcutKeys = Keys.Delete;
            edit.DropDownItems.Add(miRemove);
            #endregion

            #region ------------ - Menu Tools - -------
            // taglia
            miCrop = new ToolStripMenuItem("Crop", cropIco);
            miCrop.Click += new System.EventHandler(miCrop_Click);
            miCrop.ShortcutKeys = Keys.Control | Keys.Delete;
            tools.DropDownItems.Add(miCrop);

            miRestore = new ToolStripMenuItem("Align images");
            miRestore.Click += (new System.EventHandler(miRestore_Click));
            miRestore.ShortcutKeys = Keys.Control | Keys.R;
            tools.DropDownItems.Add(miRestore);

            #endregion

            // attacco il menu principale
            MainMenuStrip = mainMenu;
            mainMenu.Dock = DockStyle.Top;

            #region Barra degli strumenti

            // pulsante salva
            tsbSave = new ToolStripButton(saveIco);
            tsbSave.Tag = miSave;
            toolBar.Items.Add(tsbSave);

            toolBar.Items.Add(new ToolStripSeparator());

            // pulsante taglia
            tsbCut = new ToolStripButton(cutIco);
            tsbCut.Tag = miCut;
            toolBar.Items.Add(tsbCut);

            // pulsante copia
            tsbCopy = new ToolStripButton(copyIco);
            tsbCopy.Tag = miCopy;
            toolBar.Items.Add(tsbCopy);

            // pulsante remove
            tsbRemove = new ToolStripButton(removeIco);
            tsbRemove.Tag = miRemove;
            toolBar.Items.Add(tsbRemove);

            toolBar.Items.Add(new ToolStripSeparator());

            // pulsante crop
            tsbCrop = new ToolStripButton(cropIco);
            tsbCrop.Tag = miCrop;
            toolBar.Items.Add(tsbCrop);

            // pulsante restore
            tsbRestore = new ToolStripButton("Align");
            tsbRestore.Tag = miRestore;
            toolBar.Items.Add(tsbRestore);

            #endregion
        }


        #endregion
        // ----------------------------------------------------------------

        private void edit_DropDownOpening(object sender, EventArgs e)
        {
            miPaste.Enabled = Clipboard.ContainsImage();
        }

        // evento clic salva come
        private void miSave_Click(object sender, System.EventArgs e)
        {
            Save();
        }

        // evento clic esci
        private void miClose_Click(object sender, System.EventArgs e)
        {
            Close();
        }

        // evento clic taglia
        private void miCut_Click(object sender, System.EventArgs e)
        {
            Image selection = icBox.GetSelection(true);
            if (selection != null)
            {	// copia l'immagine tagliata negli appunti
                Clipboard.SetImage(selection);
            }
        }

        // evento clic copia
        private void miCopy_Click(object sender, System.EventArgs e)
        {
            Image selection = icBox.GetSelection(false);
            if (selection != null)
            {	// copia l'immagine negli appunti
                Clipboard.SetImage(selection);
            }
        }

        // evento clic incolla
        private void miPaste_Click(object sender, System.EventArgs e)
        {	// copia gli appunti nella casella
            icBox.Paste(Clipboard.GetImage());
        }

        // evento clic rimuovi immagine
        private void miRemove_Click(object sender, System.EventArgs e)
        {
            icBox.RemoveSelection();
        }

        // evento richiesta ritaglio
        private void miCrop_Click(object sender, System.EventArgs e)
        {
            icBox.Crop();
        }

        // evento richiesta ripristino
        private void miRestore_Click(object sender, System.EventArgs e)
        {
            icBox.Restore();
        }
		
		private void icBox_SelectionChanged(object sender, SelectionEventArgs e)
		{
			// cut
			miCut.Enabled = e.Value;
			miCopy.Enabled = e.Value;
			miRemove.Enabled = e.Value;
			miCrop.Enabled = e.Value;
			
			// tool bar
			tsbCut.Enabled = e.Value;
			tsbCopy.Enabled = e.Value;
			tsbRemove.Enabled = e.Value;
			tsbCrop.Enabled = e.Value;
		}

		/// <summary>
		/// clic su un pulsante della tool bar
		/// </summary>
		private void toolBar_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
		{
			// ItemClicked comes for the separators too, and they click nothing.
			ToolStripButton ts = e.ClickedItem as ToolStripButton;
			if (ts == null) return;
			((ToolStripMenuItem)ts.Tag).PerformClick();
		}

		// --------------------------------------------------------------------
		#endregion

		// --------------------------------------------------------------------

		// deallocazione risorse
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				icBox.Dispose();
				mainPanel.Dispose();
				toolBar.Dispose();
				if(saveDlg!=null)
					saveDlg.Dispose();
			}
			base.Dispose( disposing );
		}

		// --------------------------------------------------------------------

		protected void Save()
		{
			if(saveDlg==null)
			{	// inizializzazione dialogo di salvataggio
				saveDlg = new SaveFileDialog();
				saveDlg.InitialDirectory = Environment.GetFolderPath(System.Environment.SpecialFolder.MyPictures);
				saveDlg.Title = "Save image as...";
				saveDlg.RestoreDirectory = true;
				saveDlg.AddExtension = true;
				saveDlg.Filter = "Windows Bitmap (*.bmp)|*.bmp|Graphics Interchange Format (*.gif)|*.gif|JPEG File Interchange Format (*.jpg)|*.jpg;*.jpeg;*.jfif|Portable Network Graphics (*.png)|*.png|Tagged Image File Format (*.tif)|*.tif;*.tiff";
				saveDlg.OverwritePrompt = true;
			}

			// visualizza il dialogo e salva solo se riceve OK
			if(saveDlg.ShowDialog(this)==DialogResult.OK)
			{	// formato scelto
				int n = saveDlg.FilterIndex-1;
				string fileName = saveDlg.FileName;
#if DEBUG
				Console.WriteLine(string.Concat("salva: ",fileName));
#endif

				try
				{
					switch(n)
					{
						case 0:
							icBox.Image.Save(fileName,System.Drawing.Imaging.ImageFormat.Bmp);
							break;

						case 1:
							icBox.Image.Save(fileName,System.Drawing.Imaging.ImageFormat.Gif);
							break;

						case 2:
							icBox.Image.Save(fileName,System.Drawing.Imaging.ImageFormat.Jpeg);
							break;

						case 3:
							icBox.Image.Save(fileName,System.Drawing.Imaging.ImageFormat.Png);
							break;

						case 4:
							icBox.Image.Save(fileName,System.Drawing.Imaging.ImageFormat.Tiff);
							break;
					}
				}
				catch(Exception ex)
				{	// stampa stack removibile
					Console.WriteLine(ex.StackTrace);
					string msg = "Impossibile salvare l'immagine.\nProvare a salvare l'immagine in un altro formato\noppure controllare i permessi di scrittura\ne che ci sia spazio sufficiente su disco";
					MessageBox.Show(this,msg,"Save as...",MessageBoxButtons.OK,MessageBoxIcon.Exclamation);
				}
			}
		}
    }
}
