/*
 * Defines a class with nothing but an empty public constructor.
 */
namespace TE {
	using System.Drawing.Design;
	using System.Windows.Forms;
	using System.Windows.Forms.Design;


	public class EscapedStringEditor {
		public EscapedStringEditor() {
		}
	}
}
