/*
 * Declares immutable argument classes and delegates for preview events, carrying either a count or
 * an opened preview's index. SelectedPreviewCountHandler reuses PreviewCountEventArgs, so its
 * handlers also read PreviewCount.
 */
using System;
using System.Windows.Forms;

namespace PreviewControls
{
	#region PreviewCount event

	public class PreviewCountEventArgs : EventArgs
	{
		private int previewCount;
		public int PreviewCount
		{
			get
			{
				return previewCount;
			}
		}

		public PreviewCountEventArgs(int previewCount)
		{
			this.previewCount = previewCount;
		}
	}

	public delegate void PreviewCountHandler(object sender, PreviewCountEventArgs e);

	#endregion

	#region PreviewOpen event

	public class PreviewOpenEventArgs : EventArgs
	{
		private int previewIndex;
		public int PreviewIndex
		{
			get
			{
				return previewIndex;
			}
		}

		public PreviewOpenEventArgs(int previewIndex)
		{
			this.previewIndex = previewIndex;
		}
	}

	public delegate void PreviewOpenHandler(object sender, PreviewOpenEventArgs e);

	#endregion

	#region SelectedPreviewCount event

	public delegate void SelectedPreviewCountHandler(object sender, PreviewCountEventArgs e);

	#endregion
}
