using AdvanceMath;

namespace TE
{
    /// <summary>
    /// Defines a button that can be pressed and has an onClicked Event.
    /// </summary>
    public class GuiButton : GuiWidget
    {
        #region "Constants"
        private const float DOUBLECLICK_THRESHOLD = 0.4f;
        #endregion
        #region "Events"
        public event GuiButtonClickDelegate OnClicked;
        public event GuiButtonClickDelegate OnDoubleClicked;
        #endregion
        #region "Variables"
        #region Private readonly variables
        private GuiStyle style = GuiManager.CurrentGuiStyle;
        private float colorLerpUpChangeSpeed = 6f;
        private float colorLerpDownChangeSpeed = 3.0f; 
        private float scaleLerpMax = 1.03f;

        private ITexture texDofMask = GraphicsManager.GetTexture("menudofmask"); 
        #endregion
        #region Private writable variables
        /// <summary>
        /// The base text of the button.
        /// </summary>
        private string text;

        /// <summary>
        /// The highlighted text of the button.
        /// </summary>
        private string textSelected;

        /// <summary>
        /// The TextStyle that is used to draw the text of the button.
        /// </summary>
        private ITextStyle buttonTextStyle;

        /// <summary>
        /// The character that is currently rendered. Changes over time.
        /// </summary>
        private int charNum;

        /// <summary>
        /// The character that is currently highlighted. Changes over time.
        /// </summary>
        private int highlightCharNum;

        /// <summary>
        /// Used to smoothen the color transition over time. Ranges from 0.0f to 1.0f.
        /// </summary>
        private float highlightLerp;

        /// <summary>
        /// The current scale that is lerped during highlighting.
        /// </summary>
        private float lerpedScale;

        /// <summary>
        /// The current text color that is calculated each frame.
        /// </summary>
        private ColorF lerpedColorText;

        /// <summary>
        /// The base scale that is set by the user.
        /// </summary>
        private float scale;

        public bool ShouldRenderDofMask;

        private MouseState mouse;
        private KeyboardState keyboard;

        private bool isSelected;
        
        private float secondsSinceLastClick;

        private bool toggledState;

        private Vector3D attractorPosition;
        #endregion
        #endregion
        #region "Properties"
        /// <summary>
        /// Checks whether the widget is selected or not.
        /// </summary>
        public bool IsSelected { get { return isSelected; } }

        /// <summary>
        /// A custom data stamp that the user can pass and assign to the button.
        /// Can be used to store and retrieve references to other objects AFTER
        /// the button got clicked.
        /// </summary>
        public int CustomData { get; set; }

        /// <summary>
        /// The pitch of the sound played, when selecting the button. 
        /// </summary>
     
        public float AudioPitch { get; set; }

        public bool HasOnClickEvent { get { return null != OnClicked; } }
        public bool HasOnDoubleClickEvent { get { return null != OnDoubleClicked; } }

        /// <summary>
        /// Sets the toggle property. This makes the button clickable only once.
        /// The button will remain highlighted then.
        /// </summary>
        public bool Toggleable { get; set; }

        /// <summary>
        /// Determines whether this button is a web link. If true, the Overlay will
        /// always get redrawn. This is because of a workaround, since Openglgdi
        /// cannot handle multithreaded rect updating.
        /// </summary>
        public bool IsWebLink { get; set; }

        /// <summary>
        /// Static variable describing, whether any web link is hovered or not.
        /// Used by the overlay draw method to redraw the complete overlay.
        /// </summary>
        public static bool IsWebLinkHovered{ get; set; }

        /// <summary>
        /// If true, this button will be drawn half visible
        /// </summary>
        public bool DrawHalfVisible { get; set; }
        #endregion

        #region "Constructor"
        /// <summary>
        /// Creates a new button.
        /// </summary>
        /// <param name="text">The text to display behind the button (when not scaled).</param>
        /// <param name="position">The position of the widget.</param>
        /// <param name="parent">The parent object.</param>
        public GuiButton(string text, Vector3D position, GuiWidget parent, float audioPitch)
            : this(text, position, parent, audioPitch, true)
        {

        }

        public GuiButton(string text, Vector3D position, GuiWidget parent, float audioPitch, bool bigText) :
            this(text, position, parent, audioPitch, 1) { }

