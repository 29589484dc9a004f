/*
 * Sets up a small form titled Print with no control box, maximize or minimize buttons, hidden from
 * the taskbar and owned by the caller's form.
 */
using System.Windows.Forms;

namespace PreviewControls
{
	/// <summary>
	/// Summary description for PrinterChooser.
	/// </summary>
	public class PrinterChooser : System.Windows.Forms.Form
	{
		public PrinterChooser(Form owner)
		{
			this.Text = "Print";
			ControlBox = false;
			MaximizeBox = false;
			MinimizeBox = false;
			ShowInTaskbar = false;
			// An owned form stays in front of its owner and is minimized and closed along with it.
			Owner = owner;
		}
	}
}
