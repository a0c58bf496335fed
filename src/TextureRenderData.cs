using AdvanceMath;

namespace TE {
    //A lightweight structure that holds the parameters necessary to efficiently batch sprites
    public struct TextureRenderData {
        /// <summary>
        /// Gets the default TextureRenderData struct
        /// </summary>
        /// <returns></returns>
        public static TextureRenderData Default() {
            TextureRenderData data = new TextureRenderData();
            data.BlendColor = ColorF.White;
            data.UseDepthTesting = true;
            data.BlendingMode = BlendingMode.Auto;

            return data;
        }

        /// <summary>
        /// Gets the default TextureRenderData struct with the specified texture
        /// </summary>
        /// <param name="texture">The texture to set</param>
        /// <returns></returns>
        public static TextureRenderData Create(ITexture texture) {
            TextureRenderData data = Default();
            data.Texture = texture;
            data.Scale = new Vector2D(1, 1);

            return data;
        }

        /// <summary>
        /// The texture to draw.
        /// </summary>
        public ITexture Texture;

        /// <summary>
        /// Sets the top-left position of the quad, as its position on the screen moves with the camera.
        /// </summary>
        public Vector3D Position;

        /// <summary>
        /// Sets the top-left angle of the quad, as its position on the screen moves with the camera.
        /// </summary>
        public float Angle;

        /// <summary>
        /// Sets the scale of the quad to be rendered. (2.0f, 2.0f) means the texture is twice its size.
        /// </summary>
        public Vector2D Scale;

        /// <summary>
        /// Sets the color which will be multiplied with the texture's own colors. (1.0f, 1.0f, 1.0f) will not change the color.
        /// </summary>
        public ColorF BlendColor;

        /// <summary>
        /// Some sprites are drawn over other sprites and in this case the rendering looks odd, when depth testing is enabled.
        /// Disable depth testing for the sprites, that should always be drawn over other sprites. e.g. cursor.
        /// </summary>
        public bool UseDepthTesting;

        /// <summary>
        /// The blending mode to use when rendering this texture (if the renderer supports it).
        /// </summary>
        public BlendingMode BlendingMode;

        /// <summary>
        /// Marks the texture as transparent (real transparency). If this is set, rendering it may very well be different from
        /// rendering it normally.
        /// </summary>
        public bool IsTransparent;

        /// <summary>
        /// At what moment should this texture be rendered; before or after defered post processing, or during postprocessing.
        /// </summary>
        public RenderMoment RenderMoment;

        /// <summary>
        /// Should the texture be rendered as a real pass of its own on the distorter target buffer. If not (and usually this is false), the texture's alpha part of the rendering will be set or area completely masked off (effect controlled by BlurmaskMode).
        /// </summary>
        public bool IsDistorter;

        /// <summary>
        /// If IsDistorter is false, the blur mask (used in postprocessing in the distortion pass) will modify some areas of the blur
        /// mask.
        /// </summary>
        public BlurMaskRenderMode BlurmaskMode;

        /// <summary>
        /// If the batch does not have a mesh, then this is the callback that is called for each quad to render it on the render thread (immediate mode).
        /// </summary>
        public TextureRenderDataRenderThreadUpdateCallback BeforeRenderCallback;

        public IModelRenderBatch Model;
        public int ModelRangeStart;
        public int ModelRangeCount;

    }
}
