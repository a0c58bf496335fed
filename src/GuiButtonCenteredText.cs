using AdvanceMath;

namespace TE
{
	public class GuiButtonCenteredText : GuiButton
	{
		/// <summary>
		///                 Name of the button.
		/// </summary>
		private				string			text;
        /// <summary>
        ///                 Name of the button when button gets selected. NOT IN USE YET
        /// </summary>
        private				string			textSelected;

		/// <summary>
		///                 Number of character in text. (Currently no prosess to change this so does nothing.)
		/// </summary>
		private				int				charNum;
		/// <summary>
		///                 Number of highlighted character in text. (Currently no prosess to change this so does nothing.)
		/// </summary>
		private				int				highlightCharNum;
		/// <summary>
		///                 Mouse highlighting level.
		/// </summary>
		private				float			highlightLerp;
		/// <summary>
		///                 How much a button has been scaled. (Currently static so does nothing.)
		/// </summary>
		private				float			lerpedScale;
		/// <summary>
		///                 Current text color
		/// </summary>
		private				ColorF			lerpedColorText;

        /// <summary>
        ///                 X, Y, Z position of text. NOT IN USE YET
        /// </summary>
        private				Vector3D		textPosition;

		public				bool			RenderDofMask;

		/// <summary>
		///                 How fast the fading of labels when they are selected.
		/// </summary>
		private				float			colorLerpUpChangeSpeed = 6.0f;
		/// <summary>
		///                 How fast the fading of labels when they are deselected.
		/// </summary>
		private				float			colorLerpDownChangeSpeed = 1.0f;

		/// <summary>
		///                 Maximum value of scaling.
		/// </summary>
		private				float			scaleLerpMax = 1.03f;



		/// <summary>
		///                 Contains which buttons where pressed last update.
		/// </summary>
		private				MouseState		mouse;
		private				KeyboardState	keyboard;

		/// <summary>
		///                 Is button being hovered on.
		/// </summary>
		private				bool			isSelected;

		/// <summary>
		///                 Pointer to button style.
		/// </summary>
		private readonly	GuiStyle		style = GuiManager.CurrentGuiStyle;
		private	readonly	ITexture		texDofMask = GraphicsManager.GetTexture( "menudofmask" );

        private float audioPitch;

        public GuiButtonCenteredText( string text, Vector3D position, GuiWidget parent, float audioPitch ) : this( text, position, parent, audioPitch, 1.0f ) { }
        public GuiButtonCenteredText( string text, Vector3D position, GuiWidget parent, float audioPitch, float scale )
        :	base( text, new Vector3D( position.X - GuiManager.CurrentGuiStyle.buttonTextStyleBig.GetWidth( text ) * 0.5f * scale, position.Y, position.Z ), parent, audioPitch, scale )
		{
            this.textPosition = position;
            this.text = text;
            this.textSelected = text;
        }

        public override Vector3D GetMagnetAttractorPositionEnter()
        {
            return base.position + Size() * 0.5f;
        }

        public override Vector3D GetMagnetAttractorPositionLeave()
        {
            return base.position + Size() * 0.5f;
        }
    }
}
