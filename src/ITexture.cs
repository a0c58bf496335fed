/*
 * Describes a disposable texture with a name, file name, size, settable center, OpenGL handle,
 * optional atlas placement, streaming state and settings. Loading is split into bitmap and GPU
 * calls, each with a matching unload. Draw overloads add rotation, scale, color and blend
 * settings. The texture can also act as a render target and answer per-pixel color queries.
 */
using System;
using AdvanceMath;

namespace TE
{
    public interface ITexture : IDisposable
    {
        string Name { get; }
        string FileName { get; }

        Vector2D Size { get; }
        Vector2D Center { get; set; }

        int GLTextureHandle { get; }

        /// <summary>
        /// Vertices is the only settable array member and the only geometry this contract exposes.
        /// </summary>
        Vector2D[] Vertices
        {
            get;
            set;
        }

        /// <summary>
        /// IsInAtlas, TextureAtlasInfo and ReferencedAtlasTexture are read-only, so atlas
        /// membership cannot be changed through this interface.
        /// </summary>
        bool IsInAtlas { get; }
        TextureAtlasInfoSingleImage TextureAtlasInfo { get; }
        ITexture ReferencedAtlasTexture { get; }

        TextureStreamingState TextureStreamingState { get; }
        TextureSettings Settings { get; }

        void LoadBitmap();
        void UnloadBitmap();

        void LoadToGPU();
        void UnloadFromGPU();

        /// <summary>
        /// The Draw overloads come in pairs, taking either a ColorF or separate r, g, b, a floats.
        /// The blend is given either as one BlendingMode, as a src and dest pair, or as that pair
        /// plus srcA and destA.
        /// </summary>
        void Draw(float x, float y, float z);
        void Draw(float x, float y, float z, float angle, float xscale, float yscale, ColorF coloralpha, BlendingMode blend);
        void Draw(float x, float y, float z, float angle, float xscale, float yscale, float r, float g, float b, float a, BlendingMode blend);
        void Draw(float x, float y, float z, float angle, float xscale, float yscale, ColorF coloralpha, BlendSrc src, BlendDest dest);
        void Draw(float x, float y, float z, float angle, float xscale, float yscale, float r, float g, float b, float a, BlendSrc src, BlendDest dest);
        void Draw(float x, float y, float z, float angle, float xscale, float yscale, ColorF coloralpha, BlendSrc src, BlendDest dest, BlendSrc srcA, BlendDest destA);
        void Draw(float x, float y, float z, float angle, float xscale, float yscale, float r, float g, float b, float a, BlendSrc src, BlendDest dest, BlendSrc srcA, BlendDest destA);
        void DrawNonTexturedQuad(float x, float y, float z, float angle, float xscale, float yscale);

        /// <summary>
        /// Render-to-texture is declared as separate Begin and End calls, with a backbuffer copy
        /// beside them.
        /// </summary>
        void BeginRenderToTexture();
        void EndRenderToTexture();
        void CopyBackbufferToTexture();
        /// <summary>
        /// One public Dispose in an implementing class satisfies both this declaration and
        /// IDisposable; DisposeBitmap is a separate call.
        /// </summary>
        void Dispose();
        void DisposeBitmap();

        /// <summary>
        /// The first method takes integer pixel positions, and the second takes float coordinates.
        /// </summary>
        ColorF GetColorAtTexPosition(int xpos, int ypos);
        ColorF GetColorAtTexCoord(float xpos, float ypos);

        /// <summary>
        /// The array is passed by ref, so an implementation may replace the array the caller holds
        /// rather than only fill it.
        /// </summary>
        void ToColorArray(ref ColorF[,] colors);
    }
}
