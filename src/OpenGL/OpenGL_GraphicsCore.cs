/*
 * Implements the game's graphics interface on top of fixed-function OpenGL, through OpenTK
 * immediate-mode calls and the GL_StateMachine state cache. A static startup check logs driver
 * details, verifies the required shader and framebuffer extensions and initialises the FBO helper,
 * collecting any missing names in the shared ExtensionsNotAvailable list. The constructor must run
 * while a GL context is current. It compiles three display lists (cone, disk, closed cylinder),
 * creates the VBO handler and publishes itself as Current. After that, the factory methods hand
 * out textures, shader textures, buffers and model batches. The draw methods set colour material,
 * texturing, blending and line width and then emit vertices between Begin and End, leaving that
 * state as they set it.
 */
using System.Collections.Generic;
using AdvanceMath;
using OpenTK.Graphics.OpenGL;
using TE.Graphics.OpenGL.GluReplacements;
using TE.SDL2;

namespace TE.OpenGL
{
    /// <summary>
    /// Graphics core class. This class offers all the neccessary rendering functions for the game.
    /// This includes textures, vertex buffer objects and so on
    /// </summary>
	public class OpenGL_GraphicsCore : IGraphicsCore
    {
        /// <summary>
        /// Display list names compiled once in the constructor and replayed by the Draw...Faster
        /// methods. Each list is built from fixed arguments, so every call draws the same
        /// unit-sized shape, placed and scaled only by the current matrix.
        /// </summary>
        int coneDisplayListHandle, diskDisplayListHandle, cylinderDisplayListHandle;
        /// <summary>
        /// Created at the end of the constructor; DrawSphere3D delegates to it.
        /// </summary>
        public OpenGL_VboHandler VboHandler;

        /// <summary>
        /// Assigned as the last step of the constructor, so it stays null until one instance exists
        /// and then refers to the most recently constructed one.
        /// </summary>
        public static OpenGL_GraphicsCore Current;

        #region Initialization

        /// <summary>
        /// Returns true if all neccessary OpenGL extensions were found.
        /// </summary>
        /// <returns>True if all neccessary OpenGL extensions were found</returns>
        public static bool OpenGL_InitCheck()
        {
            // GL.GetString only answers with a current context, so this check has to run after the
            // window and context are created.
            string renderer = GL.GetString(StringName.Renderer);
            string vendor = GL.GetString(StringName.Vendor);
            Log.Write("   GPU vendor: " + vendor);
            Log.Write("   Renderer: " + renderer);
            // The vendor string is null-checked and lowercased before the prefix test, so case
            // doesn't matter. The flag set here is a global config value read by other rendering
            // code.
            if (!string.IsNullOrEmpty(vendor) && vendor.ToLowerInvariant().StartsWith("ati "))
            {
                Log.Write("ATI depth buffer hack enabled.");
                PrivateConfig.ATIGLHackEnabled = true;
            }

            //Check GLSL version
            string versionGLSL;
            versionGLSL = GL.GetString(StringName.ShadingLanguageVersion);
            // An empty shading-language string is only logged; unlike the version string below, it
            // does not stop startup.
            if (versionGLSL == "")
                Log.Write("   Shading language version: Not detected");
            else
            {
                Log.Write("   Shading language version: " + versionGLSL);
            }

            //Check OpenGL version and depth buffer bits
            string version;
            version = GL.GetString(StringName.Version);
            // Without a version string nothing else can be judged, so the program exits at once
            // and the remaining checks are skipped.
            if (version == "")
            {
                Log.Write("   Version: Not detected. SHUTTING DOWN.");
                ExitHelper.Exit();
                return false;
            }

            // Single characters are read at positions 0 and 2, which assumes a "major.minor"
            // prefix. For example, "3.3.0 ..." gives major 3 and minor 3.
            int versionMajor = int.Parse(version[0].ToString());
            int versionMinor = int.Parse(version[2].ToString());
            Log.Write("   OpenGL version: " + version);

            int depthBits;
            // The depth-buffer size is only logged; it does not affect the result.
            GL.GetInteger(GetPName.DepthBits, out depthBits);
            Log.Write("   Depth bits: " + depthBits.ToStringInvariant());

            // Failures are collected rather than returned one at a time, so the user sees every
            // problem in a single message box.
            bool everythingOk = true;
            string errorText = "";
            // Besides returning the result, this call fills ExtensionsNotAvailable, which the loop
            // below reads, and picks the FBO entry points as a side effect.
            if (!CheckThatNeededOpenGLExtensionsExist())
            {
                Log.Write("   ERROR: Needed OpenGL extensions weren't available.");
                errorText += "Your graphics hardware or drivers don't support the neccessary OpenGL extensions to run The Swapper.\n";
                errorText += "Following extensions are missing:\n";
                foreach (string ext in ExtensionsNotAvailable)
                    errorText += ext + "\n";
                everythingOk = false;
            }

            // A renderer string naming the generic software renderer is treated as a fatal
            // condition even when all extensions are present.
            if (renderer.ToLowerInvariant().Contains("gdi generic"))
            {
                Log.Write("   ERROR: Unsupported renderer.");
                errorText += "It seems you're running the game on a 'GDI Generic' driver. This is normally an indication of drivers or hardware with insufficient OpenGL support.\n";
                everythingOk = false;
            }

            // On these failures the method only shows the message and returns false; shutting down
            // is left to the caller, unlike the missing-version case above.
            if (!everythingOk)
            {
                Globals.RenderWindow.ShowMessagebox("Sorry", errorText + " Please check that you've installed the latest graphics drivers and that they actually support OpenGL. The game will now close.");
                return false;
            }
            return true;
        }

