using System;
using System.IO;
using System.Runtime.InteropServices;
using OpenTK.Graphics.OpenGL;
using AdvanceMath;
using Paloma;

namespace TE.OpenGL
{
    /// <summary>
    /// Represents a 2D texture.
    /// </summary>
	public class OpenGL_Texture : ITexture, IDisposable
	{
		/// <summary>
		/// The precalculated offset to render the texture with.
		/// </summary>
		public Vector2D precalculatedOffsetForRendering;

		#region Fields
		/// <summary>
		/// The texture name.
		/// </summary>
		private int textureGLHandle;

		/// <summary>
		/// The size of the texture.
		/// </summary>
		private Vector2D size;

		/// <summary>
		/// The texture's center.
		/// </summary>
		private Vector2D center;

		private IntPtr data;
		private IntPtr dataPtr;
		private Mipmaps mipmapsCompressed;

		private TextureSettings settings;

		private bool hasMipmaps = false;
		private long textureSizeInBytes;
		
		#endregion Fields
		
		/// <summary>
		/// Initialize a new texture object from a bitmap.
		/// </summary>
		public OpenGL_Texture (string filename, ref TextureSettings settings)
		{
			this.settings = settings;
			
			FileName = filename;
			TextureStreamingState = new TextureStreamingState()
			{
				isLoaded = true,
				isLoading = true
			};
			
			LoadBitmap(!settings.dontTryLoadingMips);
			LoadToGPU();
			
			if (!settings.generatePoly)
			{
				DisposeBitmap();
			}
			
			TextureStreamingState.isLoading = false;
		}
		
		/// <summary>
		/// Initializes a new instance of the <see cref="TE.OpenGL.OpenGL_Texture"/> class for the use with textures packed in atlases.
		/// </summary>
		public OpenGL_Texture(TextureAtlasInfoSingleImage image, ITexture imageTexture, ref TextureSettings settings)
		{
			Name = image.ImageName;
			FileName = imageTexture.FileName;
			this.settings = settings;
			
			TextureAtlasInfo = image;
			ReferencedAtlasTexture = imageTexture;

			size.X = image.WidthOriginal;
			size.Y = image.HeightOriginal;
			Center = new Vector2D(settings.centerX, settings.centerY);

			data = ((OpenGL_Texture)imageTexture).data;
			textureGLHandle = imageTexture.GLTextureHandle;
			IsInAtlas = true;
			TextureStreamingState = new TextureStreamingState();
		}
		
		/// <summary>
		/// Initialize a new texture object for rendering from GPU.
		/// </summary>
		public OpenGL_Texture(int width, int height, float xcenter, float ycenter) : this(width, height, xcenter, ycenter, TextureWrapMode.ClampToEdge)
		{
		}
		
		/// <summary>
		/// Initialize a new texture object for rendering from GPU.
		/// </summary>
		public OpenGL_Texture(int width, int height, float xcenter, float ycenter, TextureWrapMode wrapMode)
		{
			size.X = Matf.NextPowerOfTwo(width);
			size.Y = Matf.NextPowerOfTwo(height);
			
			center.X = xcenter;
			center.Y = ycenter;
			
			GL.GenTextures(1, out textureGLHandle);
			
			GL_StateMachine.BindTexture(textureGLHandle);
			
			IntPtr textureMemoryPointer = IntPtr.Zero;
			
			GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.GenerateMipmap, 0);
			try
			{
				textureMemoryPointer = Marshal.AllocHGlobal((int)size.X * (int)size.Y * Marshal.SizeOf(typeof(int)));
				
				GL.TexImage2D(TextureTarget.Texture2D, 0, PixelInternalFormat.Rgba8,
				              (int)size.X, (int)size.Y, 0,
				              PixelFormat.Rgba, PixelType.UnsignedByte, textureMemoryPointer);

				GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMagFilter, (int)TextureMagFilter.Linear);
				GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMinFilter, (int)TextureMinFilter.Linear);

				GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureWrapS, (int)wrapMode);
				GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureWrapT, (int)wrapMode);
			}
			finally
			{
				if (textureMemoryPointer != IntPtr.Zero)
				{
				    Marshal.FreeHGlobal(textureMemoryPointer);
				}
			}
			
			textureSizeInBytes = CalculateSizeInBytes();
			GraphicsManager.ChangeGPUTextureMemoryUsed(textureSizeInBytes);
			
			if (PrivateConfig.DebugLogGPUTextureEvents)
			{
				Log.Write("Allocating " + textureSizeInBytes.ToStringInvariant() + " bytes of texture memory.");
			}
		}
		
		/// <summary>
		/// Gets the texture's name.
		/// </summary>
		/// <returns>
		/// The texture name.
		/// </returns>
		public string Name {get; private set;}
		
		/// <summary>
		/// Gets or sets the name of the file.
		/// </summary>
		/// <value>
		/// The name of the file.
		/// </value>
		public string FileName {get;private set;}

		/// <summary>
		/// Gets the OpenGL texture handle. Textures in an atlas use the handle of the atlas texture.
		/// </summary>
		public int GLTextureHandle
		{
			get
			{
				if (IsInAtlas)
				{
					return ReferencedAtlasTexture.GLTextureHandle;
				}
				return textureGLHandle;
			}
		}

		/// <summary>
		/// Gets or sets the vertices.
		/// </summary>
		public Vector2D[] Vertices { get; set; }

		/// <summary>
		/// Gets the size.
		/// In units: px.
		/// </summary>
		/// <value>
		/// The size.
		/// </value>
		public Vector2D Size
		{
			get
			{
				return size;
			}
		}
		
		/// <summary>
		/// Gets or sets the center.
		/// </summary>
		/// <value>
		/// The center.
		/// </value>
		public Vector2D Center
		{
			get
			{
				return center;
			}
			set
			{
				center = value;

				precalculatedOffsetForRendering.X = -(center.X - size.X * 0.5f) / size.X;
				precalculatedOffsetForRendering.Y = -(center.Y - size.Y * 0.5f) / size.Y;
			}
		}
		
		/// <summary>
		/// Gets a value indicating whether this instance is in atlas.
		/// </summary>
		/// <value>
		/// <c>true</c> if this instance is in atlas; otherwise, <c>false</c>.
		/// </value>
		public bool IsInAtlas{get; private set;}
		
		/// <summary>
		/// Gets the texture atlas info.
		/// </summary>
		/// <value>
		/// The texture atlas info.
		/// </value>
		public TextureAtlasInfoSingleImage TextureAtlasInfo{get; private set;}
		
		/// <summary>
		/// Gets the texture.
		/// </summary>
		/// <value>
		/// The texture.
		/// </value>
		public ITexture ReferencedAtlasTexture{get; private set;}

		/// <summary>
		/// The current loading state of the texture.
		/// </summary>
		public TextureStreamingState TextureStreamingState {get; private set;}

		/// <summary>
		/// Gets the settings in which the texture was requested.
		/// </summary>
		public TextureSettings Settings { get { return settings; } }
		
		/// <summary>
		/// True if the texture was loaded succesfully.
		/// </summary>
		internal bool LoadedSuccesfully { get; private set; }
		#region Methods

		/// <summary>
		/// Loads the bitmap from disc
		/// </summary>
		public void LoadBitmap()
		{
			LoadBitmap(true);
		}
		
		/// <summary>
		/// Loads the bitmap from disc
		/// </summary>
		public void LoadBitmap(bool tryLoadingMips)
		{
			Name = Path.GetFileNameWithoutExtension(FileName);
			
			center.X = settings.centerX;
			center.Y = settings.centerY;
			
			if (data != IntPtr.Zero)
			{
				return;
			}

			int measurement = DebugTimer.StartMeasure("Loading texture bitmap for texture " + Name);
			
			bool compressedLoaded = false;
			
			#if !__IOS__
			if (tryLoadingMips)
			{
				string mipPath = Path.ChangeExtension(FileName, FileHandling.FileExtensionMips);
				
				if (File.Exists(mipPath))
				{
					mipmapsCompressed = Mipmaps.DeSerialize(mipPath);
					compressedLoaded = true;
				}
			}
			#endif
			
			int width = 0, height = 0;
			if (!compressedLoaded || settings.generatePoly)
			{
				if (FileName.EndsWith(".png") || FileName.EndsWith(".jpg") || FileName.EndsWith(".bmp"))
				{
					if (File.Exists(FileName))
					{
						data = global::SDL2.SDL_image.IMG_Load(FileName);
					}
					else
					{
						throw new Exception("Image " + FileName + " could not be found!");
					}
				}
				else if (FileName.EndsWith(".tga"))
				{
	                if (File.Exists(FileName))
					{
						byte[] imageBytes = TargaImage.LoadTargaImage(FileName, ref width, ref height);
		                dataPtr = Marshal.AllocHGlobal(imageBytes.Length);
		                Marshal.Copy(imageBytes, 0, dataPtr, imageBytes.Length);
		                data = global::SDL2.SDL.SDL_CreateRGBSurfaceFrom(dataPtr, width, height, 32, width * 4, 255u << 16, 255u << 8, 255u, 255u << 24);
					}
					else
					{
						throw new Exception("Image " + FileName + " could not be found!");
					}
				}
				else
				{
					Log.Write("Image " + FileName + " wasn't of supported format. Not loading.", DebugLevel.Error);
				}
			}

			DebugTimer.FinishMeasure(measurement);
		}
		
		/// <summary>
		/// Destroys bitmap if one exists.
		/// </summary>
		public void UnloadBitmap()
		{
			if (data != IntPtr.Zero)
			{
				global::SDL2.SDL.SDL_FreeSurface(data);
				data = IntPtr.Zero;
			}
			mipmapsCompressed = null;
		}
		
		/// <summary>
		/// Allocates texture from GPU and copies the bitmap over
		/// </summary>
		public void LoadToGPU()
		{
			if (data == IntPtr.Zero && mipmapsCompressed == null)
			{
				Log.Write("Can't load a OpenGL_Texture2D with no bitmap data to GPU.", DebugLevel.Warning);
				return;
			}

			if (PrivateConfig.DebugLogGPUTextureEvents)
			{
			    Log.Write("Uploading texture to GPU " + Name);
			}
			
			int measurement = DebugTimer.StartMeasure("Uploading texture to GPU for texture " + Name);
			LoadedSuccesfully = LoadToGPUFromBitmap(data, settings.wrappingMode);
			if (!LoadedSuccesfully)
			{
				Log.Write("Texture loading failed. Trying loading from fallback file.", DebugLevel.Warning);
				return;
			}
			
			DebugTimer.FinishMeasure(measurement);
			
			precalculatedOffsetForRendering.X = -(center.X - size.X * 0.5f) / size.X;
			precalculatedOffsetForRendering.Y = -(center.Y - size.Y * 0.5f) / size.Y;
		}

		public void UnloadFromGPU()
		{
			if (textureGLHandle > 0 && !IsInAtlas)
			{
				if (PrivateConfig.DebugLogGPUTextureEvents)
				{
					Log.Write("Freeing texture from GPU" + this.Name);
				}
				
				GL.DeleteTextures(1, ref textureGLHandle);
				textureGLHandle = 0;
				
				GraphicsManager.ChangeGPUTextureMemoryUsed(-textureSizeInBytes);
				
				if (PrivateConfig.DebugLogGPUTextureEvents)
				{
					Log.Write("Freed " + textureSizeInBytes.ToStringInvariant() + " bytes of texture memory.");
				}
			}
		}
		
		/// <summary>
		/// Blits the texture onto the view without any transformations,tinting or blending
		/// </summary>
		public void Draw(float x, float y, float z)
		{
			if (GraphicsManager.RenderingMode == RenderMode.Default)
			{
				GL_StateMachine.Texture2DEnabled = true;
				GL_StateMachine.BindTexture(this);
			}
			else
			{
				GraphicsManager.Renderer.PostFxBlurMaskSetAttributesAndEnableShader(this, z);
			}
			
			GL_StateMachine.BlendingEnabled = true;
			GL_StateMachine.SetBlend(BlendingFactorSrc.SrcAlpha, BlendingFactorDest.OneMinusSrcAlpha);
			
			GL.PushMatrix();
			GL.Translate(x - center.X, y - center.Y, z);
			
			GL.Begin(BeginMode.Quads);
			GL_StateMachine.Color4 = ColorF.White;

			GL.TexCoord2(0.0f, 0f); GL.Vertex3(0f, 0f, 0f);
			GL.TexCoord2(1.0f, 0f); GL.Vertex3(size.X, 0f, 0f);
			GL.TexCoord2(1.0f, 1f); GL.Vertex3(size.X, size.Y, 0f);
			GL.TexCoord2(0.0f, 1f); GL.Vertex3(0f, size.Y, 0f);
			
			GL.End();
			GL.PopMatrix();
			
			GL_StateMachine.Texture2DEnabled = false;
		}
		
		/// <summary>
		/// Blits the texture onto the view using translation,rotation and scale
		/// </summary>
		public void Draw(float x, float y, float z, float angle, float xscale, float yscale, ColorF coloralpha, BlendingMode blend)
		{
			if (GraphicsManager.RenderingMode == RenderMode.Default)
			{
			    switch (blend)
			    {
			        default:
			            break;
			            
			        case BlendingMode.Default:
			            Draw(x, y, z, angle, xscale, yscale, coloralpha.R, coloralpha.G, coloralpha.B, coloralpha.A, BlendSrc.SrcAlpha, BlendDest.OneMinusSrcAlpha);
			            break;

			        case BlendingMode.Additive:
			            Draw(x, y, z, angle, xscale, yscale, coloralpha.R, coloralpha.G, coloralpha.B, coloralpha.A, BlendSrc.SrcAlpha, BlendDest.One);
			            break;
			    }
			}
			else
			{
				GraphicsManager.Renderer.PostFxBlurMaskSetAttributesAndEnableShader(this, z);
				
				GL_StateMachine.BlendingEnabled = true;
				switch (blend)
				{
					case BlendingMode.Default:
						GL_StateMachine.SetBlend(BlendingFactorSrc.SrcAlpha, BlendingFactorDest.OneMinusSrcAlpha);
						break;
					case BlendingMode.Additive:
						GL_StateMachine.SetBlend(BlendingFactorSrc.SrcAlpha, BlendingFactorDest.One);
						break;
				}
				
				OpenTK.Graphics.OpenGL.GL.PushMatrix();
			
				if (IsInAtlas)
				{
				    IModelRenderBatch model = TextureAtlasInfo.ModelRenderBatch;
				    model.Bind();
				    
				    GL_StateMachine.SetColor4(coloralpha.R, coloralpha.G, coloralpha.B, System.Math.Max(0, coloralpha.A));
				    GL.Translate(x, y, z);
				    
				    if (angle != 0)
						GL.Rotate(angle, 0, 0, 1);
				    GL.Scale(xscale * this.size.X, yscale * this.size.Y, 1);
	
				    GL.Translate(precalculatedOffsetForRendering.X, precalculatedOffsetForRendering.Y, 0);
				    
				    model.Draw();
				}
				else
				{
					GL.Translate(x, y, z);

					if (angle != 0)
						 GL.Rotate(angle, 0, 0, 1);

					if (xscale != 1 || yscale != 1)
						 GL.Scale(xscale, yscale, 1);

					GL.Translate(-center.X, -center.Y, 0);

					GL.Begin(BeginMode.Quads);
					GL_StateMachine.SetColor4(coloralpha.R, coloralpha.G, coloralpha.B, System.Math.Max(0, coloralpha.A));

					GL.TexCoord2(0.0f, 0); GL.Vertex3(0, 0, 0);
					GL.TexCoord2(1.0f, 0); GL.Vertex3(size.X, 0, 0);
					GL.TexCoord2(1.0f, 1); GL.Vertex3(size.X, size.Y, 0);
					GL.TexCoord2(0.0f, 1); GL.Vertex3(0, size.Y, 0);

					GL.End();
				}
			
				OpenTK.Graphics.OpenGL.GL.PopMatrix();
			}
		}

		/// <summary>
		/// Doesn't blend, use only for GUI and such.
		/// </summary>
		public void Draw(float x, float y, float z, float angle, float xscale, float yscale, float r, float g, float b, float a, BlendingMode blend)
		{
			switch (blend)
			{
				default:
					break;

				case BlendingMode.Default:
					Draw(x, y, z, angle, xscale, yscale, r, g, b, a, BlendSrc.SrcAlpha, BlendDest.OneMinusSrcAlpha);
					break;

				case BlendingMode.Additive:
					Draw(x, y, z, angle, xscale, yscale, r, g, b, a, BlendSrc.SrcAlpha, BlendDest.One);
					break;
			}
		}
		
		/// <summary>
		/// Draw the vertices with alpha transformations.
		/// </summary>
		public void Draw(float x, float y, float z, float angle, float xscale, float yscale, ColorF coloralpha, BlendSrc src, BlendDest dest)
		{
			Draw(x, y, z, angle, xscale, yscale, coloralpha.R, coloralpha.G, coloralpha.B, coloralpha.A, src, dest);
		}
		
		/// <summary>
		/// Blits the texture onto the view using translation,rotation and scale
		/// </summary>
		public void Draw(float x, float y, float z, float angle, float xscale, float yscale, float r, float g, float b, float a, BlendSrc src, BlendDest dest)
		{
			if (GraphicsManager.RenderingMode == RenderMode.Default)
			{
				GL_StateMachine.Texture2DEnabled = true;
				GL_StateMachine.BindTexture(this);
			}
			else
			{
				GraphicsManager.Renderer.PostFxBlurMaskSetAttributesAndEnableShader(this, z);
			}
			
			GL_StateMachine.BlendingEnabled = true;
			GL_StateMachine.SetBlend(src, dest);
			
			GL.PushMatrix();
			
			if (IsInAtlas)
			{
			    IModelRenderBatch model = TextureAtlasInfo.ModelRenderBatch;
			    model.Bind();
			    
			    GL_StateMachine.SetColor4(r, g, b, System.Math.Max(0, a));
			    GL.Translate(x, y, z);
			    
			    if (angle != 0)
					GL.Rotate(angle, 0, 0, 1);
			    GL.Scale(xscale * this.size.X, yscale * this.size.Y, 1);

				GL.Translate(precalculatedOffsetForRendering.X, precalculatedOffsetForRendering.Y, 0);
			    
			    model.Draw();
			}
			else
			{
				GL.Translate(x, y, z);

				if (angle != 0)
					 GL.Rotate(angle, 0, 0, 1);

				if (xscale != 1 || yscale != 1)
					 GL.Scale(xscale, yscale, 1);

				GL.Translate(-center.X, -center.Y, 0);

				GL.Begin(BeginMode.Quads);
				GL_StateMachine.SetColor4(r, g, b, System.Math.Max(0, a));

				GL.TexCoord2(0.0f, 0); GL.Vertex3(0, 0, 0);
				GL.TexCoord2(1.0f, 0); GL.Vertex3(size.X, 0, 0);
				GL.TexCoord2(1.0f, 1); GL.Vertex3(size.X, size.Y, 0);
				GL.TexCoord2(0.0f, 1); GL.Vertex3(0, size.Y, 0);

				GL.End();
			}
			
			GL.PopMatrix();
			
			GL_StateMachine.Texture2DEnabled = false;
		}
		
		
		/// <summary>
		/// Draw the vertices with different alpha transformation for RGB and A.
		/// </summary>
		public void Draw(float x, float y, float z, float angle, float xscale, float yscale, ColorF coloralpha, BlendSrc src, BlendDest dest, BlendSrc srcA, BlendDest destA)
		{
			Draw(x, y, z, angle, xscale, yscale, coloralpha.R, coloralpha.G, coloralpha.B, coloralpha.A, src, dest, srcA, destA);
		}
		
		/// <summary>
		/// Blits the texture onto the view using translation,rotation and scale
		/// </summary>
		public void Draw(float x, float y, float z, float angle, float xscale, float yscale, float r, float g, float b, float a, BlendSrc src, BlendDest dest, BlendSrc srcA, BlendDest destA)
		{
			if (GraphicsManager.RenderingMode == RenderMode.Default)
			{
				GL_StateMachine.Texture2DEnabled = true;
				GL_StateMachine.BindTexture(this);
			}
			else
			{
				GraphicsManager.Renderer.PostFxBlurMaskSetAttributesAndEnableShader(this, z);
			}
			
			GL_StateMachine.BlendingEnabled = true;
			GL_StateMachine.SetBlendSeparate(src, dest, srcA, destA);
			
			GL.PushMatrix();
			
			if (IsInAtlas)
			{
			    IModelRenderBatch model = TextureAtlasInfo.ModelRenderBatch;
			    model.Bind();
			    
			    GL_StateMachine.SetColor4(r, g, b, System.Math.Max(0, a));
			    GL.Translate(x, y, z);
			    
			    if (angle != 0)
					GL.Rotate(angle, 0, 0, 1);
			    GL.Scale(xscale * this.size.X, yscale * this.size.Y, 1);
				
			    GL.Translate(precalculatedOffsetForRendering.X, precalculatedOffsetForRendering.Y, 0);
			    model.Draw();
			}
			else
			{
				GL.Translate(x, y, z);
				
				if (angle != 0)
					GL.Rotate(angle, 0, 0, 1);
				
				if (xscale != 1 || yscale != 1)
					 GL.Scale(xscale, yscale, 1);
				
				GL.Translate(-center.X, -center.Y, 0);
				
				GL.Begin(BeginMode.Quads);
				GL_StateMachine.SetColor4(r, g, b, a);

				GL.TexCoord2(0.0f, 0); GL.Vertex3(0, 0, 0);
				GL.TexCoord2(1.0f, 0); GL.Vertex3(size.X, 0, 0);
				GL.TexCoord2(1.0f, 1); GL.Vertex3(size.X, size.Y, 0);
				GL.TexCoord2(0.0f, 1); GL.Vertex3(0, size.Y, 0);
				
				GL.End();
			}
			
			GL.PopMatrix();
		}
		
		/// <summary>
		/// Blits the texture onto the view using translation,rotation and scale
		/// </summary>
		public void DrawNonTexturedQuad(float x, float y, float z, float angle, float xscale, float yscale)
		{
			GL_StateMachine.Texture2DEnabled = false;
			GL.PushMatrix();
			
			GL.Translate(x, y, z);
			
			if (angle != 0)
				 GL.Rotate(angle, 0, 0, 1);
			
			if (xscale != 1 || yscale != 1)
				GL.Scale(xscale, yscale, 1);
			
			GL.Translate(-center.X, -center.Y, 0);
			
			GL.Begin(BeginMode.Quads);

			GL.TexCoord2(0.0f, 0); GL.Vertex3(0, 0, 0);
			GL.TexCoord2(1.0f, 0); GL.Vertex3(size.X, 0, 0);
			GL.TexCoord2(1.0f, 1); GL.Vertex3(size.X, size.Y, 0);
			GL.TexCoord2(0.0f, 1); GL.Vertex3(0, size.Y, 0);
			
			GL.End();
			GL.PopMatrix();
		}
		
		/// <summary>
		/// Prepares the object for <see cref="EndRenderToTexture"/>.
		/// </summary>
		public void BeginRenderToTexture()
		{
			GL.Viewport(0, 0, (int)size.X, (int)size.Y);
		}
		
		/// <summary>
		/// Renders onto a texture. COPIES
		/// The GL_StateMachine.SetProjection(); etc can be used to set up the projection.
		/// </summary>
		public void EndRenderToTexture()
		{
			GL_StateMachine.Texture2DEnabled = true;
			GL_StateMachine.BindTexture(textureGLHandle);

			GL.CopyTexSubImage2D(TextureTarget.Texture2D, 0, 0, 0, 0, 0, (int)size.X, (int)size.Y);
			
			Globals.RenderWindow.ResizeViewportNow();
		}

		/// <summary>
		/// Copies all the color data from the currently active backbuffer to the texture.
		/// </summary>
		public void CopyBackbufferToTexture()
		{
			GL_StateMachine.Texture2DEnabled = true;
			GL_StateMachine.BindTexture(textureGLHandle);
			
			GL.CopyTexSubImage2D(TextureTarget.Texture2D, 0, 0, 0, (int)Globals.RenderWindow.ViewportOffset.X, (int)Globals.RenderWindow.ViewportOffset.Y, (int)Globals.RenderWindow.ViewportSize.X, (int)Globals.RenderWindow.ViewportSize.Y);
		}

		public void CopyBackbufferToTextureInv()
		{
			GL.Flush();

			GL_StateMachine.Texture2DEnabled = true;
			GL_StateMachine.BindTexture(textureGLHandle);

			// GL copies no negative extents: the viewport is read, turned half round (both axes mirrored) and uploaded.
			int[] pixels = new int[(int)Globals.RenderWindow.ViewportSize.X * (int)Globals.RenderWindow.ViewportSize.Y];
			GL.ReadPixels((int)Globals.RenderWindow.ViewportOffset.X, (int)Globals.RenderWindow.ViewportOffset.Y, (int)Globals.RenderWindow.ViewportSize.X, (int)Globals.RenderWindow.ViewportSize.Y, PixelFormat.Rgba, PixelType.UnsignedByte, pixels);
			Array.Reverse(pixels);
			GL.TexSubImage2D(TextureTarget.Texture2D, 0, 0, 0, (int)Globals.RenderWindow.ViewportSize.X, (int)Globals.RenderWindow.ViewportSize.Y, PixelFormat.Rgba, PixelType.UnsignedByte, pixels);
		}

		public ColorF GetColorAtTexPosition(int xpos, int ypos)
		{
			return GetColorAtTexCoord(xpos / size.X, ypos / size.Y);
		}

		public ColorF GetColorAtTexCoord(float xpos, float ypos)
		{
			GL.PushMatrix();
			GL.MatrixMode(MatrixMode.Projection);
			GL.PushMatrix();
			GL.LoadIdentity();
			GL.Ortho(0, 1, 1, 0, -1000, 1000); // note: y-axis inverted!
			GL.MatrixMode(MatrixMode.Modelview);
			GL.LoadIdentity();
			
			int offsetx = (int)Globals.RenderWindow.ViewportOffset.X;
			int offsety = (int)Globals.RenderWindow.ViewportOffset.Y;
		
			GL.Enable(EnableCap.ScissorTest);
			GL.Scissor(offsetx, offsety, 1, 1);

			GL.ClearColor(0, 0, 0, 0);
			GL.Clear(ClearBufferMask.ColorBufferBit);

			GL_StateMachine.Texture2DEnabled = true;
			GL_StateMachine.BindTexture(textureGLHandle);

			GL.Begin(BeginMode.Points);
			GL.TexCoord2(xpos, ypos);
			GL.Vertex2(0, 1);
			GL.End();

			IntPtr texmem = Marshal.AllocHGlobal(4);
			GL.ReadPixels(offsetx, offsety, 1, 1, PixelFormat.Rgba, PixelType.UnsignedByte, texmem);
			
			ColorF result = new ColorF(Marshal.ReadByte(texmem, 0) * Matf.ColorbyteToFloatMultiplier, Marshal.ReadByte(texmem, 1) * Matf.ColorbyteToFloatMultiplier, Marshal.ReadByte(texmem, 2) * Matf.ColorbyteToFloatMultiplier, Marshal.ReadByte(texmem, 3) * Matf.ColorbyteToFloatMultiplier);

			Marshal.FreeHGlobal(texmem);

			GL_StateMachine.Texture2DEnabled = false;
			
			GL.Disable(EnableCap.ScissorTest);
			GL.PopMatrix();
			GL.MatrixMode(MatrixMode.Projection);
			GL.PopMatrix();
			GL.MatrixMode(MatrixMode.Modelview);
			
			return result;
		}

		public void ToColorArray(ref ColorF[,] colors)
		{
			throw new NotSupportedException("Reading an OpenGL_Texture into a color array is not supported.");
		}
		
		/// <summary>
		/// Deletes texture from GPU, destroys surface
		/// </summary>
		public void Dispose()
		{
			if (textureGLHandle > 0 && !IsInAtlas)
			{
				GL_StateMachine.Texture2DEnabled = true;
				GL_StateMachine.BindTexture(textureGLHandle);
				GL_StateMachine.BindTexture(0);
				
				GL.DeleteTextures(1, ref textureGLHandle);
				textureGLHandle = 0;
                DisposeBitmap();
                
                if (TextureAtlasInfo != null && TextureAtlasInfo.ModelRenderBatch != null)
                {
                	TextureAtlasInfo.ModelRenderBatch.Dispose();
                	TextureAtlasInfo.ModelRenderBatch = null;
                }
                
                GraphicsManager.ChangeGPUTextureMemoryUsed(-textureSizeInBytes);
                
                if (PrivateConfig.DebugLogGPUTextureEvents)
				{
					Log.Write("Freeing " + textureSizeInBytes.ToStringInvariant() + " bytes of texture memory.");
				}
			}

			GC.SuppressFinalize(this);
		}
		
        public void DisposeBitmap()
        {
            if (data != IntPtr.Zero)
			{
				global::SDL2.SDL.SDL_FreeSurface(data);
				data = IntPtr.Zero;
			}
			
			if (dataPtr != IntPtr.Zero)
			{
				Marshal.FreeHGlobal(dataPtr);
				dataPtr = IntPtr.Zero;
			}
        }
        
        public byte[][] GetMipmaps()
		{
			bool isBinary = IsFormatCompressed(settings.format);
			
			int unused;
			ErrorCode eGL;
			
			if (isBinary)
			{
				GL.GetTexLevelParameter(TextureTarget.Texture2D, 0, GetTextureParameter.TextureCompressed, out unused);
				if ((eGL = GL.GetError()) != ErrorCode.NoError)
				{
					Log.Write("OpenGL_Texture2D mipmapsCompressed loading error:  GL.GetTexLevelParameter(TextureTarget.Texture2D, 0, GetTextureParameter.TextureCompressed, out isCompressedSuccesfully); " + eGL, DebugLevel.Error);
				}
				
				if (unused == 0)
				{
					Log.Write("Could not compress texture " + Name, DebugLevel.Warning);
				}
			}
			
			int sizeX = (int)size.X;
			int sizeY = (int)size.Y;
			
			int mipLevels = (int)System.Math.Ceiling(System.Math.Log(System.Math.Min(sizeX, sizeY), 2)) + 1;
			
			byte[][] mip = new byte[mipLevels][];
			
			for (int i = 0; i < mipLevels; i++)
			{
				int mipLevelSizeInBytes;
				if (isBinary)
				{
					GL.GetTexLevelParameter(TextureTarget.Texture2D, i, GetTextureParameter.TextureCompressedImageSize, out mipLevelSizeInBytes);
					if ((eGL = GL.GetError()) != ErrorCode.NoError)
					{
						Log.Write("OpenGL_Texture2D mipmapsCompressed loading error:  GL.GetTexLevelParameter(TextureTarget.Texture2D, i, GetTextureParameter.TextureCompressedImageSize, out mipLevelSizeInBytes); " + eGL, DebugLevel.Error);
					}
				}
				else
				{
					mipLevelSizeInBytes = sizeX * sizeY * GetBytesPerPixelUncommpressed(settings.format);
				}
				
				var buf = new byte[mipLevelSizeInBytes];
				
				if (isBinary)
				{
					GL.GetCompressedTexImage(TextureTarget.Texture2D, i, buf);
					if ((eGL = GL.GetError()) != ErrorCode.NoError)
					{
						Log.Write("GL.GetCompressedTexImage(TextureTarget.Texture2D, i, mip); " + eGL, DebugLevel.Error);
					}
				}
				else
				{
					PixelFormat pixelFormat = GetPixelFormatUncompressed(settings.format);
					GL.GetTexImage(TextureTarget.Texture2D, i, pixelFormat, PixelType.UnsignedByte, buf);
					if ((eGL = GL.GetError()) != ErrorCode.NoError)
					{
						Log.Write("GL.GetTexImage(TextureTarget.Texture2D, i, pixelFormat, PixelType.UnsignedByte, mip); " + eGL, DebugLevel.Error);
					}
				}

				mip[i] = buf;
				
				sizeX /= 2;
				sizeY /= 2;
				
				eGL = GL.GetError();
				if (eGL != ErrorCode.NoError)
				{
					Log.Write("OpenGL_Texture2D mipmapsCompressed loading error: " + eGL, DebugLevel.Error);
				}
			}
			
			return mip;
		}
        
        /// <summary>
		/// Return a string representation of the texture
		/// </summary>
		public override string ToString()
		{
			return Name;
		}
		#region Texture
		
		/// <summary>
		/// Loads the contents of a bitmap to the GPU
		/// </summary>
		/// <param name="bitmap">The bitmap.</param>
		/// <param name="wrapping">The texture wrapping.</param>
		/// <returns>
		/// Returns whether the upload was succesful.
		/// </returns>
		unsafe bool LoadToGPUFromBitmap(IntPtr bitmap, TextureWrappingMode wrapping)
		{
			global::SDL2.SDL.SDL_Surface surface;
			
			int w, h;
			if (mipmapsCompressed != null)
			{
				w = mipmapsCompressed.sizeX;
				h = mipmapsCompressed.sizeY;
			}
			else
			{
				surface = (global::SDL2.SDL.SDL_Surface)Marshal.PtrToStructure(data, typeof(global::SDL2.SDL.SDL_Surface));
				w = surface.w;
				h = surface.h;
			}
			
			bool containedError = false;
			
			this.size.X = w;
			this.size.Y = h;

			this.hasMipmaps = true;

			GL_StateMachine.Texture2DEnabled = true;

			GL.GenTextures(1, out textureGLHandle);
			GL_StateMachine.BindTexture(textureGLHandle);
			
			PixelInternalFormat internalFormat;
			
			if (mipmapsCompressed != null)
			{
				internalFormat = GetInternalFormat(mipmapsCompressed.format);
				settings.format = mipmapsCompressed.format;
				
				bool isBinary = IsFormatCompressed(mipmapsCompressed.format);

				int sizeX = mipmapsCompressed.sizeX, sizeY = mipmapsCompressed.sizeY;

				int mipLevel;

				for (mipLevel = 0; mipLevel < mipmapsCompressed.mipLevelCount; mipLevel++)
				{
					byte[] data = mipmapsCompressed.data[mipLevel];

					if (data.Length == 0) { break; }

					fixed(void* dataPtr = &data[0])
					{
						IntPtr ptr = (IntPtr)dataPtr;
						if (isBinary)
						{
							GL.CompressedTexImage2D(TextureTarget.Texture2D, mipLevel, internalFormat, sizeX, sizeY, 0, data.Length, ptr);

							ErrorCode eGL;
							if ((eGL = GL.GetError()) != ErrorCode.NoError)
							{
								Log.Write("OpenGL_Texture2D mipmapsCompressed loading error: GL.CompressedTexImage2D(TextureTarget.Texture2D, i, internalFormat, w, h, 0, data.Length, (IntPtr)dataPtr); - " + sizeX.ToStringInvariant() + "x" + sizeY.ToStringInvariant() + " - " + eGL.ToString(), DebugLevel.Warning);
								containedError = true;
							}
							
							int isCompressed;
							GL.GetTexLevelParameter(TextureTarget.Texture2D, mipLevel, GetTextureParameter.TextureCompressed, out isCompressed);
						}
						else
						{
							PixelFormat format = GetPixelFormatUncompressed(settings.format);
							GL.TexImage2D(TextureTarget.Texture2D, mipLevel, internalFormat, sizeX, sizeY, 0, format, PixelType.UnsignedByte, ptr);

							ErrorCode eGL;
							if ((eGL = GL.GetError()) != ErrorCode.NoError)
							{
								Log.Write("OpenGL_Texture2D mipmapsCompressed loading error: GL.CompressedTexImage2D(TextureTarget.Texture2D, i, internalFormat, w, h, 0, data.Length, (IntPtr)dataPtr); - " + sizeX.ToStringInvariant() + "x" + sizeY.ToStringInvariant() + " - " + eGL.ToString(), DebugLevel.Warning);
								containedError = true;
							}
						}
					}
					
					sizeX /= 2;
					sizeY /= 2;
					
					if (sizeX == 0) sizeX = 1;
					if (sizeY == 0) sizeY = 1;
				}

				GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMaxLevel, mipLevel - 1);
				ErrorCode eGLimpl;
				if ((eGLimpl = GL.GetError()) != ErrorCode.NoError)
				{
					Log.Write("OpenGL_Texture2D mipmapsCompressed loading error: " + sizeX.ToStringInvariant() + "x" + sizeY.ToStringInvariant() + " - " + eGLimpl.ToString(), DebugLevel.Warning);
					containedError = true;
				}
				
				
				if (!PrivateConfig.TextureStreamingEnabled)
				{
					mipmapsCompressed = null; // Trash this massive struct!
				}
			}
			else
			{
				internalFormat = GetInternalFormat(settings.format);

				GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.GenerateMipmap, 1);
				surface = (global::SDL2.SDL.SDL_Surface)Marshal.PtrToStructure(data, typeof(global::SDL2.SDL.SDL_Surface));

				PixelFormat format;

				global::SDL2.SDL.SDL_PixelFormat fmt = (global::SDL2.SDL.SDL_PixelFormat)Marshal.PtrToStructure(surface.format, typeof(global::SDL2.SDL.SDL_PixelFormat));
				switch (fmt.BytesPerPixel)
				{
					case 1:
						format = PixelFormat.Alpha;
						break;

					case 3:
						if (fmt.Rmask == 0x000000ff)
						{
							format = PixelFormat.Rgb;
						}
						else
						{
							format = PixelFormat.Bgr;
						}
						break;

					case 4:
						if (fmt.Rmask == 0x000000ff)
						{
							format = PixelFormat.Rgba;
						}
						else
						{
							format = PixelFormat.Bgra;
						}
						break;

					default:
						format = PixelFormat.Bgra;

						Log.Write("   OpenGL_Texture - Warning: the image is not truecolor", DebugLevel.Warning);
						break;
				}

				GL.TexImage2D(TextureTarget.Texture2D, 0, internalFormat, w, h, 0, format, PixelType.UnsignedByte, surface.pixels);
			}
			
			if (IsFormatCompressed(settings.format))
			{
				int unused;
				GL.GetTexLevelParameter(TextureTarget.Texture2D, 0, GetTextureParameter.TextureCompressed, out unused);
				if (unused == 0)
				{
					Log.Write("Could not compress texture " + Name, DebugLevel.Warning);
				}
			}

			GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMinFilter, (int)TextureMinFilter.LinearMipmapLinear);
			GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMagFilter, (int)TextureMagFilter.Linear);

			switch (wrapping)
			{
				case TextureWrappingMode.ClampToEdge:
					GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureWrapS, (int)TextureWrapMode.ClampToEdge);
					GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureWrapT, (int)TextureWrapMode.ClampToEdge);
					break;
					
				case TextureWrappingMode.Clamp:
					GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureWrapS, (int)TextureWrapMode.Clamp);
					GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureWrapT, (int)TextureWrapMode.Clamp);
					break;
					
				case TextureWrappingMode.ClampToBorder:
					GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureWrapS, (int)TextureWrapMode.ClampToBorder);
					GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureWrapT, (int)TextureWrapMode.ClampToBorder);
					break;
					
				case TextureWrappingMode.Repeat:
					GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureWrapS, (int)TextureWrapMode.Repeat);
					GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureWrapT, (int)TextureWrapMode.Repeat);
					break;
					
				case TextureWrappingMode.MirroredRepeat:
					GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureWrapS, (int)TextureWrapMode.MirroredRepeat);
					GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureWrapT, (int)TextureWrapMode.MirroredRepeat);
					break;
			}
			
			ErrorCode eGLpost;
			if ((eGLpost = GL.GetError()) != ErrorCode.NoError)
			{
				Log.Write("OpenGL_Texture2D post setup error: - " + eGLpost.ToString(), DebugLevel.Warning);
				containedError = true;
			}
			
			textureSizeInBytes = CalculateSizeInBytes();
			GraphicsManager.ChangeGPUTextureMemoryUsed(textureSizeInBytes);

			if (PrivateConfig.DebugLogGPUTextureEvents)
			{
				Log.Write("Allocating " + textureSizeInBytes.ToStringInvariant() + " bytes / " + (textureSizeInBytes / 1024 / 1024).ToStringInvariant() + " MB of texture memory.");
			}
			
			if (containedError)
			{
				return false;
			}
			
			return true;
		}
		
	    long CalculateSizeInBytes()
		{
			long sizeInBytes = (int)size.X * (int)size.Y * 4L;
			
			switch (settings.format)
			{
				case TextureFormat.RgbaS3tcDxt1: sizeInBytes = sizeInBytes / 8; break;
				case TextureFormat.RgbaS3tcDxt3: sizeInBytes = sizeInBytes / 4; break;
				case TextureFormat.RgbaS3tcDxt5: sizeInBytes = sizeInBytes / 4; break;
				case TextureFormat.Luminance: sizeInBytes = sizeInBytes / 4; break;
			}
			
			if (hasMipmaps)
			{
				sizeInBytes = sizeInBytes * 4;
				sizeInBytes = sizeInBytes / 3;
			}
			
			return sizeInBytes;
		}
		
		internal static PixelInternalFormat GetInternalFormat(TextureFormat format)
		{
			switch (format)
			{
				case TextureFormat.Rgba:
					return PixelInternalFormat.Rgba8;
				
				case TextureFormat.RgbaS3tcDxt1:
					return PixelInternalFormat.CompressedRgbaS3tcDxt1Ext;
				case TextureFormat.RgbaS3tcDxt3:
					return PixelInternalFormat.CompressedRgbaS3tcDxt3Ext;
				case TextureFormat.RgbaS3tcDxt5:
					return PixelInternalFormat.CompressedRgbaS3tcDxt5Ext;
					
				case TextureFormat.Luminance:
					return PixelInternalFormat.Luminance8;
			}
			return PixelInternalFormat.Rgba8;
		}
		
		PixelFormat GetPixelFormatUncompressed(TextureFormat format)
		{
			switch (format)
			{
				case TextureFormat.Rgba:
					return PixelFormat.Rgba;
					
				case TextureFormat.Luminance:
					return PixelFormat.Luminance;
			}
			return PixelFormat.Rgba;
		}
		
		bool IsFormatCompressed(TextureFormat internalFormat)
		{
			return (byte)internalFormat != 0 && internalFormat != TextureFormat.Luminance;
		}

		byte GetBytesPerPixelUncommpressed(TextureFormat internalFormat)
		{
			switch(internalFormat)
			{
				case TextureFormat.Rgba:
					return 4;
				
				case TextureFormat.Luminance:
					return 1;
			}
			return 4;
		}
		
		#endregion
		#endregion
	}
}
