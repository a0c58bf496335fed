/*
 * Wraps one OpenGL 2D texture with depth-component storage and draws it as a quad through the
 * fixed-function pipeline. The constructor creates and configures the texture and adds its byte
 * size to GraphicsManager's GPU memory counter, which Dispose subtracts again. Every Draw overload
 * pushes a matrix, places the quad relative to center, sets blending and color through
 * GL_StateMachine and pops the matrix. BeginRenderToTexture and EndRenderToTexture bracket drawing
 * so a framebuffer region is copied into the texture; the readback methods draw one textured point
 * and read that pixel.
 */
using System.Drawing;
using System.Runtime.InteropServices;
using TE;
using OpenTK.Graphics.OpenGL;
using AdvanceMath;
using System;

namespace TE.OpenGL
{
    public class OpenGL_TextureDepth : ITextureDepth
    {
        /// <summary>
        /// GL texture name; set to 0 by Dispose, which is what keeps a second Dispose from deleting
        /// or uncounting again.
        /// </summary>
        int texture;
        public int GLTextureHandle
        {
            get { return texture; }
        }

        /// <summary>
        /// size holds the rounded dimensions used by every quad, viewport, copy and memory figure;
        /// center is the pivot in texture pixels, subtracted before drawing.
        /// </summary>
        private Vector2D size, center;
        public Vector2D[] Vertices { get; set; }

        public Vector2D Size
        {
            get { return size; }
        }

        public Vector2D Center
        {
            get { return center; }
            set { center = value; }
        }