        public OpenGL_GraphicsCore()
        {
            Log.Write("   Creating OpenGL_GraphicsCore");
            // Line smoothing is switched on once here for every later line draw; it is not tracked
            // through GL_StateMachine.
            GL.Enable(EnableCap.LineSmooth);

            // Setup cone and disk display lists
            coneDisplayListHandle = GL.GenLists(1);
            // Compile mode only records the calls into the list; nothing is drawn while the
            // constructor runs.
            GL.NewList(coneDisplayListHandle, ListMode.Compile);
            int nSegments = 16;
            // Builds the cone's side surface first; the cap polygon below closes the end at z = 1.
            GluReplacements.Cylinder(0.0f, 1.0f, 1.0f, nSegments, 10);

            // Top circle
            float z = 1.0f;
            // The cap is a polygon fan: the centre, then 17 rim points, then the centre again. The
            // loop runs to nSegments inclusive, so the last rim point (angle 2π) repeats the
            // first. For example, i = 4 gives angle π/2 and the point (0, 1, 1).
            GL.Begin(BeginMode.Polygon);
            GL.Vertex3(0f, 0f, z);
            int i;
            for (i = 0; i < nSegments + 1; i++)
                GL.Vertex3((float)System.Math.Cos((2 * System.Math.PI) * i / nSegments), (float)System.Math.Sin((2 * System.Math.PI * i) / nSegments), z);
            GL.Vertex3(0f, 0f, z);
            GL.End();

            // Ends the cone list. Every GL call between NewList and EndList is replayed by
            // DrawCone3DFaster.
            GL.EndList();

            // Disk
            diskDisplayListHandle = GL.GenLists(1);
            GL.NewList(diskDisplayListHandle, ListMode.Compile);
            nSegments = 16;
            // The disk needs no extra caps, so its list holds only the GluReplacements call.
            GluReplacements.Disk(0.0f, 1.0f, nSegments, 2);
            GL.EndList();

            // Cylinder
            cylinderDisplayListHandle = GL.GenLists(1);
            GL.NewList(cylinderDisplayListHandle, ListMode.Compile);
            nSegments = 16;
            // Builds the cylinder side; the two polygons below close it at z = 1 and z = 0, so the
            // shape is solid from either end.
            GluReplacements.Cylinder(1.0f, 1.0f, 1.0f, nSegments, 2);

            // Top circle
            z = 1.0f;
            GL.Begin(BeginMode.Polygon);
            GL.Vertex3(0f, 0f, z);
            for (int k = 0; k < nSegments + 1; k++)
                GL.Vertex3((float)System.Math.Cos((2 * System.Math.PI) * k / nSegments), (float)System.Math.Sin((2 * System.Math.PI * k) / nSegments), z);
            GL.Vertex3(0f, 0f, z);

            GL.End();

            // Bottom circle
            z = 0.0f;
            // The bottom cap walks k from 16 down to 0, the reverse of the top cap, so its winding
            // is opposite and the two caps face away from each other for front/back-face purposes.
            GL.Begin(BeginMode.Polygon);
            GL.Vertex3(0f, 0f, z);
            for (int k = nSegments; k > -1; k--)
                GL.Vertex3((float)System.Math.Cos((2 * System.Math.PI) * k / nSegments), (float)System.Math.Sin((2 * System.Math.PI * k) / nSegments), z);
            GL.Vertex3(0f, 0f, z);
            GL.End();

            GL.EndList();

            // Created only after all three lists are compiled. Current is set last so it never
            // points at a half-built instance.
            VboHandler = new OpenGL_VboHandler();
            Current = this;
        }

        #endregion

        #region Resource creation methods
        /// <summary>
        /// The first load uses the caller's settings. If it fails, the texture is disposed and a
        /// second attempt sets dontTryLoadingMips; because settings is passed by ref, the caller
        /// sees that change afterwards. If the retry also fails, the texture is still returned with
        /// LoadedSuccesfully false, and only a log entry marks the failure.
        /// </summary>
        public ITexture LoadTexture(string fullFilename, ref TextureSettings settings)
        {
            OpenGL_Texture texture = new OpenGL_Texture(fullFilename, ref settings);
            if (!texture.LoadedSuccesfully)
            {
                // try to recover, and retry with no mipmapping and no compression
                texture.Dispose();
                settings.dontTryLoadingMips = true;
                texture = new OpenGL_Texture(fullFilename, ref settings);

                // if still fails, give up
                if (!texture.LoadedSuccesfully)
                    Log.Write("Fallback texture loading failed. Exiting.", DebugLevel.Error);
            }

            return texture;
        }

        /// <summary>
        /// Wraps one atlas sub-image as a texture that refers to an already loaded texture instead
        /// of loading a file.
        /// </summary>
        public ITexture CreateReferenceTexture(TextureAtlasInfoSingleImage image, ITexture referencedTexture, ref TextureSettings settings)
		{
			return new OpenGL_Texture(image, referencedTexture, ref settings);
		}

		public IShaderTexture CreateShaderTexture(ITexture texture, ITexture normalmap, ITexture glossmap)
		{
			return new OpenGL_ShaderTexture(texture, normalmap, glossmap);
		}

