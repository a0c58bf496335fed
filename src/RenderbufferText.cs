/*
 * Holds, as a value-type snapshot, everything needed to draw one piece of text: style, string,
 * alignment, position, scale, rotation in degrees, colour, blending mode, whether it distorts, and
 * the moment in the frame when it is drawn.
 */
using System;
using AdvanceMath;

namespace TE
{
    /// <summary>
    /// Defines a State for a text render.
    /// </summary>
    internal struct RenderbufferText : IRenderBuffer
    {
        internal bool isDistorter;
        internal RenderMoment renderMoment;                           
        internal ITextStyle font;
        internal string text;
        internal bool correction;
        internal TextAlignment format;
        internal Vector3D position;
        internal Vector2D scale;
        internal float degreeAngle;
        internal ColorF color;
        internal BlendingMode blendingMode;                    

        // RenderbufferText constructor
        internal RenderbufferText(ITextStyle font, string text, bool correction, TextAlignment format, Vector3D position, Vector2D scale, float degreeAngle, ColorF colorAlpha, BlendingMode blendingMode, bool isDistorter, RenderMoment renderMoment)
        {
            // As a struct, each copy carries its own field values, but font is held as an
            // interface reference and stays shared between copies.
            this.font = font;
            this.text = text;
            this.correction = correction;
            this.format = format;
            this.position = position;
            this.scale = scale;
            this.degreeAngle = degreeAngle;
            // The colorAlpha argument is stored in the color field, so any alpha it carries
            // travels with the colour.
            this.color = colorAlpha;
            this.blendingMode = blendingMode;
            this.isDistorter = isDistorter;
            this.renderMoment = renderMoment;
        }

        // IRenderBuffer properties
        public bool UseDepthTesting { get { return true; } }
        public bool IsDistorter { get { return isDistorter; } }
        public RenderMoment RenderMoment { get { return renderMoment; } }
        /// <summary>
        /// Depth ordering for this buffer comes from the Z component of the text's position.
        /// </summary>
        public float DepthZ { get { return position.Z; } }

        // IRenderBuffer methods
        public void Render(RendererState state)
        {
            throw new NotSupportedException();
        }

        public override string ToString()
        {
            // Returns the stored text, so a buffer shows up in logs or the debugger as the string
            // it draws.
            return this.text.ToString();
        }
    }
}
