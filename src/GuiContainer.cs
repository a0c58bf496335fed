/*
 * Abstract GuiWidget base that adds a settable ReleasesFocusEasily flag, nothing else.
 */
using AdvanceMath;

namespace TE
{
	public abstract class GuiContainer : GuiWidget
	{
		public GuiContainer (Vector3D position, Vector2D dimensions, GuiWidget parent) : base(position, dimensions, parent)
		{
		}
		
		public bool ReleasesFocusEasily { get; set; }
	}
}
