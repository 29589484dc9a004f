/*
 * Defines the argument and delegate for SelectionChanged; Value reports whether a selection is
 * live after the change.
 */
using System;
using System.Windows.Forms;
using System.Drawing.Drawing2D;

namespace PreviewControls
{
	public class SelectionEventArgs : EventArgs
	{
		private bool haveSelection;
		public bool Value
		{
			get
			{
				return haveSelection;
			}
		}

		public SelectionEventArgs(bool haveSelection)
		{
			this.haveSelection = haveSelection;
		}
	}

	public delegate void SelectionEventHandler(object sender, SelectionEventArgs e);
}