        /// <summary>
        /// Size and draw mode are passed straight to the OpenGL_ShapeBufferFake constructor.
        /// </summary>
        public IShapeBuffer CreateDrawBuffer(int size, ShapeDrawMode mode)
        {
            return new OpenGL_ShapeBufferFake(size, mode);
        }

        public IModelRenderBatch CreateModelRenderBatch()
        {
            return new OpenGL_ModelRenderBatch();
        }

        /// <summary>
        /// Built exactly like the parameterless overload; the flag is not passed to the batch.
        /// </summary>
        public IModelRenderBatch CreateModelRenderBatch(bool isDynamic)
        {
            return new OpenGL_ModelRenderBatch();
        }
        #endregion

        #region Mask graphics methods

        /// <summary>
        /// Inputs are fractions of the viewport measured from its top-left, but GL.Scissor counts y
        /// from the bottom, so y is taken from 1 - lower.Y. Example: offset (0,0), size (800,600),
        /// upper-left (0.25,0.1), lower-right (0.75,0.5) gives x = 200, y = 300, width = 400,
        /// height = 240. That is rows 60 to 300 from the top.
        /// </summary>
        public void SetAndEnableScissorTest(Vector2D upperLeftCornerPercentFromTop, Vector2D lowerRightCornerPercentFromTop)
        {
            GL.Enable(EnableCap.ScissorTest);
            Vector2D viewportOffset = Globals.RenderWindow.ViewportOffset;
            Vector2D viewportSize = Globals.RenderWindow.ViewportSize;

            // The int casts truncate toward zero, so fractional pixels are dropped from position
            // and size alike.
            int x = (int) (viewportOffset.X + viewportSize.X * upperLeftCornerPercentFromTop.X);
            int y = (int) (viewportOffset.Y + viewportSize.Y * (1 - lowerRightCornerPercentFromTop.Y));
            int width = (int)(viewportSize.X * (lowerRightCornerPercentFromTop.X - upperLeftCornerPercentFromTop.X));
            int height = (int)(viewportSize.Y * (lowerRightCornerPercentFromTop.Y - upperLeftCornerPercentFromTop.Y));

            GL.Scissor(x, y, width, height);
        }

		/// <summary>
		/// Clears only the enable flag; the last rectangle stays stored in GL until it is set
		/// again.
		/// </summary>
		public void DisableScissorTest()
		{
			GL.Disable(EnableCap.ScissorTest);
		}

		#endregion

		#region Non-screen mode drawing methods

		/// <summary>
		/// Works directly on the active fixed-function matrix stack; every push must be matched by
		/// a PopMatrix or later transforms accumulate.
		/// </summary>
		public void PushMatrix()
		{
			GL.PushMatrix();
		}

		public void PopMatrix()
		{
			GL.PopMatrix();
		}

		public void RotateZ(float degrees)
		{
			// Angle in degrees about the +z axis, applied to the current matrix.
			GL.Rotate(degrees, new OpenTK.Vector3(0f, 0f, 1f));
		}

		public void Translate(Vector3D translation)
		{
			GL.Translate(translation.X, translation.Y, translation.Z);
		}

        /// <summary>
        /// Every untextured draw below follows this order: colour material on, texturing off, width
        /// set through GL_StateMachine, then the colour inside Begin/End before the vertices. None
        /// of this state is restored afterwards.
        /// </summary>
        public void DrawLine(float x1, float y1, float x2, float y2, float width, ColorF color)
        {
            GL_StateMachine.ColorMaterial = true;
            GL_StateMachine.Texture2DEnabled = false;
            GL_StateMachine.SetLineWidth(width);
            GL.Begin(BeginMode.Lines);
            GL_ColorF(color);
            GL.Vertex2(x1, y1);
            GL.Vertex2(x2, y2);
            GL.End();
        }

        /// <summary>
        /// Each endpoint receives its own colour, so the line runs from color to color2.
        /// </summary>
        public void DrawLine(float x1, float y1, float x2, float y2, float width, ColorF color, ColorF color2)
        {
            GL_StateMachine.ColorMaterial = true;
            GL_StateMachine.Texture2DEnabled = false;
            GL_StateMachine.SetLineWidth(width);
            GL.Begin(BeginMode.Lines);

            GL_ColorF(color);
            GL.Vertex2(x1, y1);
            GL_ColorF(color2);
            GL.Vertex2(x2, y2);
            GL.End();
        }

        public void DrawLine(Vector2D point1, Vector2D point2, float width, ColorF color)
        {
            GL_StateMachine.ColorMaterial = true;
            GL_StateMachine.Texture2DEnabled = false;
            GL_StateMachine.SetLineWidth(width);
            GL.Begin(BeginMode.Lines);
            GL_ColorF(color);
            GL.Vertex2(point1.X, point1.Y);
            GL.Vertex2(point2.X, point2.Y);
            GL.End();
        }

        public void DrawLine(Vector2D point1, Vector2D point2, float width, ColorF color, ColorF color2)
        {
            GL_StateMachine.ColorMaterial = true;
            GL_StateMachine.Texture2DEnabled = false;
            GL_StateMachine.SetLineWidth(width);

            GL.Begin(BeginMode.Lines);
            GL_ColorF(color);
            GL.Vertex2(point1.X, point1.Y);

            GL_ColorF(color2);
            GL.Vertex2(point2.X, point2.Y);
            GL.End();
        }

