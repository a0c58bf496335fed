using System;
using Microsoft.Xna.FrameworkMono;
using Microsoft.Xna.FrameworkMono.Input;

using AdvanceMath;
using AdvanceMath.Geometry2D;

namespace TE
{
    public class GuiContainerWindowScrollable : GuiContainer
    {
        #region Members
        protected KeyboardState keyboard;
        protected MouseState mouse;

        protected GuiStyle style = GuiManager.CurrentGuiStyle;

        private string text;

        // Cosine interpolation - Is focused lerp
        private bool isSelected = false;
        private float highlightLerp = 0.0f;
        private float colorLerpUpChangeSpeed = 6.0f; // lower == slower
        private float colorLerpDownChangeSpeed = 1.0f; // lower == slower

        private float lerpedScale;
        private ColorF lerpedColorBg;
        private ColorF lerpedColorBgHeader;
        protected ColorF lerpedColorText;
        protected ColorF lerpedColorParagraph;
        private float scaleLerpMax = 1.01f; // scale up when selected an down when not selected

        protected GuiSliderVertical scrollBarVertical;
        private int scrollBarMaxValue = 1000;
        private float scrollBarSliderAffectedAreaHeight;

        // Magic numbers, section does not work well if it is changed
        protected float headerHeight = 36f;
        #endregion
        #region Constructor
        /// <summary>
        /// Creates a new scrollable window with a header that displays the given text.
        /// </summary>
        /// <param name="text">The title text shown in the header.</param>
        /// <param name="position">The position of the window.</param>
        /// <param name="dimensions">The width and height of the window.</param>
        /// <param name="parent">The widgets parent within the Gui system.</param>
        public GuiContainerWindowScrollable(string text, Vector3D position, Vector2D dimensions, GuiWidget parent)
            : base(position, dimensions, parent)
        {
            this.text = text;

            RenderMoment = RenderMoment.BeforePostfxForwardRendering;

            this.mouse = InputManager.GetMenuInput().MouseState;
            this.keyboard = InputManager.GetMenuInput().KeyboardState;

            GuiManager.SetWidgetAsFocused(this);

            IsWidgetEnabled = true;
            isSelected = true;

            base.Update(0.0f, 0.0f);

            // Constant variables.
            Vector3D scrollBarPos = new Vector3D(dimensions.X - 40, 40, -0.7f) + Position;
            float height = dimensions.Y - 16 - 39;
            scrollBarMaxValue = (int)height;
            scrollBarVertical = new GuiSliderVertical("", 0, scrollBarMaxValue, null, scrollBarPos, height, null, 1);
            scrollBarVertical.OnValueChanged += scrollBarVertical_OnValueChanged;
            scrollBarVertical.ValueAndTextVisible = false;
        }
        #endregion
        #region Functionality
        public override void Update(float deltaTime, float realDeltaTime)
        {
            if (IsWidgetEnabled == true)
            {
                // Get mouse position relative to the boundingbox
                if (BoundingShape.CollidesWith(GraphicsManager.Camera.MouseToWorldPoint(mouse.Position, ZPosition).ToVector3D(ZPosition)) == true)
                {
                    if (mouse.IsJustPressed(MouseButton.Left))
                        OnClick();
                }

                // Lerp for selected, if not you cant see that you have selected anything
                if (isSelected == true)
                {
                    isSelected = true;
                    highlightLerp = highlightLerp + colorLerpUpChangeSpeed * realDeltaTime;
                }
                else
                {
                    isSelected = false;
                    highlightLerp = highlightLerp - colorLerpDownChangeSpeed * realDeltaTime;
                }

                // Clamp it to 0 and 1
                highlightLerp = Matf.ClampToZeroOneRange(highlightLerp);

                // Lerp and update colors and scaling for the window
                lerpedScale = Matf.CosineInterpolate(1f, scaleLerpMax, highlightLerp);
                lerpedColorText = Matf.LinearInterpolate(style.buttonTextColor, style.buttonTextColorFocused, highlightLerp);
                lerpedColorParagraph = Matf.LinearInterpolate(style.paragraphTextColor, style.paragraphTextColorFocused, highlightLerp);
                lerpedColorBg = Matf.LinearInterpolate(style.windowColor, style.windowColorFocused, highlightLerp);
                lerpedColorBgHeader = Matf.LinearInterpolate(style.windowHeaderColor, style.windowHeaderColorFocused, highlightLerp);
            }

            // Call the base class update method
            base.Update(deltaTime, realDeltaTime);
        }