        public OpenGL_TextureDepth(int width, int height, float xcenter, float ycenter)
        {
            size = new Vector2D();
            center = new Vector2D();

            // Requested dimensions pass through Matf.NextPowerOfTwo, so size may be larger than
            // width and height and the quad is drawn at that size.
            size.X = Matf.NextPowerOfTwo(width);
            size.Y = Matf.NextPowerOfTwo(height);
            center.X = xcenter;
            center.Y = ycenter;

            // Binding right after generation makes the TexParameter and TexImage2D calls below act
            // on this texture rather than on whatever was bound before.
            GL.GenTextures(1, out texture);
            GL_StateMachine.BindTexture(texture);
            // ClampToEdge keeps linear filtering at the border from sampling the opposite edge.
            GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureWrapS, (int)TextureWrapMode.ClampToEdge);
            GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureWrapT, (int)TextureWrapMode.ClampToEdge);
            GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMinFilter, (int)TextureMinFilter.Linear);
            GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMagFilter, (int)TextureMagFilter.Linear);

            IntPtr pixelPtr = IntPtr.Zero;
            try
            {
                // Four bytes per texel matches one float per depth value; the buffer is
                // uninitialized, so the texture starts with undefined contents.
                pixelPtr = Marshal.AllocHGlobal((int)size.X * (int)size.Y * 4);
                GL.TexImage2D(TextureTarget.Texture2D, 0, PixelInternalFormat.DepthComponent, (int)size.X, (int)size.Y, 0, PixelFormat.DepthComponent, PixelType.Float, pixelPtr);
                // TexImage2D reads client memory before it returns, so the buffer can be freed at
                // once; zeroing the pointer stops the catch from freeing it twice.
                Marshal.FreeHGlobal(pixelPtr);
                pixelPtr = IntPtr.Zero;
            }
            catch
            {
                // Any exception is swallowed after freeing; construction continues and the memory
                // below is still counted.
                if (pixelPtr != IntPtr.Zero) Marshal.FreeHGlobal(pixelPtr);
            }

            // Example: 512 by 256 gives 524288 bytes; Dispose uses the same formula so the counter
            // balances.
            long gpuMemorySizeUsedByThis = ((int)size.X * (int)size.Y * 4L);
            GraphicsManager.ChangeGPUTextureMemoryUsed(gpuMemorySizeUsedByThis);
            if (PrivateConfig.DebugLogGPUTextureEvents)
                Log.Write("Allocating " + gpuMemorySizeUsedByThis.ToStringInvariant() + " bytes of texture memory.");
        }

        #region Draw:
        /// <summary>
        /// Simplest overload: white, alpha blending, no rotation or scale, with center folded
        /// straight into the translation.
        /// </summary>
        public void Draw(float x, float y, float z)
        {
            GL_StateMachine.BlendingEnabled = true;
            GL_StateMachine.SetBlend(BlendingFactorSrc.SrcAlpha, BlendingFactorDest.OneMinusSrcAlpha);
            GL.PushMatrix();
            GL.Translate(x - center.X, y - center.Y, z);
            GL.Begin(BeginMode.Quads);
            GL_StateMachine.Color4 = ColorF.White;
            // Corners run from (0,0) to size with texture coordinates 0 to 1, so the whole texture
            // covers the quad once.
            GL.TexCoord2(0f, 0f); GL.Vertex3(0f, 0f, 0f);
            GL.TexCoord2(1f, 0f); GL.Vertex3(size.X, 0f, 0f);
            GL.TexCoord2(1f, 1f); GL.Vertex3(size.X, size.Y, 0f);
            GL.TexCoord2(0f, 1f); GL.Vertex3(0f, size.Y, 0f);
            GL.End();
            GL.PopMatrix();
        }

        public void Draw(float x, float y, float z, float angle, float xscale, float yscale, ColorF coloralpha, BlendingMode blend)
        {
            GL_StateMachine.BlendingEnabled = true;
            // Only Default and Additive set a blend function; other modes keep whatever
            // GL_StateMachine last had.
            switch (blend)
            {
                case BlendingMode.Default:
                    GL_StateMachine.SetBlend(BlendingFactorSrc.SrcAlpha, BlendingFactorDest.OneMinusSrcAlpha);
                    break;
                case BlendingMode.Additive:
                    GL_StateMachine.SetBlend(BlendingFactorSrc.SrcAlpha, BlendingFactorDest.One);
                    break;
            }
            GL.PushMatrix();
            GL.Translate(x, y, z);
            if (angle != 0f) GL.Rotate(angle, 0f, 0f, 1f);
            if (xscale != 1f || yscale != 1f) GL.Scale(xscale, yscale, 1f);
            // GL applies these to vertices in reverse: shift by minus center, scale, rotate about
            // Z in degrees, then move to (x,y,z). So center is the pivot: with center (32,32),
            // texel (32,32) lands at (x,y) at any angle or scale.
            GL.Translate(-center.X, -center.Y, 0f);
            GL.Begin(BeginMode.Quads);
            // Set inside Begin and before the first vertex, so all four vertices take this color.
            GL_StateMachine.SetColor4(coloralpha.R, coloralpha.G, coloralpha.B, coloralpha.A);
            GL.TexCoord2(0f, 0f); GL.Vertex3(0, 0, 0);
            GL.TexCoord2(1f, 0f); GL.Vertex3(size.X, 0f, 0f);
            GL.TexCoord2(1f, 1f); GL.Vertex3(size.X, size.Y, 0f);
            GL.TexCoord2(0f, 1f); GL.Vertex3(0f, size.Y, 0f);
            GL.End();
            GL.PopMatrix();
        }

        /// <summary>
        /// Translates the mode into explicit factors; a mode matching neither case draws nothing.
        /// </summary>
        public void Draw(float x, float y, float z, float angle, float xscale, float yscale, float r, float g, float b, float a, BlendingMode blend)
        {
            switch (blend)
            {
                case BlendingMode.Default:
                    Draw(x, y, z, angle, xscale, yscale, r, g, b, a, BlendSrc.SrcAlpha, BlendDest.OneMinusSrcAlpha);
                    break;
                case BlendingMode.Additive:
                    Draw(x, y, z, angle, xscale, yscale, r, g, b, a, BlendSrc.SrcAlpha, BlendDest.One);
                    break;
            }
        }

        public void Draw(float x, float y, float z, float angle, float xscale, float yscale, ColorF coloralpha, BlendSrc src, BlendDest dest)
        {
            Draw(x, y, z, angle, xscale, yscale, coloralpha.R, coloralpha.G, coloralpha.B, coloralpha.A, src, dest);
        }
        public void Draw(float x, float y, float z, float angle, float xscale, float yscale, float r, float g, float b, float a, BlendSrc src, BlendDest dest)
        {
            GL_StateMachine.BlendingEnabled = true;
            GL_StateMachine.SetBlend(src, dest);
            GL.PushMatrix();
            GL.Translate(x, y, z);
            if (angle != 0f) GL.Rotate(angle, 0f, 0f, 1f);
            if (xscale != 1f || yscale != 1f) GL.Scale(xscale, yscale, 1f);
            GL.Translate(-center.X, -center.Y, 0f);
            GL.Begin(BeginMode.Quads);
            GL_StateMachine.SetColor4(r, g, b, a);
            GL.TexCoord2(0f, 0f); GL.Vertex3(0, 0, 0);
            GL.TexCoord2(1f, 0f); GL.Vertex3(size.X, 0f, 0f);
            GL.TexCoord2(1f, 1f); GL.Vertex3(size.X, size.Y, 0f);
            GL.TexCoord2(0f, 1f); GL.Vertex3(0f, size.Y, 0f);
            GL.End();
            GL.PopMatrix();
        }

        public void Draw(float x, float y, float z, float angle, float xscale, float yscale, ColorF coloralpha, BlendSrc src, BlendDest dest, BlendSrc srcA, BlendDest destA)
        {
            Draw(x, y, z, angle, xscale, yscale, coloralpha.R, coloralpha.G, coloralpha.B, coloralpha.A, src, dest, srcA, destA);
        }
        /// <summary>
        /// SetBlendSeparate blends the alpha channel with its own factors, independent of the color
        /// factors.
        /// </summary>
        public void Draw(float x, float y, float z, float angle, float xscale, float yscale, float r, float g, float b, float a, BlendSrc src, BlendDest dest, BlendSrc srcA, BlendDest destA)
        {
            GL_StateMachine.BlendingEnabled = true;
            GL_StateMachine.SetBlendSeparate(src, dest, srcA, destA);
            GL.PushMatrix();
            GL.Translate(x, y, z);
            if (angle != 0f) GL.Rotate(angle, 0f, 0f, 1f);
            if (xscale != 1f || yscale != 1f) GL.Scale(xscale, yscale, 1f);
            GL.Translate(-center.X, -center.Y, 0f);
            GL.Begin(BeginMode.Quads);
            GL_StateMachine.SetColor4(r, g, b, a);
            GL.TexCoord2(0f, 0f); GL.Vertex3(0, 0, 0);
            GL.TexCoord2(1f, 0f); GL.Vertex3(size.X, 0f, 0f);
            GL.TexCoord2(1f, 1f); GL.Vertex3(size.X, size.Y, 0f);
            GL.TexCoord2(0f, 1f); GL.Vertex3(0f, size.Y, 0f);
            GL.End();
            GL.PopMatrix();
        }

        /// <summary>
        /// Turns texturing off and sets neither blend nor color, so the quad uses the current
        /// state, and texturing stays off afterwards.
        /// </summary>
        public void DrawNonTexturedQuad(float x, float y, float z, float angle, float xscale, float yscale)
        {
            GL_StateMachine.Texture2DEnabled = false;
            GL.PushMatrix();
            GL.Translate(x, y, z);
            if (angle != 0f) GL.Rotate(angle, 0f, 0f, 1f);
            if (xscale != 1f || yscale != 1f) GL.Scale(xscale, yscale, 1f);
            GL.Translate(-center.X, -center.Y, 0f);
            GL.Begin(BeginMode.Quads);
            GL.TexCoord2(0f, 0f); GL.Vertex3(0, 0, 0);
            GL.TexCoord2(1f, 0f); GL.Vertex3(size.X, 0f, 0f);
            GL.TexCoord2(1f, 1f); GL.Vertex3(size.X, size.Y, 0f);
            GL.TexCoord2(0f, 1f); GL.Vertex3(0f, size.Y, 0f);
            GL.End();
            GL.PopMatrix();
        }
        #endregion

        #region Render to Texture
        /// <summary>
        /// Shrinks the viewport to the texture size so the following drawing fits the region
        /// EndRenderToTexture copies; the two must be paired.
        /// </summary>
        public void BeginRenderToTexture()
        {
            GL.Viewport(0, 0, (int)size.X, (int)size.Y);
        }

        public void EndRenderToTexture()
        {
            GL_StateMachine.Texture2DEnabled = true;
            GL_StateMachine.BindTexture(texture);
            // Copies the lower-left size.X by size.Y region of the read buffer into level 0,
            // reusing the storage allocated in the constructor.
            GL.CopyTexSubImage2D(TextureTarget.Texture2D, 0, 0, 0, 0, 0, (int)size.X, (int)size.Y);
            Globals.RenderWindow.ResizeViewportNow(); //resets the Viewport		
        }
        public void CopyBackbufferToTexture()
        {
            GL_StateMachine.Texture2DEnabled = true;
            GL_StateMachine.BindTexture(texture);
            // CopyTexImage2D redefines level 0 from the viewport's offset and size; with a depth
            // internal format, values come from the depth buffer.
            GL.CopyTexImage2D(TextureTarget.Texture2D, 0, PixelInternalFormat.DepthComponent, (int)Globals.RenderWindow.ViewportOffset.X, (int)Globals.RenderWindow.ViewportOffset.Y, (int)Globals.RenderWindow.ViewportSize.X, (int)Globals.RenderWindow.ViewportSize.Y, 0); //Copy Backbuffer to texture	 		
        }
        #endregion

        public ColorF GetColorAtTexPosition(int xpos, int ypos)
        {
            // Converts pixels to normalized coordinates, e.g. 64 on a 256-wide texture gives 0.25.
            return GetColorAtTexCoord(xpos / size.X, ypos / size.Y);
        }
        public ColorF GetColorAtTexCoord(float xpos, float ypos)
        {
            GL.PushMatrix();
            GL.MatrixMode(MatrixMode.Projection);
            GL.PushMatrix();
            GL.LoadIdentity();
            // Top is 0 and bottom 1, so the vertex (0,1) below falls at the viewport's lower-left
            // pixel.
            GL.Ortho(0, 1, 1, 0, -1000, 1000);
            GL.MatrixMode(MatrixMode.Modelview);
            GL.LoadIdentity();
            int x = (int)Globals.RenderWindow.ViewportOffset.X;
            int y = (int)Globals.RenderWindow.ViewportOffset.Y;

            // The one-pixel scissor at the viewport offset limits the clear and the point to that
            // pixel, leaving the rest of the framebuffer untouched.
            GL.Enable(EnableCap.ScissorTest);
            GL.Scissor(x, y, 1, 1);
            GL.ClearColor(Color.Transparent);
            GL.Clear(ClearBufferMask.ColorBufferBit);
            GL_StateMachine.Texture2DEnabled = true;
            GL_StateMachine.BindTexture(texture);
            GL.Begin(BeginMode.Points);
            GL.TexCoord2(xpos, ypos);
            // A single point sampled at the requested texture coordinate writes that texel's value
            // into the scissored pixel.
            GL.Vertex2(0, 1);
            GL.End();
            IntPtr data = Marshal.AllocHGlobal(4);
            // Reads the pixel as four unsigned bytes into the 4-byte buffer.
            GL.ReadPixels(x, y, 1, 1, PixelFormat.Rgba, PixelType.UnsignedByte, data);
            // Each byte is scaled by Matf.ColorbyteToFloatMultiplier to a float component.
            ColorF col = new ColorF(
                Marshal.ReadByte(data, 0) * Matf.ColorbyteToFloatMultiplier,
                Marshal.ReadByte(data, 1) * Matf.ColorbyteToFloatMultiplier,
                Marshal.ReadByte(data, 2) * Matf.ColorbyteToFloatMultiplier,
                Marshal.ReadByte(data, 3) * Matf.ColorbyteToFloatMultiplier);
            Marshal.FreeHGlobal(data);
            // Texturing is left disabled and the scissor test off; matrices pop in reverse of the
            // pushes, ending in modelview mode.
            GL_StateMachine.Texture2DEnabled = false;
            GL.Disable(EnableCap.ScissorTest);
            GL.PopMatrix();
            GL.MatrixMode(MatrixMode.Projection);
            GL.PopMatrix();
            GL.MatrixMode(MatrixMode.Modelview);
            return col;
        }

        public void ToColorArray(ref ColorF[,] colors)
        {
            int width = (int)size.X;
            int height = (int)size.Y;
            IntPtr tex = Marshal.AllocHGlobal(4 * width * height);
            GL_StateMachine.BindTexture(texture);
            GL.GetTexImage(TextureTarget.Texture2D, 0, PixelFormat.Rgba, PixelType.UnsignedByte, tex);
            Marshal.FreeHGlobal(tex);
            GL_StateMachine.Texture2DEnabled = false;
        }

        public void Dispose()
        {
            // Only a live name is deleted, so repeat calls do nothing and the memory counter is
            // reduced once, by the same amount the constructor added.
            if (texture > 0)
            {
                GL.DeleteTextures(1, ref texture);
                texture = 0;
                long gpuMemorySizeUsedByThis = ((int)size.X * (int)size.Y * 4L);
                GraphicsManager.ChangeGPUTextureMemoryUsed(-gpuMemorySizeUsedByThis);
            }
            GC.SuppressFinalize(this);
        }
    }
}