        public void DrawLine3D(float x1, float y1, float z1, float x2, float y2, float z2, float width, ColorF color, ColorF color2)
        {
            GL_StateMachine.ColorMaterial = true;
            GL_StateMachine.Texture2DEnabled = false;
            GL_StateMachine.SetLineWidth(width);

            GL.Begin(BeginMode.Lines);
            GL_ColorF(color);
            GL.Vertex3(x1, y1, z1);

            GL_ColorF(color2);
            GL.Vertex3(x2, y2, z2);
            GL.End();
        }

        public void DrawLine3D(float x1, float y1, float z1, float x2, float y2, float z2, float width, ColorF color)
        {
            GL_StateMachine.ColorMaterial = true;
            GL_StateMachine.Texture2DEnabled = false;
            GL_StateMachine.SetLineWidth(width);

            GL.Begin(BeginMode.Lines);
            GL_ColorF(color);
            GL.Vertex3(x1, y1, z1);
            GL.Vertex3(x2, y2, z2);

            GL.End();
        }

        /// <summary>
        /// Unlike the other DrawLine3D overloads, this one also turns on alpha blending (source
        /// alpha, one minus source alpha). Translucent colours therefore blend here even if
        /// blending was off before.
        /// </summary>
        public void DrawLine3D(Vector3D point1, Vector3D point2, float width, ColorF color)
        {
            GL_StateMachine.BlendingEnabled = true;
            GL_StateMachine.SetBlend(BlendingFactorSrc.SrcAlpha, BlendingFactorDest.OneMinusSrcAlpha);
            GL_StateMachine.ColorMaterial = true;
            GL_StateMachine.Texture2DEnabled = false;
            GL_StateMachine.SetLineWidth(width);

            GL.Begin(BeginMode.Lines);
            GL_ColorF(color);
            GL.Vertex3(point1.X, point1.Y, point1.Z);
            GL.Vertex3(point2.X, point2.Y, point2.Z);
            GL.End();
        }

        public void DrawLine3D(Vector3D point1, Vector3D point2, float width, ColorF color, ColorF color2)
        {
            GL_StateMachine.ColorMaterial = true;
            GL_StateMachine.Texture2DEnabled = false;
            GL_StateMachine.SetLineWidth(width);

            GL.Begin(BeginMode.Lines);

            GL_ColorF(color);
            GL.Vertex3(point1.X, point1.Y, point1.Z);

            GL_ColorF(color2);
            GL.Vertex3(point2.X, point2.Y, point2.Z);

            GL.End();
        }

        public void DrawLine3DDashed(Vector3D point1, Vector3D point2, float width, ColorF color)
        {
            // Stippling is enabled only around this one line and disabled after End, so later
            // lines stay solid. The pattern and factor are fixed.
            GL.LineStipple(1, 52428);
            GL.Enable(EnableCap.LineStipple);
            GL_StateMachine.BlendingEnabled = true;
            GL_StateMachine.SetBlend(BlendingFactorSrc.SrcAlpha, BlendingFactorDest.OneMinusSrcAlpha);
            GL_StateMachine.ColorMaterial = true;
            GL_StateMachine.Texture2DEnabled = false;
            GL_StateMachine.SetLineWidth(width);

            GL.Begin(BeginMode.Lines);
            GL_ColorF(color);
            GL.Vertex3(point1.X, point1.Y, point1.Z);
            GL.Vertex3(point2.X, point2.Y, point2.Z);
            GL.End();
            GL.Disable(EnableCap.LineStipple);
        }


        /// <summary>
        /// LineLoop joins the last vertex back to the first, so vertices need not repeat the start
        /// point. The offset is applied through a push/translate/pop, leaving the caller's matrix
        /// unchanged, and every vertex gets z = 0 before the offset.
        /// </summary>
        public void DrawLineLoop(Vector2D[] vertices, Vector3D offset, float width, ColorF color)
        {
            GL_StateMachine.BlendingEnabled = true;
            GL_StateMachine.SetBlend(BlendingFactorSrc.SrcAlpha, BlendingFactorDest.OneMinusSrcAlpha);
            GL_StateMachine.ColorMaterial = true;
            GL_StateMachine.Texture2DEnabled = false;
            GL_StateMachine.SetLineWidth(width);

            GL.PushMatrix();
            GL.Translate(offset.X, offset.Y, offset.Z);

            GL.Begin(BeginMode.LineLoop);
            GL_ColorF(color);

            int count = vertices.Length;
            for (int i = 0; i < count; i++)
                GL.Vertex3(vertices[i].X, vertices[i].Y, 0);

            GL.End();
            GL.PopMatrix();
        }

        /// <summary>
        /// A single colour set before the vertices applies to all three corners.
        /// </summary>
        public void DrawTriangle(float x1, float y1, float x2, float y2, float x3, float y3, ColorF color)
        {
            GL_StateMachine.ColorMaterial = true;
            GL_StateMachine.Texture2DEnabled = false;
            GL.Begin(BeginMode.Triangles);
            GL_ColorF(color);
            GL.Vertex2(x1, y1);
            GL.Vertex2(x2, y2);
            GL.Vertex2(x3, y3);
            GL.End();
        }

        /// <summary>
        /// Colours are set per vertex, so with smooth shading the fill blends between the three.
        /// </summary>
        public void DrawTriangle(float x1, float y1, float x2, float y2, float x3, float y3, ColorF color1, ColorF color2, ColorF color3)
        {
            GL_StateMachine.ColorMaterial = true;
            GL_StateMachine.Texture2DEnabled = false;
            GL.Begin(BeginMode.Triangles);
            GL_ColorF(color1);
            GL.Vertex2(x1, y1);
            GL_ColorF(color2);
            GL.Vertex2(x2, y2);
            GL_ColorF(color3);
            GL.Vertex2(x3, y3);
            GL.End();
        }

