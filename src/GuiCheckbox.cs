/*
 * Menu checkbox with a label. Each Update hit-tests the mouse against the 32 by 32 box. While
 * hovered, it tries to take focus, plays hover and select sounds at the audioPitch playback speed,
 * toggles on a left click and raises OnCheckedChanged. A highlight value kept in 0..1 rises
 * quickly while the box is hovered and falls slowly otherwise. It drives the drawn scale and
 * colours, which are dimmed when the value can't be changed. Draw shows the checked or unchecked
 * texture and places the label right-aligned to the left of the box.
 */
using System;
using System.Linq;
using System.Text;
using AdvanceMath;
using Key = OpenTK.Input.Key;
using OpenTK.Input;
namespace TE
{
    public class GuiCheckbox : GuiWidget // using GuiStyle Package
    {
        #region string helper

        /// <summary>
        /// Puts "&gt; " in front and a space between characters: "abc" becomes "&gt; a b c". The
        /// capacity 2·len+2 always covers the 2+2·len−1 characters written.
        /// </summary>
        private string Highlighted(string text)
        {
            char[] chars = text.ToCharArray();
            int len = chars.Length;
            int lastCharPos = chars.Length - 1;
            var stringBuilder = new System.Text.StringBuilder(len + len + 2);
            const string space = " ";

            stringBuilder.Append("> ");
            for (int i = 0; i < len; i++)
            {
                stringBuilder.Append(chars[i]);
                if (i < lastCharPos)
                {
                    stringBuilder.Append(space);
                }
            }
            return stringBuilder.ToString();
        }
        #endregion
        #region Event Action delegate handlers

        /// <summary>
        /// The style is read once per instance, so a later change to CurrentGuiStyle does not reach
        /// this checkbox.
        /// </summary>
        GuiStyle style = GuiManager.CurrentGuiStyle;
        string text;
        public bool ValueChangeable = true;
        private void OnCheckChange()
        {
            if (onCheckChange != null)
                onCheckChange(this);
        }
        event GuiCheckBoxCheckedChangedDelegate onCheckChange;
        public event GuiCheckBoxCheckedChangedDelegate OnCheckedChanged { add { onCheckChange += value; } remove { onCheckChange -= value; } }
        #endregion

        int charNum = 0;
        int highlightCharNum;
        float highlightLerp = 0;
        /// <summary>
        /// Rates per second of real time: the highlight goes from 0 to 1 in about 0.17 s while
        /// hovered and back in 1 s after the mouse leaves.
        /// </summary>
        float colorLerpUpChangeSpeed = 6f;
        float colorLerpDownChangeSpeed = 1f;
        float scaleLerpMax = 1.01f;
        float lerpedScale;
        ColorF lerpedColorText;
        ColorF lerpedColorCheckbox;
        MouseState mouse;
        KeyboardState keyboard;
        bool isSelected;
        bool isChecked;
        float audioPitch;

        public GuiCheckbox(string text, Vector3D position, GuiWidget parent, float audioPitch) : base( position + new Vector3D(0f, 0.0f, 0f), new Vector2D(32f, 32f), parent)

        {
            this.text = text;
            // Input states are fetched once here and read on every Update.
            this.mouse = InputManager.GetMenuInput().MouseState;
            this.keyboard = InputManager.GetMenuInput().KeyboardState;
            this.audioPitch = audioPitch;
            this.IsWidgetEnabled = true;
        }
        public bool IsChecked
        {
            // The setter raises the event even when the value does not change.
            get { return isChecked; } set { isChecked = value; OnCheckChange(); }
        }

        public bool IsSelected
        {
            get { return isSelected; }
        }
        public override void Update(float deltaTime, float realDeltaTime)
        {
            // While disabled or locked, the highlight stays where it was, but the colours below
            // are still recomputed.
            if (this.IsWidgetEnabled && ValueChangeable)
            {
                if (this.BoundingShape.CollidesWith(GraphicsManager.Camera.MouseToWorldPoint(mouse.Position, ZPosition).ToVector3D(ZPosition)))
                {
                    // A hover without focus does nothing, so the box neither highlights nor
                    // toggles.
                    if (TryGetFocus())
                    {
                        // The hover sound plays only on the change from not selected to selected.
                        if (!isSelected)
                        {
                            var snd = SoundManager.PlaySound(style.sndHover, default(Vector3D));
                            snd.PlaybackSpeed = audioPitch;
                            isSelected = true;
                        }
                        highlightLerp += colorLerpUpChangeSpeed * realDeltaTime;
                        if (mouse.IsJustPressed(MouseButton.Left))
                        {
                            var snd = SoundManager.PlaySound(style.sndSelect, default(Vector3D));
                            snd.PlaybackSpeed = audioPitch;
                            // Toggles the field directly instead of using IsChecked, so the event
                            // fires only once.
                            this.isChecked = !this.isChecked;
                            OnCheckChange();
                        }
                    }
                }
                else
                {
                    this.ReleaseFocusIfNeeded();
                    isSelected = false;
                    highlightLerp -= colorLerpDownChangeSpeed * realDeltaTime;
                }
            }
            highlightLerp = Matf.ClampToZeroOneRange(highlightLerp);
            // Cosine easing between 1 and 1.01. At highlight 0.5 this gives 1.005, at most a 1%
            // growth.
            lerpedScale = Matf.CosineInterpolate(1f, scaleLerpMax, highlightLerp);
            lerpedColorText = Matf.LinearInterpolate(style.buttonTextColor, style.buttonTextColorFocused, highlightLerp);
            lerpedColorCheckbox = Matf.LinearInterpolate(style.checkboxColor, style.checkboxColorFocused, highlightLerp);
            if (!this.ValueChangeable)
            {
                // A locked checkbox is drawn at 60% colour.
                lerpedColorText *= 0.6f;
                lerpedColorCheckbox *= 0.6f;
            }
            // The base call moves Position after the hit test, so the test used the previous
            // frame's position.
            base.Update(deltaTime, realDeltaTime);
        }

        public override void Draw()
        {
            style.buttonTextStyle.SetCorrection(true);
            if (isChecked)
            {
                // The texture is drawn at half scale, offset 16 and 13 units from the widget
                // position.
                style.checkboxCheckedTexture.Draw(this.XPosition+16.0f,
                    this.YPosition + 13.0f,
                    this.ZPosition,
                    angle:
                    0.0f,
                    xscale:
                    lerpedScale * 0.5f,
                    yscale:
                    lerpedScale * 0.5f,
                    coloralpha:
                    lerpedColorCheckbox, blend: BlendingMode.Default);
            }
            else
            {
                style.checkboxUncheckedTexture.Draw(this.XPosition+16.0f,
                    this.YPosition+ 13.0f ,
                    this.ZPosition,
                    angle:
                    0.0f,
                    xscale:
                    lerpedScale * 0.5f,
                    yscale:
                    lerpedScale * 0.5f,
                    coloralpha:
                    lerpedColorCheckbox, blend: BlendingMode.Default);
            }
            style.buttonTextStyle.DrawString(text, this.XPosition - 32.0f, this.YPosition - 6f, this.ZPosition,
                lerpedColorText, lerpedScale, 1f, 0f, format: TextAlignment.Right);
        }

        /// <summary>
        /// The snap point is moved to 80% and 75% of the box. For a 32 by 32 box that is an offset
        /// of 25.6 by 24.
        /// </summary>
        public override AdvanceMath.Vector3D GetMagnetSnapPosition()
        {
            return position + new Vector2D(this.Size().X * 0.8f, this.Size().Y * 0.75f);
        }

    }
}