        public override void Draw()
        {
            style.buttonTextStyle.SetCorrection(true);

            // Draw the window BoundingBox as a QUAD    ordering in coordinates are from the top left corner and around clockwise, at the end it does not matter
            Vector3D ul = boundingBox.UpperLeftCorner.ToVector3D(ZPosition);
            Vector3D ur = boundingBox.UpperRightCorner.ToVector3D(ZPosition);
            Vector3D headerVector = new Vector3D(0f, headerHeight, 0f);
            Vector3D urH = ur + headerVector;
            Vector3D ulH = ul + headerVector;

            // Draw header BG rect
            GraphicsManager.Core.DrawQuad3D(ul, ur, urH, ulH, lerpedColorBgHeader);

            // Draw scrolling area BG rect
            if (GraphicsManager.RenderingMode == RenderMode.Blurriness)
            {
                GraphicsManager.Renderer.PostFxBlurMaskDisableShader();
                GraphicsManager.Core.DrawQuad3D(boundingBox.UpperLeftCorner.ToVector3D(ZPosition),
                boundingBox.UpperRightCorner.ToVector3D(ZPosition),
                boundingBox.LowerRightCorner.ToVector3D(ZPosition),
                boundingBox.LowerLeftCorner.ToVector3D(ZPosition),
                ColorF.Black);
            }
            else
            {
                GraphicsManager.Core.DrawQuad3D(boundingBox.UpperLeftCorner.ToVector3D(ZPosition),
                boundingBox.UpperRightCorner.ToVector3D(ZPosition),
                boundingBox.LowerRightCorner.ToVector3D(ZPosition),
                boundingBox.LowerLeftCorner.ToVector3D(ZPosition),
                lerpedColorBg);
            }

            // Draw title text
            style.paragraphTextStyle.DrawString(text, XPosition + 5f, YPosition, ZPosition,
                lerpedColorParagraph, lerpedScale, lerpedScale, 0f);

            // Offsets that shrink the scissor area to the content region below the header.
            Vector3D pointToUpperLeftCornerOfWindow = new Vector3D(15.0f, 36.0f, 0f);
            Vector3D pointToLowerRightCornerOfWindow = new Vector3D(40.0f, 15.0f, 0f);
            Vector2D upperLeftCornerInCameraView = GraphicsManager.Camera.WorldPointToRelativeScreenCoordinates(boundingBox.UpperLeftCorner.ToVector3D(ZPosition) + pointToUpperLeftCornerOfWindow);
            Vector2D lowerRightCornerInCameraView = GraphicsManager.Camera.WorldPointToRelativeScreenCoordinates(boundingBox.LowerRightCorner.ToVector3D(ZPosition) - pointToLowerRightCornerOfWindow);

            // Convert the relative screen coordinates to the 0-1 range
            float extraX = 1f;
            float extraY = 1f;
            float scaleX = 0.5f;
            float scaleY = 0.5f;

            upperLeftCornerInCameraView = upperLeftCornerInCameraView + new Vector2D(extraX, extraY);
            upperLeftCornerInCameraView.X = upperLeftCornerInCameraView.X * scaleX;
            upperLeftCornerInCameraView.Y = upperLeftCornerInCameraView.Y * scaleY;
            lowerRightCornerInCameraView = lowerRightCornerInCameraView + new Vector2D(extraX, extraY);
            lowerRightCornerInCameraView.X = lowerRightCornerInCameraView.X * scaleX;
            lowerRightCornerInCameraView.Y = lowerRightCornerInCameraView.Y * scaleY;

            GraphicsManager.Core.SetAndEnableScissorTest(upperLeftCornerInCameraView, lowerRightCornerInCameraView);

            base.Draw();
            GraphicsManager.Core.DisableScissorTest();
        }
        #endregion
        #region Properties
        public bool IsSelected
        {
            get { return isSelected; }
        }

        protected float ScrollBarSliderAffectedAreaHeight
        {
            get { return scrollBarSliderAffectedAreaHeight; }
            set
            {
                scrollBarSliderAffectedAreaHeight = value;
                scrollBarVertical_OnValueChanged(scrollBarVertical);
            }
        }
        #endregion
        #region Different methods
        protected void OnClick()
        {

        }

        protected void OnClose()
        {
            // Release focus, this is simple as this will not give back a focus to another widget.
            ReleaseFocusIfNeeded();

            this.Remove();
        }

        private void scrollBarVertical_OnValueChanged(GuiSliderVertical slider)
        {
            // Calculate percetage value
            float value = slider.Value;
            float percentageValue = value / (float)scrollBarMaxValue;

            // Get the start location for the scrolling stack
            widgetPosition = Position;

            widgetPosition.Y = widgetPosition.Y - ScrollBarSliderAffectedAreaHeight * percentageValue;
        }
        #endregion
    }
}