        public void DrawTriangle(Vector2D p1, Vector2D p2, Vector2D p3, ColorF color)
        {
            GL_StateMachine.ColorMaterial = true;
            GL_StateMachine.Texture2DEnabled = false;
            GL.Begin(BeginMode.Triangles);
            GL_ColorF(color);
            GL.Vertex2(p1.X, p1.Y);
            GL.Vertex2(p2.X, p2.Y);
            GL.Vertex2(p3.X, p3.Y);
            GL.End();
        }

        public void DrawTriangle(Vector2D p1, Vector2D p2, Vector2D p3, ColorF color1, ColorF color2, ColorF color3)
        {
            GL_StateMachine.ColorMaterial = true;
            GL_StateMachine.Texture2DEnabled = false;
            GL.Begin(BeginMode.Triangles);
            GL_ColorF(color1);
            GL.Vertex2(p1.X, p1.Y);
            GL_ColorF(color2);
            GL.Vertex2(p2.X, p2.Y);
            GL_ColorF(color3);
            GL.Vertex2(p3.X, p3.Y);
            GL.End();
        }

        public void DrawTriangle3D(float x1, float y1, float z1, float x2, float y2, float z2, float x3, float y3, float z3, ColorF color)
        {
            GL_StateMachine.ColorMaterial = true;
            GL_StateMachine.Texture2DEnabled = false;
            GL.Begin(BeginMode.Triangles);
            GL_ColorF(color);
            GL.Vertex3(x1, y1, z1);
            GL.Vertex3(x2, y2, z2);
            GL.Vertex3(x3, y3, z3);
            GL.End();
        }

        public void DrawTriangle3D(float x1, float y1, float z1, float x2, float y2, float z2, float x3, float y3, float z3, ColorF color1, ColorF color2, ColorF color3)
        {
            GL_StateMachine.ColorMaterial = true;
            GL_StateMachine.Texture2DEnabled = false;
            GL.Begin(BeginMode.Triangles);
            GL_ColorF(color1);
            GL.Vertex3(x1, y1, z1);
            GL_ColorF(color2);
            GL.Vertex3(x2, y2, z2);
            GL_ColorF(color3);
            GL.Vertex3(x3, y3, z3);
            GL.End();
        }

        /// <summary>
        /// Draws one triangle from p1, p2 and p3, with one colour for all corners.
        /// </summary>
        public void DrawTriangle3D(Vector3D p1, Vector3D p2, Vector3D p3, Vector3D p4, ColorF color)
        {
            GL_StateMachine.ColorMaterial = true;
            GL_StateMachine.Texture2DEnabled = false;
            GL.Begin(BeginMode.Triangles);
            GL_ColorF(color);
            GL.Vertex3(p1.X, p1.Y, p1.Z);
            GL.Vertex3(p2.X, p2.Y, p2.Z);
            GL.Vertex3(p3.X, p3.Y, p3.Z);
            GL.End();
        }

        public void DrawTriangle3D(Vector3D p1, Vector3D p2, Vector3D p3, Vector3D p4, ColorF color1, ColorF color2, ColorF color3)
        {
            GL_StateMachine.ColorMaterial = true;
            GL_StateMachine.Texture2DEnabled = false;
            GL.Begin(BeginMode.Triangles);
            GL_ColorF(color1);
            GL.Vertex3(p1.X, p1.Y, p1.Z);
            GL_ColorF(color2);
            GL.Vertex3(p2.X, p2.Y, p2.Z);
            GL_ColorF(color3);
            GL.Vertex3(p3.X, p3.Y, p3.Z);
            GL.End();
        }

        /// <summary>
        /// LineLoop closes p4 back to p1, so four vertices give all four edges. Blending is left as
        /// it was.
        /// </summary>
        public void DrawQuadBorder(Vector2D p1, Vector2D p2, Vector2D p3, Vector2D p4, float width, ColorF color)
        {
            GL_StateMachine.ColorMaterial = true;
            GL_StateMachine.Texture2DEnabled = false;
            GL_StateMachine.SetLineWidth(width);
            GL.Begin(BeginMode.LineLoop);
            GL_ColorF(color);
            GL.Vertex2(p1.X, p1.Y);
            GL.Vertex2(p2.X, p2.Y);
            GL.Vertex2(p3.X, p3.Y);
            GL.Vertex2(p4.X, p4.Y);
            GL.End();
        }

        public void DrawQuadBorder(Vector2D p1, Vector2D p2, Vector2D p3, Vector2D p4, ColorF color)
        {
            // Defaults the width to 1.
            DrawQuadBorder(p1, p2, p3, p4, 1.0f, color);
        }

        public void DrawQuadBorder(Vector3D p1, Vector3D p2, Vector3D p3, Vector3D p4, ColorF color)
        {
            // The blend function is set here, but blending is not enabled, so it only takes effect
            // if blending is already on.
            GL_StateMachine.SetLineWidth(1.0f);
            GL_StateMachine.SetBlend(BlendingFactorSrc.SrcAlpha, BlendingFactorDest.DstAlpha);
            GL_StateMachine.ColorMaterial = true;
            GL_StateMachine.Texture2DEnabled = false;
            GL.Begin(BeginMode.LineLoop);
            GL_ColorF(color);
            GL.Vertex3(p1.X, p1.Y, p1.Z);
            GL.Vertex3(p2.X, p2.Y, p2.Z);
            GL.Vertex3(p3.X, p3.Y, p3.Z);
            GL.Vertex3(p4.X, p4.Y, p4.Z);
            GL.End();
        }

