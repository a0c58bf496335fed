using OpenTK.Graphics.OpenGL;

namespace TE.OpenGL
{
    public partial class OpenGL_ShapeBufferFake
    {
        /// <summary>
        /// Draws the filled vertices in immediate mode with the buffer's begin mode, its texture if
        /// it has one and its batch shader if it has one. In the blur-mask pass the depth-coloured
        /// copies are drawn instead.
        /// </summary>
        private void DrawArrays()
        {
            VertexPositionColor[] drawn = GraphicsManager.RenderingMode == RenderMode.Blurriness ? verticesBlur : vertices;

            if (Shaders != null)
            {
                Shaders.Enable();
            }

            GL_StateMachine.Texture2DEnabled = hasTexture;
            if (hasTexture)
            {
                GL_StateMachine.BindTexture(texture);
            }
            GL_StateMachine.ColorMaterial = true;

            GL.Begin(beginMode);
            for (int i = 0; i < fillCounter; i++)
            {
                uint color = drawn[i].Color;
                GL_StateMachine.SetColor4(((color >> 16) & 0xff) / 255f, ((color >> 8) & 0xff) / 255f, (color & 0xff) / 255f, (color >> 24) / 255f);
                GL.TexCoord2(drawn[i].u, drawn[i].v);
                GL.Vertex3(drawn[i].x, drawn[i].y, drawn[i].z);
            }
            GL.End();

            if (Shaders != null)
            {
                Shaders.Disable();
            }
        }
    }
}