        /// <summary>
        /// Creates a new button with scaling option.
        /// </summary>
        /// <param name="text">The text to display behind the button (when not scaled).</param>
        /// <param name="position">The position of the widget.</param>
        /// <param name="parent">The parent object.</param>
        /// <param name="scale">The scale of the widget.</param>
        public GuiButton(string text, Vector3D position, GuiWidget parent, float audioPitch, float scale) :
            base(position, 
                new Vector2D(scale * GuiManager.CurrentGuiStyle.buttonTextStyleBig.GetWidth(text), 
                scale * GuiManager.CurrentGuiStyle.buttonTextStyleBig.LineHeight * 0.6f), parent)
        {
            this.text = text;
            textSelected = text;
            this.buttonTextStyle = this.style.buttonTextStyleBig;
            this.scale = scale;
            mouse = InputManager.GetMenuInput().MouseState;
            keyboard = InputManager.GetMenuInput().KeyboardState;

            this.AudioPitch = audioPitch;
            scaleLerpMax = 1.06f;
            colorLerpUpChangeSpeed *= 3.5f;

            this.IsWidgetEnabled = true;

            attractorPosition = position;
        } 
        #endregion
        #region "Public method"
        public override void Update(float deltaTime, float realDeltaTime)
        {           
            // Update the times only, if we aren't dragged
            if (IsWidgetEnabled)
            {
                secondsSinceLastClick += realDeltaTime;

                bool collision = !IsMouseInsideParentBoundingBox(mouse) ? false :
                    BoundingShape.CollidesWith(
                    GraphicsManager.Camera.MouseToWorldPoint(mouse.Position, ZPosition).ToVector3D(ZPosition));

                
                if (collision)
                {
                    // Try to gain focus
                    bool canwidgetgetfocus = GuiManager.CanWidgetGetFocus(this);
                    if (canwidgetgetfocus && TryGetFocus())
                    {
                        if (isSelected == false)
                        {
                            // Play the selection sound (with pitch)
                            ISoundPlayer player = SoundManager.PlaySound(style.sndHover, new Vector3D(0, 0, 0));
                            player.PlaybackSpeed = AudioPitch;
                            isSelected = true;

                            if (IsWebLink)
                            {
                                IsWebLinkHovered = true;
                            }
                        }

                        // Increase the colorblending time
                        if (IsWidgetEnabled)
                        {
                            highlightLerp += colorLerpUpChangeSpeed * realDeltaTime;
                        }                        

                        // User clicked on the button (now off the bounding box)
                        if (mouse.IsJustPressed(MouseButton.Left))
                        {
                            // Put the sound into the Sound coordinator, to play it with the right pitch
                            ISoundPlayer player = SoundManager.PlaySound(style.sndSelect, new Vector3D(0, 0, 0));
                            player.PlaybackSpeed = AudioPitch;

                            OnClick();

                            // Check for double click
                            if (secondsSinceLastClick < DOUBLECLICK_THRESHOLD)
                            {
                                OnDoubleClick();
                            }
                            secondsSinceLastClick = 0;
                        }
                    }
                    // We did not get the focus
                    else
                    {
                        // We are toggled, so don't change the blending back down to 0
                        if (Toggleable && toggledState)
                        { }
                        // No toggling, so do the normal behaviour
                        else
                        {
                            if (isSelected)
                            {
                                isSelected = false;

                                if (IsWebLink)
                                {
                                    IsWebLinkHovered = false;
                                }
                            }

                            // Decrease the colorblending time
                            highlightLerp -= colorLerpDownChangeSpeed * realDeltaTime;
                        }
                    }
                }
                else
                {
                    ReleaseFocusIfNeeded();
                    // We are in non-toggled mode or the toggled state is false in toggled mode
                    if (Toggleable == false || toggledState == false)
                    {
                        // Decrease the colorblending time
                        highlightLerp -= colorLerpDownChangeSpeed * realDeltaTime;

                        // We are unselected
                        if (isSelected)
                        {
                            isSelected = false;

                            if (IsWebLink)
                            {
                                IsWebLinkHovered = false;
                            }
                        }
                    }
                }
            }
            

            // Clamp... and set everything accordingly
            highlightLerp = Matf.ClampToZeroOneRange(highlightLerp);

            lerpedScale = scale * Matf.CosineInterpolate(1.0f, scaleLerpMax, highlightLerp);

            ColorF desiredColor = style.buttonTextColor;

            desiredColor.A = 0.25f;

            lerpedColorText = Matf.LinearInterpolate(DrawHalfVisible ? desiredColor : style.buttonTextColor,
                style.buttonTextColorFocused, highlightLerp);

            base.Update(deltaTime, realDeltaTime); 
        }

        public override void Draw()
        {
            this.buttonTextStyle.SetCorrection(true);
            // Draw text
            if (IsSelected)
            {
                this.buttonTextStyle.DrawString(text, XPosition,
                                            YPosition, ZPosition, lerpedColorText, lerpedScale, lerpedScale, 0f);
            }
            else
            {
                this.buttonTextStyle.DrawString(text, XPosition, YPosition, 
                    ZPosition, lerpedColorText, lerpedScale, lerpedScale, 0f);
            }

            if (ShouldRenderDofMask && GraphicsManager.RenderingMode == RenderMode.Blurriness)
            {
                texDofMask.Draw(XPosition + boundingBox.Width * 0.5f, YPosition + boundingBox.Height * 0.5f, ZPosition);
            }
        }

        public void UnToggle()
        {
            this.toggledState = false;
        }

        public void ClearEventSubscriptions()
        {
            OnClicked = null;
            OnDoubleClicked = null;
        }
        #endregion

        private void OnClick()
        {
            ReleaseFocusIfNeeded();
            // If the widget that got clicked is a toggable one, toggle it
            if (Toggleable)
                toggledState = !toggledState;

            if (null != OnClicked)
                OnClicked(this);
        }

        private void OnDoubleClick()
        {
            if (null != OnDoubleClicked)
                OnDoubleClicked(this);
        }

        public override Vector3D GetMagnetAttractorPositionEnter()
        {
            return attractorPosition;
        }

        public override Vector3D GetMagnetAttractorPositionLeave()
        {
            return attractorPosition;
        }

        public void SetMagnetAttractorPositionEnter(Vector3D pos)
        {
            attractorPosition = pos;
        }
    }
}