        public void DrawQuad(float x1, float y1, float x2, float y2, float x3, float y3, float x4, float y4, ColorF color)
        {
            // The single-colour filled quads turn on source-alpha blending; the four-colour
            // overloads below leave blending as they find it.
            GL_StateMachine.BlendingEnabled = true;
            GL_StateMachine.SetBlend(BlendingFactorSrc.SrcAlpha, BlendingFactorDest.OneMinusSrcAlpha);
            GL_StateMachine.ColorMaterial = true;
            GL_StateMachine.Texture2DEnabled = false;
            GL.Begin(BeginMode.Quads);
            GL_ColorF(color);
            GL.Vertex2(x1, y1);
            GL.Vertex2(x2, y2);
            GL.Vertex2(x3, y3);
            GL.Vertex2(x4, y4);
            GL.End();
        }

        /// <summary>
        /// The four colours map to the corners in order, so the fill is a gradient across the quad.
        /// </summary>
        public void DrawQuad(float x1, float y1, float x2, float y2, float x3, float y3, float x4, float y4, ColorF color1, ColorF color2, ColorF color3, ColorF color4)
        {
            GL_StateMachine.ColorMaterial = true;
            GL_StateMachine.Texture2DEnabled = false;
            GL.Begin(BeginMode.Quads);
            GL_ColorF(color1);
            GL.Vertex2(x1, y1);
            GL_ColorF(color2);
            GL.Vertex2(x2, y2);
            GL_ColorF(color3);
            GL.Vertex2(x3, y3);
            GL_ColorF(color4);
            GL.Vertex2(x4, y4);
            GL.End();
        }

        public void DrawQuad(Vector2D p1, Vector2D p2, Vector2D p3, Vector2D p4, ColorF color)
        {
            GL_StateMachine.BlendingEnabled = true;
            GL_StateMachine.SetBlend(BlendingFactorSrc.SrcAlpha, BlendingFactorDest.OneMinusSrcAlpha);
            GL_StateMachine.ColorMaterial = true;
            GL_StateMachine.Texture2DEnabled = false;
            GL.Begin(BeginMode.Quads);
            GL_ColorF(color);
            GL.Vertex2(p1.X, p1.Y);
            GL.Vertex2(p2.X, p2.Y);
            GL.Vertex2(p3.X, p3.Y);
            GL.Vertex2(p4.X, p4.Y);
            GL.End();
        }

        public void DrawQuad(Vector2D p1, Vector2D p2, Vector2D p3, Vector2D p4, ColorF color1, ColorF color2, ColorF color3, ColorF color4)
        {
            GL_StateMachine.ColorMaterial = true;
            GL_StateMachine.Texture2DEnabled = false;
            GL.Begin(BeginMode.Quads);
            GL_ColorF(color1);
            GL.Vertex2(p1.X, p1.Y);
            GL_ColorF(color2);
            GL.Vertex2(p2.X, p2.Y);
            GL_ColorF(color3);
            GL.Vertex2(p3.X, p3.Y);
            GL_ColorF(color4);
            GL.Vertex2(p4.X, p4.Y);
            GL.End();
        }

        public void DrawQuad3D(float x1, float y1, float z1, float x2, float y2, float z2, float x3, float y3, float z3, float x4, float y4, float z4, ColorF color)
        {
            GL_StateMachine.ColorMaterial = true;
            GL_StateMachine.Texture2DEnabled = false;

            GL.Begin(BeginMode.Quads);

            GL_ColorF(color);
            GL.Vertex3(x1, y1, z1);
            GL.Vertex3(x2, y2, z2);
            GL.Vertex3(x3, y3, z3);
            GL.Vertex3(x4, y4, z4);
            GL.End();
        }

        public void DrawQuad3D(float x1, float y1, float z1, float x2, float y2, float z2, float x3, float y3, float z3, float x4, float y4, float z4,
                               ColorF color1, ColorF color2, ColorF color3, ColorF color4)
        {
            GL_StateMachine.ColorMaterial = true;
            GL_StateMachine.Texture2DEnabled = false;
            GL.Begin(BeginMode.Quads);
            GL_ColorF(color1);
            GL.Vertex3(x1, y1, z1);
            GL_ColorF(color2);
            GL.Vertex3(x2, y2, z2);
            GL_ColorF(color3);
            GL.Vertex3(x3, y3, z3);
            GL_ColorF(color4);
            GL.Vertex3(x4, y4, z4);
            GL.End();
        }


        public void DrawQuad3D(Vector3D p1, Vector3D p2, Vector3D p3, Vector3D p4, ColorF color)
        {
            GL_StateMachine.ColorMaterial = true;
            GL_StateMachine.BlendingEnabled = true;
            GL_StateMachine.SetBlend(BlendingFactorSrc.SrcAlpha, BlendingFactorDest.OneMinusSrcAlpha);
            GL_StateMachine.Texture2DEnabled = false;
            GL.Begin(BeginMode.Quads);
            GL_ColorF(color);
            GL.Vertex3(p1.X, p1.Y, p1.Z);
            GL.Vertex3(p2.X, p2.Y, p2.Z);
            GL.Vertex3(p3.X, p3.Y, p3.Z);
            GL.Vertex3(p4.X, p4.Y, p4.Z);
            GL.End();
        }

