/*
 * Base for focusable GUI windows that have a header strip. The constructor takes the menu mouse
 * and keyboard states, takes focus, and sets up a magnet helper for menu navigation. Each Update
 * on an enabled window does four things: it checks for a left click inside the window and moves
 * highlightLerp up quickly while selected or down slowly otherwise. It clamps highlightLerp to
 * 0..1 and blends the style's normal and focused colors by it. It then reactivates the magnet
 * helper and calls the base Update. Draw paints the header strip and body with those blended
 * colors, then draws the title. OnClose releases focus before removing the window.
 */
using System.Collections.Generic;
using System.Dynamic;
using AdvanceMath;
using Jint.Native;


namespace TE
{
    public abstract class GuiContainerWindow : GuiContainer
    {
        /// <summary>
        /// Takes the style that is current when the field is initialised. Assigning a different
        /// CurrentGuiStyle later does not change this field.
        /// </summary>
        protected GuiStyle style = GuiManager.CurrentGuiStyle;
        private string text;
        /// <summary>
        /// Rise and fall rates per second of real time. From 0, full highlight takes about 1/6 s,
        /// while fading from 1 takes 1 s.
        /// </summary>
        private float colorLerpUpChangeSpeed = 6f;
        private float colorLerpDownChangeSpeed = 1f;
        private float scaleLerpMax = 1.01f;
        /// <summary>
        /// The header strip is drawn this far below the top edge of the bounding box.
        /// </summary>
        protected float headerHeight = 36;


        private float highlightLerp;
        private float lerpedScale;
        protected ColorF lerpedColorText;
        protected ColorF lerpedColorParagraph;
        private ColorF  lerpedColorBg; 
        private ColorF lerpedColorBgHeader; 

        protected MagnetHelper magnetHelper;  
        protected MouseState mouse;
        protected KeyboardState keyboard;

        private bool isSelected;

        public GuiContainerWindow(string text, Vector3D position, Vector2D dimensions, GuiWidget parent)
            : base(position, dimensions, parent)
        {
            this.text = text;

            this.mouse = InputManager.GetMenuInput().MouseState;
            this.keyboard = InputManager.GetMenuInput().KeyboardState;

            this.IsWidgetEnabled = true;

            this.isSelected = true;

            GuiManager.SetWidgetAsFocused(this);

            this.RenderMoment = RenderMoment.BeforePostfxForwardRendering;


            // This is evaluated once, so unsnapping depends on whether a gamepad was connected
            // when the window was built.
            var canMove = !GamepadInputManager.IsAnyGamepadConnected;
            this.magnetHelper = new MagnetHelper(MagnetUpdaterMenuStyle, strictlyStraigthAngles: true, unsnap: canMove);
            magnetHelper.Activate(1);

        }
        
        public override void Update(float deltaTime, float realDeltaTime)
        {
            if (this.IsWidgetEnabled)
            {
                // The mouse position is projected to a world point at the window's Z before it is
                // tested against the window shape.
                if (BoundingShape.CollidesWith(GraphicsManager.Camera.MouseToWorldPoint(mouse.Position, ZPosition).ToVector3D(ZPosition)))
                {
                    if (mouse.IsJustPressed(MouseButton.Left))
                    {
                        this.OnClick();
                    }
                }
                                
                if (this.isSelected)
                {
                    this.isSelected = true;
                    // Uses realDeltaTime, not deltaTime, to advance the highlight.
                    this.highlightLerp += this.colorLerpUpChangeSpeed * realDeltaTime;
                }
                else
                {
                    this.isSelected = false;
                    this.highlightLerp -= this.colorLerpDownChangeSpeed * realDeltaTime;
                }

                // Keeps the interpolation factor in 0..1 so the blended colors and scale stay
                // between their two endpoints.
                this.highlightLerp = Matf.ClampToZeroOneRange(this.highlightLerp);

                // Ranges from 0.8 when the highlight is 0 to 0.808 (0.8 × 1.01) when it is 1.
                this.lerpedScale = 0.8f * Matf.CosineInterpolate(1, this.scaleLerpMax, this.highlightLerp);


                this.lerpedColorText = Matf.LinearInterpolate(this.style.buttonTextColor, this.style.buttonTextColorFocused, this.highlightLerp);
                this.lerpedColorParagraph = Matf.LinearInterpolate(this.style.paragraphTextColor, this.style.paragraphTextColorFocused, this.highlightLerp);

                this.lerpedColorBg = Matf.LinearInterpolate(this.style.windowColor, this.style.windowColorFocused, this.highlightLerp);
                this.lerpedColorBgHeader = Matf.LinearInterpolate(this.style.windowHeaderColor, this.style.windowHeaderColorFocused, this.highlightLerp);
            }


            if (magnetHelper != null)
            {
                magnetHelper.Activate(1);
            }
            
                      

            base.Update(deltaTime, realDeltaTime);

        }

        public override void Draw()
        {
            this.style.buttonTextStyle.SetCorrection(true);


            // The header quad spans the top edge and the same edge moved by headerHeight in Y.
            // With headerHeight 36, the strip is 36 units tall.
            var topLeft = this.boundingBox.UpperLeftCorner.ToVector3D(ZPosition);
            var topRight = this.boundingBox.UpperRightCorner.ToVector3D(ZPosition);
            var lowerHeaderDisplacement = new Vector3D(0, this.headerHeight, 0);
            var lowerRight = topRight + lowerHeaderDisplacement;
            var lowerLeft = topLeft + lowerHeaderDisplacement;


            // The header is drawn before the body quad.
            GraphicsManager.Core.DrawQuad3D(topLeft, topRight, lowerRight, lowerLeft, this.lerpedColorBgHeader);

            // In blurriness mode the blur mask shader is disabled and the body is filled black
            // instead of with the blended color.
            if (GraphicsManager.RenderingMode == RenderMode.Blurriness)
            {
                GraphicsManager.Renderer.PostFxBlurMaskDisableShader();
                GraphicsManager.Core.DrawQuad3D(this.boundingBox.UpperLeftCorner.ToVector3D(ZPosition), this.boundingBox.UpperRightCorner.ToVector3D(ZPosition), this.boundingBox.LowerRightCorner.ToVector3D(ZPosition), this.boundingBox.LowerLeftCorner.ToVector3D(ZPosition), ColorF.Black);
            }
            else
            {
                GraphicsManager.Core.DrawQuad3D(this.boundingBox.UpperLeftCorner.ToVector3D(ZPosition), this.boundingBox.UpperRightCorner.ToVector3D(ZPosition), this.boundingBox.LowerRightCorner.ToVector3D(ZPosition), this.boundingBox.LowerLeftCorner.ToVector3D(ZPosition), this.lerpedColorBg);
            }

            var lerpedScale = 0.8f;
            // The title sits 5 units from the left edge at a fixed 0.8 scale, using the blended
            // paragraph color.
            this.style.paragraphTextStyle.DrawString(text, XPosition + 5, YPosition, ZPosition, this.lerpedColorParagraph, lerpedScale, lerpedScale, 0f);
        
        }
                
        public bool IsSelected
        {
            get { return this.isSelected; }
        }


        protected void OnClick()
        {
        }

        /// <summary>
        /// Focus is released before Remove so the window does not keep focus after it is gone.
        /// </summary>
        protected void OnClose()
        {
            this.ReleaseFocusIfNeeded();
            this.Remove();
        }
    }
}