        public void DrawQuad3D(Vector3D p1, Vector3D p2, Vector3D p3, Vector3D p4, ColorF color1, ColorF color2, ColorF color3, ColorF color4)
        {
            GL_StateMachine.ColorMaterial = true;
            GL_StateMachine.Texture2DEnabled = false;
            GL.Begin(BeginMode.Quads);
            GL_ColorF(color1);
            GL.Vertex3(p1.X, p1.Y, p1.Z);
            GL_ColorF(color2);
            GL.Vertex3(p2.X, p2.Y, p2.Z);
            GL_ColorF(color3);
            GL.Vertex3(p3.X, p3.Y, p3.Z);
            GL_ColorF(color4);
            GL.Vertex3(p4.X, p4.Y, p4.Z);
            GL.End();
        }


        /// <summary>
        /// GL polygon mode fills correctly only for convex outlines. The colour is set once, while
        /// texture coordinates are still sent for every vertex. The array is locked while it is
        /// read, which excludes only other code that locks the same array object.
        /// </summary>
        public void DrawPoly3D(VertexPositionColor[] vertices, ColorF color)
        {
            GL_StateMachine.ColorMaterial = true;
            GL_StateMachine.Texture2DEnabled = false;
            GL.Begin(BeginMode.Polygon);
            GL_ColorF(color);

            lock (vertices)
            {
                int vertexCount = vertices.Length;
                for (int i = 0; i < vertexCount; i++)
                {
                    VertexPositionColor vertex = vertices[i];
                    GL.TexCoord2(vertex.u, vertex.v);
                    GL.Vertex3(vertex.x, vertex.y, vertex.z);
                }
            }
            GL.End();
        }

        /// <summary>
        /// Every three consecutive entries form one triangle, so 7 vertices give 2 triangles and GL
        /// drops the remaining one. The offset is pushed and popped around the draw, and z comes
        /// only from the offset.
        /// </summary>
        public void DrawTriangles2D(Vector2D[] vertices, ColorF color, Vector3D offset)
        {
            GL.PushMatrix();
            GL.Translate(offset.X, offset.Y, offset.Z);
            GL_StateMachine.ColorMaterial = true;
            GL_StateMachine.Texture2DEnabled = false;
            GL.Begin(BeginMode.Triangles);
            GL_ColorF(color);
            lock (vertices)
            {
                int vertexCount = vertices.Length;
                for (int i = 0; i < vertexCount; i++)
                {
                    GL.Vertex3(vertices[i].X, vertices[i].Y, 0);
                }
            }
            GL.End();
            GL.PopMatrix();
        }

        /// <summary>
        /// Colour material is turned off and texturing on before the texture is bound through
        /// GL_StateMachine. texCoords is read by the same index as vertices, so it must hold at
        /// least as many entries.
        /// </summary>
        public void DrawTriangles2DTextured(Vector2D[] vertices, Vector2D[] texCoords, ColorF color, Vector3D verticeOffset, ITexture texture)
        {
            GL.PushMatrix();
            GL.Translate(verticeOffset.X, verticeOffset.Y, verticeOffset.Z);

            GL_StateMachine.ColorMaterial = false;
            GL_StateMachine.Texture2DEnabled = true;
            GL_StateMachine.BindTexture(texture.GLTextureHandle);

            GL.Begin(BeginMode.Triangles);
            GL_ColorF(color);
            int vertCount = vertices.Length;
            for (int i = 0; i < vertCount; i++)
            {
                Vector2D vert = vertices[i];
                Vector2D texCoord = texCoords[i];
                GL.TexCoord2(texCoord.X, texCoord.Y);
                GL.Vertex3(vert.X, vert.Y, 0);
            }
            GL.End();
            GL.PopMatrix();
        }

        public void DrawTriangles2DTextured(Vector2D[] vertices, Vector2D[] texCoords, ColorF color, Vector3D verticeOffset, Vector2D texcoordOffset,
                                            ITexture texture)
        {
            GL.PushMatrix();
            GL.Translate(verticeOffset.X, verticeOffset.Y, verticeOffset.Z);
            GL_StateMachine.ColorMaterial = false;
            GL_StateMachine.Texture2DEnabled = true;
            GL_StateMachine.BindTexture(texture.GLTextureHandle);
            GL.Begin(BeginMode.Triangles);
            GL_ColorF(color);
            int vertCount = vertices.Length;
            for (int i = 0; i < vertCount; i++)
            {
                Vector2D vert = vertices[i];
                // The same offset is added to every texture coordinate, which shifts the texture
                // over the triangles. For example, (0.5, 0.25) + (0.25, 0) samples at (0.75,
                // 0.25).
                Vector2D texCoord = texCoords[i] + texcoordOffset;
                GL.TexCoord2(texCoord.X, texCoord.Y);
                GL.Vertex3(vert.X, vert.Y, 0);
            }
            GL.End();
            GL.PopMatrix();
        }

        public void DrawSphere3D()
        {
            // The sphere comes from the VBO handler rather than a display list.
            VboHandler.RenderSphereVBO();
        }

        public void DrawCone3DFaster()
        {
            // Replays the list compiled in the constructor under the current matrix and whatever
            // state the caller has set.
            GL.CallList(coneDisplayListHandle);
        }

        public void DrawCylinder3DFaster()
        {
            GL.CallList(cylinderDisplayListHandle);
        }

        public void DrawDisk3DFaster()
        {
            GL.CallList(diskDisplayListHandle);
        }


		/// <summary>
		/// Emits 16 rim points by rotating (radius, 0) through i/16 of a full turn. LineLoop closes
		/// the outline, so no point repeats. The circle lies in the z = position.Z plane.
		/// </summary>
		public void DrawCircle(Vector3D position, float radius, ColorF color)
		{
			int lineCount = 16;

			float offX = position.X;
			float offY = position.Y;
			float offZ = position.Z;

			GL_StateMachine.Texture2DEnabled = false;
			GL_StateMachine.BlendingEnabled = true;
			GL_StateMachine.SetBlend(BlendingFactorSrc.SrcAlpha, BlendingFactorDest.OneMinusSrcAlpha);
			GL_StateMachine.ColorMaterial = true;
			GL_StateMachine.SetLineWidth(1f);

			Vector2D toBeRotated = new Vector2D(radius, 0);

			GL.Begin(BeginMode.LineLoop);
			GL_ColorF(color);

			for (int i = 0; i < lineCount; i++)
			{
				Vector2D rotated = toBeRotated;
				// For i = 4 the angle is 2π·4/16 = π/2, so the point lands at (0, radius) before
				// the offset is added.
				rotated.Rotate(((float)System.Math.PI * 2f) * (i / (float)lineCount));
				GL.Vertex3(rotated.X + offX, rotated.Y + offY, offZ);
			}

			GL.End();
		}

		/// <summary>
		/// Uses the same 16 rim points as DrawCircle, emitted as one filled polygon instead of an
		/// outline.
		/// </summary>
		public void DrawCircleFilled(Vector3D position, float radius, ColorF color)
		{
			int lineCount = 16;

			float offX = position.X;
			float offY = position.Y;
			float offZ = position.Z;

			GL_StateMachine.Texture2DEnabled = false;
			GL_StateMachine.BlendingEnabled = true;
			GL_StateMachine.SetBlend(BlendingFactorSrc.SrcAlpha, BlendingFactorDest.OneMinusSrcAlpha);
			GL_StateMachine.ColorMaterial = true;

			GL_StateMachine.SetLineWidth(1f);

			Vector2D toBeRotated = new Vector2D(radius, 0);

			GL.Begin(BeginMode.Polygon);
			GL_ColorF(color);

			for (int i = 0; i < lineCount; i++)
			{
				Vector2D rotated = toBeRotated;
				rotated.Rotate(((float)System.Math.PI * 2f) * (i / (float)lineCount));
				GL.Vertex3(rotated.X + offX, rotated.Y + offY, offZ);
			}

			GL.End();
		}
		#endregion

		#region Helper methods

		/// <summary>
		/// Every draw method routes its colour through here, so the colour goes through the
		/// GL_StateMachine cache rather than straight to GL. It is called inside Begin/End, where
		/// setting a colour is allowed.
		/// </summary>
		private static void GL_ColorF(ColorF color)
		{
			GL_StateMachine.SetColor4(color.R, color.G, color.B, color.A);
		}

        /// <summary>
        /// Returns true if needed extensions exist.
        /// Fills ExtensionsNotAvailable list with items that are not available.
        /// </summary>
        /// <returns>True if needed extensions exist</returns>
        public static bool CheckThatNeededOpenGLExtensionsExist()
        {
            #region Check for OpenGL extensions

            // Each required name is also accepted in its EXT form: the loop below swaps "_ARB_"
            // for "_EXT_", so "GL_ARB_vertex_shader" also matches "GL_EXT_vertex_shader".
            List<string> ExtensionsNeeded = new List<string>();
            ExtensionsNeeded.Add("GL_ARB_fragment_shader");
            ExtensionsNeeded.Add("GL_ARB_vertex_shader");
            ExtensionsNeeded.Add("GL_ARB_framebuffer_object");

            bool AllOK = true;
            // The space-separated extension string is turned into a set for exact-name lookups; an
            // empty entry from a trailing space matches nothing that is checked.
            HashSet<string> extensionList = new HashSet<string>(GL.GetString(StringName.Extensions).Split(' '));

            string alternative;
            // Each name found in neither form is appended to the static ExtensionsNotAvailable
            // list. The list is not cleared here, so a second call appends the same entries again.
            foreach (string ext in ExtensionsNeeded)
            {
                alternative = ext.Replace("_ARB_", "_EXT_");
                if (!extensionList.Contains(ext) && !extensionList.Contains(alternative))
                {
                    ExtensionsNotAvailable.Add(ext + " or " + alternative);
                    AllOK = false;
                }
            }

            // check FBO extensions - only one of the supported API versions is needed
            if (extensionList.Contains("GL_ARB_framebuffer_object"))
                FBOHelper.InitARB();
            else if (extensionList.Contains("GL_EXT_framebuffer_object"))
                FBOHelper.InitEXT();

            // The missing list is written to the log here as well as returned through the static
            // list, so OpenGL_InitCheck can also show it to the user.
            if (!AllOK)
            {
                Log.Write("The following required OpenGL extensions were not available: ", DebugLevel.Warning);
                foreach (string ext in ExtensionsNotAvailable)
                    Log.Write("  " + ext);
				return false;
            }
            #endregion

            return true;
        }

        #endregion

        /// <summary>
        /// Shared between CheckThatNeededOpenGLExtensionsExist, which fills it, and
        /// OpenGL_InitCheck, which copies it into the error message.
        /// </summary>
        public static List<string> ExtensionsNotAvailable = new List<string>();
	}
}
