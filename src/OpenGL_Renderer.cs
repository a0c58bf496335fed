/*
 * Draws each frame with OpenGL. A deferred pass lights normal-mapped geometry, then sprites,
 * models and particles are drawn forward, and post effects (depth-of-field blur, bloom, light
 * shafts, glitch, color levels) and several HUD layers follow. Init must run once with a current
 * GL context to link the shaders and create the fixed-size vertex batches, the offscreen targets
 * and a pool of occlusion query objects. Render then stores the given RendererState in the state
 * field, and every private draw method reads its camera, buffers and effect settings from there.
 * Size-dependent targets are rebuilt lazily at the start of Render, and occlusion queries issued
 * in one frame are polled in later frames, their handles going back to the pool. Pre-render tasks
 * run at the start of a frame, and PerformPostRenderTasks runs their completion actions and
 * empties the list.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using OpenTK;
using OpenTK.Graphics.OpenGL;
using AdvanceMath;
using TE.OpenGL;

namespace TE
{
  /// <summary>
  /// Owns every GL resource the renderer uses: linked programs, the two vertex batches, offscreen
  /// textures, the capture pixel buffer and the query pool. Per OpenGL rules, all calls must come
  /// from the thread holding the GL context.
  /// </summary>
  public class OpenGL_Renderer
	{
		// ########################################
		// ########## Occlusion query constants ###
		// ########################################
		private const int MAX_OCCLUSION_QUERIES = 1024;

		// ########################################
		// ########## Public variables ############
		// ########################################
		internal int drawcallsAccum;
		public int PreviousFrameDrawCallCount { get; private set; }

		// ########################################
		// ########## Member variables ############
		// ########################################
		// Screencapture
		private bool shouldCaptureScreenOnNextFrame = false;
		private string screencaptureSavePath;
		private Action<string> screencaptureCompleteCallback;
		/// <summary>
		/// Reset to zero, together with pendingScreencaptureDownload, whenever ConstructTextures
		/// deletes and regenerates the pixel buffer object.
		/// </summary>
		private int framesSinceLastScreenShotcapture = 0;
		private bool pendingScreencaptureDownload = false;
		private bool processingScreencaptureAfterDownload = false;
		/// <summary>
		/// Starts true and is set again by OnNeedsFramebufferRebuild.
		/// </summary>
		private bool needsToReconstructScreencaptureBuffer = true;
		/// <summary>
		/// Starts true, so the first Render after Init calls OnResized and rebuilds the offscreen
		/// textures a second time even though Init already built them. Render clears it after that
		/// rebuild.
		/// </summary>
		private bool needsToConstructTextures = true;
		private bool unmapScreencapturePBO = false;
		/// <summary>
		/// GL name of a pixel-pack buffer sized width × height × 4 bytes. 0 means none exists yet,
		/// which ConstructTextures checks before deleting one.
		/// </summary>
		private int screencapturePBO;
		private System.Drawing.Imaging.ImageCodecInfo screencaptureJpgEncoder;
		private System.Drawing.Imaging.EncoderParameters screencaptureJpgEncoderParams;
		/// <summary>
		/// Sized the same way, width × height × 4 bytes, e.g. 1280 × 720 gives 3,686,400.
		/// </summary>
		private byte[] screencaptureTemporaryBuffer;
		private bool copyScreencaptureToClipboard;

		// Prerendertasks
		private SynchronizedList<PreRenderTask> preRenderTasks = new SynchronizedList<PreRenderTask>();

		// Internal variables
		public RendererState state;
		/// <summary>
		/// Counts RenderLoadProgressBar calls to decide when the loading screen is cleared.
		/// </summary>
		private int loadProgressBarFrame = 0;
		/// <summary>
		/// Points at the state's light buffer for the current frame. BuildShadows and the deferred
		/// light loop both iterate it.
		/// </summary>
		private System.Collections.Generic.List<Light> lightList;
		/// <summary>
		/// Chooses whether after-postfx entity buffers draw with a less-or-equal depth test.
		/// DrawEntitiesForwardRendAfterPostFx rechecks it between buffers, so a buffer's Render can
		/// change it mid-loop.
		/// </summary>
		public bool DepthTestEntityWrappers = false;
		
		// textures
		private ColorF colorCorrectionColor;
		/// <summary>
		/// False until the first ConstructTextures. After that, each rebuild knows it must dispose
		/// the previous textures before making new ones.
		/// </summary>
		private bool hasTextures;
		/// <summary>
		/// Render target for light masks, shadows and fog alpha built in BuildShadows. Its size is
		/// the viewport divided by the profile's ShadowQuality cast to int, e.g. 1280 × 720 at
		/// quality 2 gives 640 × 360.
		/// </summary>
		private ITexture texShadows;
		/// <summary>
		/// Viewport-sized texture with several roles per frame. The deferred normal pass is copied
		/// into it and light shaders read it as their normals input; later each postfx stage copies
		/// the back buffer into it again as its source image.
		/// </summary>
		private ITexture texScreen;
		/// <summary>
		/// Eighth-size target holding red and green values written by distorter sprites and
		/// distortion particles. The blur and basic postfx shaders sample it.
		/// </summary>
		private ITexture texDistortion;
		/// <summary>
		/// Half-size target holding the horizontal blur pass, which the vertical pass reads.
		/// </summary>
		private ITexture texBlur;
		/// <summary>
		/// Half-size target whose red, green and alpha channels carry the per-pixel blurriness
		/// written in PostFxDrawBlurMaskToTexture.
		/// </summary>
		private ITexture texBlurMask;
		/// <summary>
		/// Quarter-size target holding bright areas extracted from the screen. The bloom passes
		/// then blur it in place.
		/// </summary>
		private ITexture texBloomExtractedBright;
		/// <summary>
		/// Scratch array matching the eleven blurOffsets0..blurOffsets10 uniforms. Each blur or
		/// bloom pass overwrites it before uploading, so no value carries over between passes.
		/// </summary>
		float[] blurOffsets = new float[11];
		/// <summary>
		/// Light-shaft source sprites are drawn here during the deferred pass. It is rebuilt
		/// whenever the wrap mode changes or the textures are reconstructed, at half or quarter
		/// size depending on DiffuseQuality.
		/// </summary>
		private ITexture texLightshafts;
		/// <summary>
		/// Bound in place of a missing alpha texture by PostFxBlurMaskSetAttributesAndEnableShader.
		/// </summary>
		private ITexture texEmpty;
		// Texture wrapping related
		private TextureWrappingMode lightShaftTextureWarppingMode = TextureWrappingMode.ClampToBorder;
		/// <summary>
		/// Set by SetLightShaftTextureWrappingMode and cleared by ConstructLightShaftTexture, which
		/// Render calls at the start of the next frame.
		/// </summary>
		private bool lightShaftTextureWrappingModeChanged;
		/// <summary>
		/// Half size at Best DiffuseQuality, quarter size otherwise. It receives the diffuse color
		/// of normal-mapped geometry, and every deferred light shader reads it as parameter 1.
		/// </summary>
		ITexture texDeferredDiffuse;
		/// <summary>
		/// Raw GL texture name of the window's depth buffer. It is bound as the depth input of the
		/// light shaders when the ATI hack is off.
		/// </summary>
		int texDepth;
		/// <summary>
		/// Used instead of texDepth when PrivateConfig.ATIGLHackEnabled is set; the back buffer's
		/// depth is copied into it after the normal pass.
		/// </summary>
		ITextureDepth texDepthA;		
		public readonly float ShadowLayerBias = 30.0f;		
		public readonly float ShadowLayerDepth = 0.0f;
		/// <summary>
		/// Light-mask texture bound while the light quads and shadow geometry from shadowVBO are
		/// drawn into texShadows.
		/// </summary>
		ITexture texLightmasks;
		// Shaders	
		IFragmentShader shdSoftShadows;
		IFragmentShader shdFog;
		// Geometry buffers
		IModelRenderBatch shadowVBO;
		/// <summary>
		/// Same fixed 65,535-vertex capacity. Normal-mapped render buffers with a nonzero
		/// modelRangeCount draw their slice of this batch instead of their own model.
		/// </summary>
		IModelRenderBatch dynamicGeometryVBO;					   
		// Shader programs
		List<OpenGL_GLSL_LinkedShader> shaders = new List<OpenGL_GLSL_LinkedShader>();
		OpenGL_GLSL_LinkedShader shDeferredPass0Model;
		OpenGL_GLSL_LinkedShader shDeferredSunLight;
		OpenGL_GLSL_LinkedShader shDeferredSunLightNoSun;
		OpenGL_GLSL_LinkedShader shDeferredPointLight;
		OpenGL_GLSL_LinkedShader shDeferredPointLightNoSpecular;
		OpenGL_GLSL_LinkedShader shDeferredPointLightDebugCoverage;
		OpenGL_GLSL_LinkedShader shDeferredSpotLight;
		OpenGL_GLSL_LinkedShader shDeferredSpotLightNoSpecular;
		OpenGL_GLSL_LinkedShader shDeferredSpotLightDebugCoverage;
		OpenGL_GLSL_LinkedShader shDeferredPathLight;
		OpenGL_GLSL_LinkedShader shDeferredPathLightNoSpecular;
		OpenGL_GLSL_LinkedShader shDeferredPathLightDebugCoverage;
		OpenGL_GLSL_LinkedShader shTextured;
		OpenGL_GLSL_LinkedShader shFog;
		OpenGL_GLSL_LinkedShader shParticles;
		OpenGL_GLSL_LinkedShader shPostFxPass0;
		OpenGL_GLSL_LinkedShader shBlurPass0Mask;
		OpenGL_GLSL_LinkedShader shBlurPass0MaskModel;
		OpenGL_GLSL_LinkedShader shBlurPass1X;
		OpenGL_GLSL_LinkedShader shBlurPass2Y;
		OpenGL_GLSL_LinkedShader shBlurPass2Y_Pass0;
		OpenGL_GLSL_LinkedShader shBlurPass2Y_Pass0Noise;
		OpenGL_GLSL_LinkedShader shBloomPass0ExtractBright;
		OpenGL_GLSL_LinkedShader shBloomPass1X;
		OpenGL_GLSL_LinkedShader shBloomPass1X_20;
		OpenGL_GLSL_LinkedShader shBloomPass1X_40;
		OpenGL_GLSL_LinkedShader shBloomPass2Y;
		OpenGL_GLSL_LinkedShader shBloomPass2Y_Glitch;
		OpenGL_GLSL_LinkedShader shLightshafts_20;
		OpenGL_GLSL_LinkedShader shLightshafts_40;
		OpenGL_GLSL_LinkedShader shGlitch;
		OpenGL_GLSL_LinkedShader shWhite;
		OpenGL_GLSL_LinkedShader shBlit;

		// Renderer occlusion culling fields
		Stack<int> lowlevelQueryHandles = new Stack<int>();
    /// <summary>
    /// Queries issued in earlier frames whose results have not been read yet. Render polls these
    /// entries and removes them.
    /// </summary>
    List<OcclusionQuery> pendingOcclusionQueries = new List<OcclusionQuery>();

		// Postfx properties
		public float PostFxBlurDepthOfField;
		public float PostFxBlurFocalPlaneZ;
		public float PostFxBlurSpread;
		public float PostFxBlurInfinity;
		public float PostFxBlurExtraBlurriness;		
		public float PostFxSaturation;
		public float PostFxInBlackRed;
		public float PostFxInWhiteRed;
		public float PostFxInBlackGreen;
		public float PostFxInWhiteGreen;
		public float PostFxInBlackBlue;
		public float PostFxInWhiteBlue;
		public float PostFxBloomThreshold;
		public float PostFxGlitchAmount;
		public float PostFxNoiseAmount;	
		public LightshaftType PostFxLightshaftType;
		public bool PostFxLightshaftsEnabled;
		public float PostFxLightshaftExposure;
		public float PostFxLightshaftDecay;
		public float PostFxLightshaftDensity;
		public Vector3D PostFxLightShaftSourcePosition;
		public float FadeToBlackValue;
		public bool BlackOutEnabled;

		// Lights related properties
		public Vector3D SunPosition;
		public float SunRadius;
		public ColorF SunColor;

		// General properties
		public float SkyAngle;
		public ITexture SkyBoxTexture;
		public Action OnResized;
		//------------------------------------------
		// Public methods
		//------------------------------------------		
		public void Init()
		{
			// The steps run in this order: shaders first, then the two vertex batches, the shared
			// textures, the size-dependent targets and capture buffer, and finally the query pool.
			// Every step needs a current GL context.
			Log.Write("Renderer - InitShaders");
			InitShaders();

			Log.Write("Renderer - ShadowVBO");
			// The batch is filled with 65,535 blank vertices and baked once, which gives its
			// buffer a fixed capacity. Render later passes each frame's vertices and count to
			// UpdateVertices.
			this.shadowVBO = GraphicsManager.Core.CreateModelRenderBatch(true);							
			for (int i = 0; i < ushort.MaxValue; i++) {		
				shadowVBO.AddVertice(new VertexPositionTexcoordNormalScale());
			}
			shadowVBO.Bake(true);

			Log.Write("Renderer - DynamicGeometryVBO");
			// Same fixed-capacity setup, for dynamic geometry that is drawn by range.
			this.dynamicGeometryVBO = GraphicsManager.Core.CreateModelRenderBatch(true);							
			for (int i = 0; i < ushort.MaxValue; i++) {		
				dynamicGeometryVBO.AddVertice(new VertexPositionTexcoordNormalScale());
			}
			dynamicGeometryVBO.Bake(true);
			
			Log.Write("Renderer - TexLightmasks");
			this.texLightmasks = GraphicsManager.GetTexture("lightmasks");
			Log.Write("Renderer - TexEmpty");
			this.texEmpty = GraphicsManager.GetTexture("empty");            

			Log.Write("Renderer - ConstructTextures");
			// Built from the current viewport size. Render rebuilds them on its first frame as
			// well, because needsToConstructTextures starts true.
			this.ConstructTextures();

			Log.Write("Renderer -  ConstructScreencaptureTemporaryBuffer");
			this.ConstructScreencaptureTemporaryBuffer();

			// Generate a bunch of query objects to use for occlusion testing
			Log.Write("Renderer - OcclusionQueries");
			int[] queries = new int[MAX_OCCLUSION_QUERIES];
			// All 1024 names are created in one call and pushed onto the pool stack.
			GL.GenQueries(MAX_OCCLUSION_QUERIES, queries);
			for (int i = 0; i < MAX_OCCLUSION_QUERIES; i++) { lowlevelQueryHandles.Push(queries[i]); }

			// Intitialize
			Log.Write("Renderer - ScreenCapture");
			// Reading the property is enough to link the blit program now rather than on first
			// use.
			_ = this.ShBlit;
		}
		/// <summary>
		/// Can be called again to reload. The previous programs are disposed and the list is
		/// emptied first, so every field below is reassigned from newly linked programs.
		/// </summary>
		internal void InitShaders()
		{
	    foreach(var shader in this.shaders) {
	      shader.Dispose();
	    }
	    this.shaders.Clear();
	    this.shBlit = null; // disposed above with the others; ShBlit makes it again

			// Deferred
			this.shDeferredPass0Model					    = this.AddShaderProgram("deferredpass0_model", "deferredpass0_model");			
			// The third argument is metadata, which the handle loop below reads to decide which
			// uniforms each light program needs.
			this.shDeferredSunLightNoSun			    = this.AddShaderProgram("deferredlight", "deferredsunlight_nosun", "light_nosun");
			this.shDeferredSunLight				        = this.AddShaderProgram("deferredlight", "deferredsunlight", "light_sun");			
			this.shDeferredPointLight	           = this.AddShaderProgram("deferredlight", "deferredpointlight", "light_point");
			this.shDeferredPointLightNoSpecular	 = this.AddShaderProgram("deferredlight", "deferredpointlight_nospecular", "light_point");
			this.shDeferredPointLightDebugCoverage	=this.AddShaderProgram("deferredlight", "deferredpointlight_debugcoverage", "light_point_debugcoverage");
			this.shDeferredSpotLight				    = this.AddShaderProgram("deferredlight", "deferredspotlight", "light_spot");
			this.shDeferredSpotLightNoSpecular		= this.AddShaderProgram("deferredlight", "deferredspotlight_nospecular", "light_spot");
			this.shDeferredSpotLightDebugCoverage	=this.AddShaderProgram("deferredlight", "deferredspotlight_debugcoverage", "light_spot_debugcoverage");
			this.shDeferredPathLight		   	      = this.AddShaderProgram("deferredlight", "deferredpathlight", "light_path");
			this.shDeferredPathLightNoSpecular		= this.AddShaderProgram("deferredlight", "deferredpathlight_nospecular", "light_path");
      this.shDeferredPathLightDebugCoverage	=this.AddShaderProgram("deferredlight", "deferredpathlight_debugcoverage", "light_path_debugcoverage");


			// Forward-rendering
			this.shTextured				= this.AddShaderProgram("textured_model", "textured_model");
			this.shFog					= this.AddShaderProgram("defaultvert", "fog");
			this.shParticles			= this.AddShaderProgram("particles", "particles");

			// Handle slots are small integers chosen per program, and SetParameter later refers to
			// the same slot numbers, so a slot must match between this method and the draw code.
			shDeferredPass0Model.StoreParameterHandle(1, "tex");
			shDeferredPass0Model.StoreParameterHandle(2, "normalmap");

			// Store parameter handles so that we don't have to query them by name every frame
			foreach(var shader in this.shaders) {
				// Only the deferred light programs carry metadata at this point. Suffix checks add
				// extras: light_nosun gets only zNear and zFar, and light_point gets the view
				// values plus the point-light inputs. light_point_debugcoverage ends with none of
				// point, spot or path, so it gets only zNear, zFar, rSin, rCos and ratio.
				if(shader.Metadata != null) {
					if(shader.Metadata.StartsWith("light")) {
						shader.StoreParameterHandle(50, "zNear");
						shader.StoreParameterHandle(51, "zFar");

						if(!shader.Metadata.EndsWith("nosun")) {
							shader.StoreParameterHandle(52, "rSin");
							shader.StoreParameterHandle(53, "rCos");
							shader.StoreParameterHandle(54, "ratio");
						}

						if(shader.Metadata.EndsWith("point")) {
							shader.StoreParameterHandle(1, "tex");
							shader.StoreParameterHandle(2, "normals");
							shader.StoreParameterHandle(3, "depth");
							shader.StoreParameterHandle(4, "textureScale");
							shader.StoreParameterHandle(17, "farPlane");
							shader.StoreParameterHandle(18, "farTimesNear");
							shader.StoreParameterHandle(19, "farMinusNear");
							shader.StoreParameterHandle(5, "lightPosition");
							shader.StoreParameterHandle(6, "lightRadius");
							shader.StoreParameterHandle(7, "lightColor");
						}
						// Spot programs also take the spot direction and the cosines of the inner
						// and outer cone angles.
						if(shader.Metadata.EndsWith("spot")) {
							shader.StoreParameterHandle(1, "tex");
							shader.StoreParameterHandle(2, "normals");
							shader.StoreParameterHandle(3, "depth");
							shader.StoreParameterHandle(4, "textureScale");
							shader.StoreParameterHandle(17, "farPlane");
							shader.StoreParameterHandle(18, "farTimesNear");
							shader.StoreParameterHandle(19, "farMinusNear");
							shader.StoreParameterHandle(5, "lightPosition");
							shader.StoreParameterHandle(6, "lightRadius");
							shader.StoreParameterHandle(7, "lightColor");
							shader.StoreParameterHandle(13, "spotDirection");
							shader.StoreParameterHandle(14, "spotInnerAngleCos");
							shader.StoreParameterHandle(15, "spotOuterAngleCos");
						}
						// Path programs take two segment endpoints (slots 8 and 9) instead of a
						// single lightPosition.
						if(shader.Metadata.EndsWith("path")) {
							shader.StoreParameterHandle(1, "tex");
							shader.StoreParameterHandle(2, "normals");
							shader.StoreParameterHandle(3, "depth");
							shader.StoreParameterHandle(4, "textureScale");
							shader.StoreParameterHandle(17, "farPlane");
							shader.StoreParameterHandle(18, "farTimesNear");
							shader.StoreParameterHandle(19, "farMinusNear");
							shader.StoreParameterHandle(6, "lightRadius");
							shader.StoreParameterHandle(7, "lightColor");
							shader.StoreParameterHandle(8, "lightStart");
							shader.StoreParameterHandle(9, "lightEnd");
						}
					}
				}
			}

			// Deferred, no lights. Ambient
			shDeferredSunLightNoSun.StoreParameterHandle(2, "normals");
			shDeferredSunLightNoSun.StoreParameterHandle(4, "textureScale");

			// Deferred, sun light
			shDeferredSunLight.StoreParameterHandle(1, "tex");
			shDeferredSunLight.StoreParameterHandle(2, "normals");
			shDeferredSunLight.StoreParameterHandle(3, "depth");
			shDeferredSunLight.StoreParameterHandle(4, "textureScale");
			shDeferredSunLight.StoreParameterHandle(5, "lightPosition");
			shDeferredSunLight.StoreParameterHandle(6, "lightRadius");
			shDeferredSunLight.StoreParameterHandle(7, "lightColor");
			shDeferredSunLight.StoreParameterHandle(17, "farPlane");
			shDeferredSunLight.StoreParameterHandle(18, "farTimesNear");
			shDeferredSunLight.StoreParameterHandle(19, "farMinusNear");

	    // Unlit shader
	    shTextured.StoreParameterHandle(0, "tex");

	    // Fog shader
	    shFog.StoreParameterHandle(0, "tex");

	    // Particle shader
	    shParticles.StoreParameterHandle(51, "focalZ");
	    shParticles.StoreParameterHandle(52, "dof");
	    shParticles.StoreParameterHandle(53, "extraBlurriness");
			shParticles.StoreParameterHandle(0, "tex");
			shParticles.StoreParameterHandle(1, "textureBlurred");
	    // The postfx programs are linked after the metadata loop and carry no metadata.
	    this.shPostFxPass0                  = this.AddShaderProgram("defaultvert", "postfxpass0");

	    // Blur mask
	    this.shBlurPass0MaskModel           = this.AddShaderProgram("blurpass0mask_model", "blurpass0mask_model");
	    this.shBlurPass0Mask                = this.AddShaderProgram("defaultvert", "blurpass0mask");
	    this.shBlurPass1X                   = this.AddShaderProgram("defaultvert", "blurpass1x");
	    this.shBlurPass2Y                   = this.AddShaderProgram("defaultvert", "blurpass2y");
	    this.shBlurPass2Y_Pass0             = this.AddShaderProgram("defaultvert", "blurpass2y_pass0");
	    this.shBlurPass2Y_Pass0Noise        = this.AddShaderProgram("defaultvert", "blurpass2y_pass0_noise");
	    this.shBloomPass0ExtractBright      = this.AddShaderProgram("defaultvert", "bloompass0extractbright");
	    this.shBloomPass1X                  = this.AddShaderProgram("defaultvert", "bloompass1x");
			this.shBloomPass1X_40								= this.AddShaderProgram("defaultvert", "bloompass1x_lightshafts_40");
			this.shBloomPass1X_20								= this.AddShaderProgram("defaultvert", "bloompass1x_lightshafts_20");			
	    this.shBloomPass2Y                  = this.AddShaderProgram("defaultvert", "bloompass2y");
	    this.shBloomPass2Y_Glitch           = this.AddShaderProgram("defaultvert", "bloompass2y_glitch");

			this.shLightshafts_20							  = this.AddShaderProgram("defaultvert", "lightshafts_20");
			this.shLightshafts_40							  = this.AddShaderProgram("defaultvert", "lightshafts_40");
			// Set unconditionally here. The light-shaft branches in RenderDeferred and in the
			// bloom and light-shaft passes all test this flag.
			PrivateConfig.RendererLightshaftsSupported = true;
	    this.shGlitch                       = this.AddShaderProgram("defaultvert", "glitch");
	    this.shWhite                        = this.AddShaderProgram("defaultvert", "white");


      // Postfx shader
      shPostFxPass0.StoreParameterHandle(0, "tex");
      shPostFxPass0.StoreParameterHandle(1, "texdist");                  
			shPostFxPass0.StoreParameterHandle(3, "textureScale");
      shPostFxPass0.StoreParameterHandle(6, "time");
      shPostFxPass0.StoreParameterHandle(7, "inBlack");
      shPostFxPass0.StoreParameterHandle(8, "inWhite");
      shPostFxPass0.StoreParameterHandle(9, "saturation");
      shPostFxPass0.StoreParameterHandle(75, "noiseInterpolation");

      // Blur mask shader
      shBlurPass0MaskModel.StoreParameterHandle(1, "focalZ");
      shBlurPass0MaskModel.StoreParameterHandle(2, "dof");
      shBlurPass0MaskModel.StoreParameterHandle(0, "tex");
      shBlurPass0Mask.StoreParameterHandle(0, "tex");
      shBlurPass0Mask.StoreParameterHandle(1, "blurriness");
      
      // Blur Pass 1X
      shBlurPass1X.StoreParameterHandle(0, "tex");
      shBlurPass1X.StoreParameterHandle(1, "texblurmask");
      shBlurPass1X.StoreParameterHandle(2, "texdist");
      shBlurPass1X.StoreParameterHandle(3, "textureScale");      
      shBlurPass1X.StoreParameterHandle(4, "extraBlurriness");
      shBlurPass1X.StoreParameterHandle(10, "blurOffsets0");
      shBlurPass1X.StoreParameterHandle(11, "blurOffsets1");
      shBlurPass1X.StoreParameterHandle(12, "blurOffsets2");
      shBlurPass1X.StoreParameterHandle(13, "blurOffsets3");
      shBlurPass1X.StoreParameterHandle(14, "blurOffsets4");
      shBlurPass1X.StoreParameterHandle(15, "blurOffsets5");
      shBlurPass1X.StoreParameterHandle(16, "blurOffsets6");
      shBlurPass1X.StoreParameterHandle(17, "blurOffsets7");
      shBlurPass1X.StoreParameterHandle(18, "blurOffsets8");
      shBlurPass1X.StoreParameterHandle(19, "blurOffsets9");
      shBlurPass1X.StoreParameterHandle(20, "blurOffsets10");

      // Blur Pass 2Y + Blur Pass 2Y_Pass0
      var postfx2Y = new OpenGL_GLSL_LinkedShader[]{ this.shBlurPass2Y, this.shBlurPass2Y_Pass0, this.shBlurPass2Y_Pass0Noise };
      foreach(var postfx2Ypass in postfx2Y) {
	      if(postfx2Ypass == null) { break; }
	      postfx2Ypass.StoreParameterHandle(0, "tex");
	      postfx2Ypass.StoreParameterHandle(1, "texblurmask");
	      postfx2Ypass.StoreParameterHandle(2, "texblur");
	      postfx2Ypass.StoreParameterHandle(4, "textureScale");	      
	      postfx2Ypass.StoreParameterHandle(5, "extraBlurriness");
	      postfx2Ypass.StoreParameterHandle(10, "blurOffsets0");
	      postfx2Ypass.StoreParameterHandle(11, "blurOffsets1");
	      postfx2Ypass.StoreParameterHandle(12, "blurOffsets2");
	      postfx2Ypass.StoreParameterHandle(13, "blurOffsets3");
	      postfx2Ypass.StoreParameterHandle(14, "blurOffsets4");
	      postfx2Ypass.StoreParameterHandle(15, "blurOffsets5");
	      postfx2Ypass.StoreParameterHandle(16, "blurOffsets6");
	      postfx2Ypass.StoreParameterHandle(17, "blurOffsets7");
	      postfx2Ypass.StoreParameterHandle(18, "blurOffsets8");
	      postfx2Ypass.StoreParameterHandle(19, "blurOffsets9");
	      postfx2Ypass.StoreParameterHandle(20, "blurOffsets10");

	      // The two Pass0 variants also apply distortion and color levels, which the plain Y pass
	      // does not.
	      if(postfx2Ypass != this.shBlurPass2Y) {      	
		      postfx2Ypass.StoreParameterHandle(3, "texdist");
		      postfx2Ypass.StoreParameterHandle(7, "inBlack");
		      postfx2Ypass.StoreParameterHandle(8, "inWhite");
		      postfx2Ypass.StoreParameterHandle(9, "saturation");		      
	      }

	      // Only the noise variant gets the time and noise-amount slots.
	      if(postfx2Ypass == this.shBlurPass2Y_Pass0Noise) {
		      postfx2Ypass.StoreParameterHandle(30, "time");
		      postfx2Ypass.StoreParameterHandle(75, "noiseInterpolation");
	      }
      }

      // Bloom extract shader
      this.shBloomPass0ExtractBright.StoreParameterHandle(0, "tex");
      this.shBloomPass0ExtractBright.StoreParameterHandle(2, "threshold");

      // Bloom shaders
      var postfxbloomPass1 = new OpenGL_GLSL_LinkedShader[]{ this.shBloomPass1X, this.shBloomPass1X_20, this.shBloomPass1X_40 };
      foreach(var postfxbloompass1 in postfxbloomPass1) {
	      if(postfxbloompass1 == null) { break; }
	      postfxbloompass1.StoreParameterHandle(0, "tex");
	      postfxbloompass1.StoreParameterHandle(10, "blurOffsets0");
	      postfxbloompass1.StoreParameterHandle(12, "blurOffsets2");
	      postfxbloompass1.StoreParameterHandle(14, "blurOffsets4");
	      postfxbloompass1.StoreParameterHandle(16, "blurOffsets6");
	      postfxbloompass1.StoreParameterHandle(18, "blurOffsets8");
	      postfxbloompass1.StoreParameterHandle(19, "blurOffsets9");
	      postfxbloompass1.StoreParameterHandle(20, "blurOffsets10");
	      
	      // The two light-shaft variants also take the shaft texture and the radial settings that
	      // PostFxDrawBloom computes.
	      if(postfxbloompass1 != this.shBloomPass1X) {
		      postfxbloompass1.StoreParameterHandle(30, "texlight");
		      postfxbloompass1.StoreParameterHandle(31, "exposure");
		      postfxbloompass1.StoreParameterHandle(32, "decay");
		      postfxbloompass1.StoreParameterHandle(33, "density");
		      postfxbloompass1.StoreParameterHandle(34, "lightScreenspacePosition");
	      }
      }

      // Bloom pass 2Y shader            
			var postfxbloom2Y = new OpenGL_GLSL_LinkedShader[]{this.shBloomPass2Y, this.shBloomPass2Y_Glitch};
      foreach(var postfxbloompass2Y in postfxbloom2Y) {
	      if(postfxbloompass2Y == null) { break; }
	      postfxbloompass2Y.StoreParameterHandle(0, "tex");
	      postfxbloompass2Y.StoreParameterHandle(1, "texbloom");
	      postfxbloompass2Y.StoreParameterHandle(3, "textureScale");
	      postfxbloompass2Y.StoreParameterHandle(4, "time");
	      postfxbloompass2Y.StoreParameterHandle(75, "time");
	      postfxbloompass2Y.StoreParameterHandle(10, "blurOffsets0");
	      postfxbloompass2Y.StoreParameterHandle(12, "blurOffsets2");
	      postfxbloompass2Y.StoreParameterHandle(14, "blurOffsets4");
	      postfxbloompass2Y.StoreParameterHandle(16, "blurOffsets6");
	      postfxbloompass2Y.StoreParameterHandle(18, "blurOffsets8");
	      postfxbloompass2Y.StoreParameterHandle(19, "blurOffsets9");
	      postfxbloompass2Y.StoreParameterHandle(20, "blurOffsets10");
	      postfxbloompass2Y.StoreParameterHandle(75, "noiseInterpolation");

	      // Bloom pass 2Y + glitch
	      if(postfxbloompass2Y == this.shBloomPass2Y_Glitch) {
		      postfxbloompass2Y.StoreParameterHandle(50, "glitchIntensity");
		      postfxbloompass2Y.StoreParameterHandle(51, "glitchTime");
	      }
      }

      // Lightshafts
			var postfxLightshafts = new OpenGL_GLSL_LinkedShader[]{this.shLightshafts_20, this.shLightshafts_40};
			foreach(var postfxLightshaft in postfxLightshafts) {
				if(postfxLightshaft == null) { break; }
				if(!PrivateConfig.RendererLightshaftsSupported) { continue; }
	      postfxLightshaft.StoreParameterHandle(0, "tex");
	      postfxLightshaft.StoreParameterHandle(1, "exposure");
	      postfxLightshaft.StoreParameterHandle(2, "decay");
	      postfxLightshaft.StoreParameterHandle(3, "density");
	      postfxLightshaft.StoreParameterHandle(5, "lightScreenspacePosition");
			}

      // Glitch shader
      this.shGlitch.StoreParameterHandle(0, "tex");
      this.shGlitch.StoreParameterHandle(50, "glitchIntensity");
      this.shGlitch.StoreParameterHandle(51, "glitchTime");

		}
		/// <summary>
		/// Draws one frame from renderState, and the order matters. Textures are rebuilt before
		/// anything draws into them, and old occlusion results are collected before new queries
		/// reuse their handles. Shadows are built before the fog overlay samples them, and the
		/// distortion and blur masks exist before the postfx passes read them.
		/// </summary>
		internal void Render(RendererState renderState)
		{

			// **************************************************************************************
			// Cap the refresh rate: sleep if too high a framerate
			float refreshRateCap = ProfileManager.CommonSettingsProfile.ScreenRefreshRateCap;
			// Frame limiting applies in power-saving mode, or when the cap is enabled and
			// positive. A positive cap is clamped to 30–60 fps: a cap of 45 gives a target of 1/45
			// ≈ 0.0222 s, so a RenderTime of 0.010 s sleeps (int)(1000 × 0.0122) = 12 ms. A cap of
			// 120 is treated as 60.
			if(PrivateConfig.PowerSavingMode || (refreshRateCap > 0.0f && ProfileManager.CommonSettingsProfile.ScreenRefreshRateCapEnabled)) {
				if(refreshRateCap > 0.0f) {
					refreshRateCap = Matf.ClampToRange(refreshRateCap, 30.0f, 60.0f);
					float timepassed = Globals.RenderWindow.RenderTime;
					float sec = ((1.0f / refreshRateCap));
					if(timepassed < sec) {
						System.Threading.Thread.Sleep((int)(1000.0f * (sec - timepassed)));	
					}	
				}else{
					float timepassed = Globals.RenderWindow.RenderTime;
					float sec = (1.0f / 30.0f);
					if(timepassed < sec) {
						System.Threading.Thread.Sleep((int)(1000.0f * (sec - timepassed)));	
					}		
				}
			}

			// Call OnResized delegate if needed
			if(this.needsToConstructTextures) {
				if(this.OnResized != null) { this.OnResized(); }

				// Rebuilds every size-dependent target, including the light-shaft texture and the
				// capture buffer object.
				this.ConstructTextures();
				this.needsToConstructTextures = false;
			}
			// A wrap-mode change rebuilds only the light-shaft texture. If ConstructTextures just
			// ran, the flag is already cleared.
			if(this.lightShaftTextureWrappingModeChanged) {
				this.ConstructLightShaftTexture();
			}
			
			// Check status of pending occlusion queries.
			int j = this.pendingOcclusionQueries.Count - 1;			
			for(int i = j; i > -1; i--) {
				var oc = this.pendingOcclusionQueries[i];
				int handle0 = oc.Renderer_MaxCoverageQueryId;
				int handle1 = oc.Renderer_CoveredQueryId;
				
				// If this query has failed, reuse what we can, and get the hell out
				if(oc.State == OcclusionQueryState.Failed) {
					// Only non-negative handles are returned to the pool.
					if(handle0 > -1) { this.lowlevelQueryHandles.Push(handle0); }; 
					if(handle1 > -1) { this.lowlevelQueryHandles.Push(handle1); }; 
					this.pendingOcclusionQueries.RemoveAt(i);
					continue;
				}
				
				// Results are polled only once framesAlive passes 3; before that the query just
				// ages.
				oc.framesAlive++;

				if(oc.framesAlive > 3) {
					int done0;
					int done1;
					GL.GetQueryObject(handle0, GetQueryObjectParam.QueryResultAvailable, out done0);
					GL.GetQueryObject(handle1, GetQueryObjectParam.QueryResultAvailable, out done1);
					// Both counts must be available. Otherwise the query stays pending and is
					// checked again next frame.
					if(done0 > 0 && done1 > 0) {
						int p0;
						int p1;
						GL.GetQueryObject(handle0, GetQueryObjectParam.QueryResult, out p0);
						GL.GetQueryObject(handle1, GetQueryObjectParam.QueryResult, out p1);

						oc.MaxVisiblePixelCount = p0;
						oc.VisiblePixelCount = p1;
						// Ratio of depth-tested samples to unoccluded samples, capped at 1. For
						// example, 400 unoccluded and 100 visible give 0.25, and zero unoccluded
						// samples give 0 instead of a division by zero.
						oc.PixelVisiblityRatio = (p0 > 0) ? (Math.Min(1.0f, (float)p1 / (float)p0)) : 0.0f;
						oc.State = OcclusionQueryState.Completed;
						
						this.lowlevelQueryHandles.Push(handle0); 
						this.lowlevelQueryHandles.Push(handle1); 
						
						this.pendingOcclusionQueries.RemoveAt(i);
					}
				}
			}

		  // Starts from white every frame, so the correction is never stacked on top of last
		  // frame's result.
		  this.colorCorrectionColor = ColorF.White;
			if(ProfileManager.CommonSettingsProfile.IsPostFxEnabled) {
				this.colorCorrectionColor.ColorCorrect();
			}


			// Pre-render tasks run before any buffer upload or drawing for this frame.
			this.ExecutePreRenderTasks();

			this.lightList = renderState.lightBuffer;
			this.state = renderState;

			// Each batch is bound before its update, and UpdateVertices receives the state's array
			// together with its count.
			this.shadowVBO.Bind();
			this.shadowVBO.UpdateVertices(this.state.shadowVertices, this.state.shadowVerticeCount);
			this.dynamicGeometryVBO.Bind();
			this.dynamicGeometryVBO.UpdateVertices(this.state.dynamicGeometryVertices, this.state.dynamicGeometryVerticeCount);
		
			// Particle systems push their data to the GPU before any pass that draws them.
			j = this.state.particleSystems.Count;
			for(int i = 0; i < j; i++) {
				var ps = this.state.particleSystems[i];
				ps.UpdateOnGPU();
			}

			SetProjection3D();

			GL.MatrixMode(MatrixMode.Modelview);
			GL.LoadIdentity();
			// Camera transform: undo the orientation about X, then Y, then Z, and then the
			// position.
			GL.Rotate(-this.state.cameraOrientation.X, 1.0f, 0.0f, 0.0f);
			GL.Rotate(-this.state.cameraOrientation.Y, 0.0f, 1.0f, 0.0f);
			GL.Rotate(-this.state.cameraOrientation.Z, 0.0f, 0.0f, 1.0f);
			GL.Translate(-this.state.cameraPosition.X, -this.state.cameraPosition.Y, this.state.cameraPosition.Z);  // Flips over the Z axis because our Y axis is inverted compared to OpenTK's Y axis.                        
			GL.Scale(1.0f, 1.0f, -1.0f);


      // Fills texShadows, which the fog overlay at the end of RenderDeferred samples.
      this.BuildShadows();

			GL.Disable(EnableCap.AlphaTest);
			SetProjection3D();

			// Distorters and the blur mask are rendered into their own textures before the scene,
			// because the blur and basic postfx shaders read them after RenderDeferred.
			if(ProfileManager.CurrentProfile.IsPostFxEnabled) {				
				this.PostFxDrawDistortersToTexture();								
				if(ProfileManager.CurrentProfile.PostFxBlurQuality != GfxSetting.Off) {
					this.PostFxDrawBlurMaskToTexture();
				} else {
					// With blur off, no blur mask is drawn and the bound color buffer is cleared
					// to black here. RenderDeferred then clears color and depth again.
					GL.ClearColor(0, 0, 0, 255);													                  
		      GL.Clear(ClearBufferMask.ColorBufferBit);  
				}				
			}
		  this.RenderDeferred();							

			// Forward-rendered opaque 3D particles
      if(!PrivateConfig.DebugLightCoverageEnabled && !ProfileManager.CurrentProfile.IsPostFxEnabled) {
				this.DrawParticleSystems(ParticleRenderMoment.AfterBlurPostfx);
			}


			// Draw ingame GUI
			this.SetProjectionHud();					
			GL.PushMatrix();
      GL.LoadIdentity();
			// HUD buffers meant to be part of the postfx image are drawn now, so the blur and
			// bloom passes below include them.
			this.DrawEntitiesHud(state.renderBuffersHudBeforePostFx);                                            

			GL_StateMachine.BlendingEnabled = false;
			
      // Postfx
      bool ___alreadyDrewEntities = false;
      if(!PrivateConfig.DebugLightCoverageEnabled && ProfileManager.CurrentProfile.IsPostFxEnabled) {
				// Check blur setting
				switch(ProfileManager.CurrentProfile.PostFxBlurQuality) {
					case GfxSetting.Best:
					case GfxSetting.Medium:
					default:
			      this.PostFxDrawBlur();
			      // Only the separate light-shaft types draw their own pass here. The bloom types
			      // are folded into PostFxDrawBloom.
			      if(this.state.lightShaftType == LightshaftType.Separate20 || 
							  this.state.lightShaftType == LightshaftType.Separate40
							) {
							  this.PostFxDrawLightshafts();
							}
      		  // The blur branch draws particles, forward entities and the after-postfx HUD before
      		  // bloom or glitch, so those effects apply to them as well.
      		  this.SetProjection3D();
	         	GL.PopMatrix();

						// Draw particle systems
						this.DrawParticleSystems(ParticleRenderMoment.AfterBlurPostfx);     	         	
	         	// Draw 3D textured entities
	         	this.DrawEntitiesForwardRendAfterPostFx();
	         	// Draw ingame GUI
			      this.SetProjectionHud();					
			      GL.PushMatrix();
				  	GL.LoadIdentity();
			    	this.DrawEntitiesHudAfterPostFx();         	         	
	         	GL_StateMachine.BlendingEnabled = false;
						GL_StateMachine.AlphaTestEnabled = false;
						___alreadyDrewEntities = true;

      		  // Bloom & Fog & Glitch
      		  if(ProfileManager.CurrentProfile.PostFxBloomQuality != GfxSetting.Off &&this.state.noiseAmount < 1.0f) {
				  		this.PostFxDrawBloom();						  	
				  	} else {
					  	// Glitch
					  	this.PostFxDrawGlitchFx();
						}			
	         	GL.PopMatrix();
						break;
					case GfxSetting.Off:
						// Basic fx copies the screen and applies distortion, levels and noise in
						// one full-screen pass, with no blur or bloom.
						this.PostFxDrawBasicFx();
						this.SetProjection3D();
	         	GL.PopMatrix();

						// Draw particle systems
						this.DrawParticleSystems(ParticleRenderMoment.AfterBlurPostfx);     	         	
						break;
				}
      } else {
      	// Pops the matrix pushed before DrawEntitiesHud when postfx is off or light-coverage
      	// debugging is on.
      	GL.PopMatrix();
      }

      	
      this.SetProjection3D();

      // Draw 3D textured entities
			if(!___alreadyDrewEntities) {
				this.DrawEntitiesForwardRendAfterPostFx();				
			}

      this.DrawParticleSystems(ParticleRenderMoment.AfterPostfx);
      // Draw ingame GUI
		  this.SetProjectionHud();					
      GL.PushMatrix();
	  	GL.LoadIdentity();
			if(!___alreadyDrewEntities) {
				this.DrawEntitiesHudAfterPostFx();
			}      
      
      // The blur path handles glitch inside its branch. With blur quality Off, glitch runs here
      // instead, after the HUD buffers, so the HUD is affected too.
      if(ProfileManager.CurrentProfile.PostFxBlurQuality == GfxSetting.Off && ProfileManager.CurrentProfile.IsPostFxEnabled) {
  			this.PostFxDrawGlitchFx();
      }
      this.DrawParticleSystems(ParticleRenderMoment.HudAfterPostfx);
      GL.PopMatrix();
      	
      this.SetProjection3D();                        
      this.DrawEntitiesTexturedAfterHud();
			// Draw particles after textured entities (primitive depth sorting this way. Need to introduce a global z-value proper)
      this.DrawParticleSystems(ParticleRenderMoment.AfterHud);

      this.SetProjectionHud();
		  GL.PushMatrix();
	  	GL.LoadIdentity();

	  	this.DrawParticleSystems(ParticleRenderMoment.AfterHudHud);

			// Blackout
			if(state.blackOutEnabled) {
  		  GL_StateMachine.BlendingEnabled = false;
      	GL_StateMachine.DepthTestEnabled = false;
				GL_StateMachine.ColorMaterial = true;
      	GraphicsManager.Core.DrawQuad(0, 0, 1280, 0, 1280, 800, 0, 800, ColorF.Black);
			}

    	// Draw white overlay
      this.DrawEntitiesHud(state.renderBuffersAfterHudHud);

			// Finish, delete matrix
      GL.PopMatrix();
		}
		/// <summary>
		/// Draws a minimal loading-screen frame. It runs the pre-render tasks, sets the camera the
		/// same way Render does, then draws the background sprite and then the bar additively. It
		/// reads only its own RendererLoadbarState, not the state field.
		/// </summary>
		internal void RenderLoadProgressBar(RendererLoadbarState state)
		{
			// Tasks
			this.ExecutePreRenderTasks();

			SetProjection3D();

			GL.MatrixMode(MatrixMode.Modelview);
			GL.LoadIdentity();
			GL.Rotate(-state.cameraOrientation.X, 1.0f, 0.0f, 0.0f);
			GL.Rotate(-state.cameraOrientation.Y, 0.0f, 1.0f, 0.0f);
			GL.Rotate(-state.cameraOrientation.Z, 0.0f, 0.0f, 1.0f);
			GL.Translate(-state.cameraPosition.X, -state.cameraPosition.Y, state.cameraPosition.Z);  // Flips over the Z axis because our Y axis is inverted compared to OpenTK's Y axis.                        
			GL.Scale(1.0f, 1.0f, -1.0f);
						
			GL.Viewport((int)Globals.RenderWindow.ViewportOffsetOnScreenpixels.X, 
									(int)Globals.RenderWindow.ViewportOffsetOnScreenpixels.Y, 
									(int)Globals.RenderWindow.ViewportSizeOnScreenpixels.X, 
									(int)Globals.RenderWindow.ViewportSizeOnScreenpixels.Y);

			loadProgressBarFrame++;
			// Clears on the first four calls and again whenever the counter reaches 200, after
			// which it restarts at 5, so later clears repeat every 195 calls. Between clears, the
			// bar draws over the previous contents.
			if(loadProgressBarFrame < 5 || loadProgressBarFrame == 200) {
				GL.ClearColor(state.bgColor.R, state.bgColor.G, state.bgColor.B, state.bgColor.A);
	      GL.Clear(ClearBufferMask.ColorBufferBit);                  
	      GL_StateMachine.BlendingEnabled = true;
	      if(loadProgressBarFrame == 200) { loadProgressBarFrame = 5; }
	    }
	    
			var bgTexData = state.progressBarBg;
			bgTexData.Texture.Draw(bgTexData.Position.X, bgTexData.Position.Y, bgTexData.Position.Z, bgTexData.Angle, bgTexData.Scale.X, bgTexData.Scale.Y, bgTexData.BlendColor, BlendingMode.Default); 
    	var texData = state.progressBar;
			texData.Texture.Draw(texData.Position.X, texData.Position.Y, texData.Position.Z, texData.Angle, texData.Scale.X, texData.Scale.Y, texData.BlendColor, BlendingMode.Additive);
    }
		//------------------------------------------
		// Private methods
		//------------------------------------------
		OpenGL_GLSL_LinkedShader AddShaderProgram(string vertKey, string fragKey)
		{
			// Overload for programs without metadata.
			return this.AddShaderProgram(vertKey, fragKey, null);
		}
	  /// <summary>
	  /// Looks up both shaders by key. If either is missing, nothing is linked or stored and null
	  /// is returned. The casts require the OpenGL GLSL shader types and throw InvalidCastException
	  /// for any other implementation.
	  /// </summary>
	  OpenGL_GLSL_LinkedShader AddShaderProgram(string vertKey, string fragKey, string metadata)
		{       
		  IVertexShader vert = ShaderManager.GetVertShader(vertKey);
		  IFragmentShader frag = ShaderManager.GetFragShader(fragKey);		  
		  if(vert != null && frag != null) {
		  	var prog = new OpenGL_GLSL_LinkedShader((OpenGL_GLSL_VertexShader)vert, (OpenGL_GLSL_FragmentShader)frag, metadata);
		  	this.shaders.Add(prog);
		  	return prog;
		  }
		  return null;
		}
		/// <summary>
		/// Linked on first read and then cached. InitShaders sets the field to null after disposing
		/// it, so the next read links it again.
		/// </summary>
		public OpenGL_GLSL_LinkedShader ShBlit
		{
			get { 
				if(this.shBlit == null) {
					Log.Write("Attempting to load framebuffer blit shader.");
					this.shBlit = this.AddShaderProgram("defaultvert", "blit");
					this.shBlit.StoreParameterHandle(0, "tex");
				}
				return this.shBlit; 
			}
		}
    // ########################################
    // ########## Postfx-related functions #####
    // ########################################
    public void PostFxBlurMaskSetAttributesAndEnableShader(ITexture alphaTexture, float zDepth, float xvelocity = 0, float yvelocity = 0)
    {
      // Public hook for callers drawing blur-mask geometry. It enables the mask program and leaves
      // it bound until PostFxBlurMaskDisableShader is called. A null alphaTexture binds texEmpty
      // instead.
      this.shBlurPass0Mask.Enable();

      if(alphaTexture != null) {
        this.shBlurPass0Mask.SetParameter(0, alphaTexture);
      } else {
        this.shBlurPass0Mask.SetParameter(0, this.texEmpty);
      }

      // The spread grows with distance from the focal plane relative to the depth of field, capped
      // at 0.25. Focal Z 0, depth 50 and DOF 100 give min(1, 0.5) × 0.25 = 0.125; any distance at
      // or beyond DOF gives 0.25. It reads state, so Render must have run first.
      float ___spread = Math.Min(1.0f, Math.Abs( (this.state.postFxBlurFocalPlaneZ - zDepth) / this.state.postFxBlurDOF)) * 0.25f;      
      this.shBlurPass0Mask.SetParameter(1, ___spread, ___spread); 
    }
    public void PostFxBlurMaskDisableShader()
    {
      this.shBlurPass0Mask.Disable();
    }
		public void OnNeedsFramebufferRebuild()
		{
			// Only sets flags; the actual rebuild happens at the start of the next Render.
			this.needsToConstructTextures = true;
			this.needsToReconstructScreencaptureBuffer = true;
		}
		/// <summary>
		/// Scene pass. When light rendering is needed, it draws normal-mapped geometry twice:
		/// diffuse color into texDeferredDiffuse, and normals into the bound buffer, which is then
		/// copied to texScreen. It then draws the sky and adds the sun and per-light volumes that
		/// read those textures. Shapes, entity wrappers, textured sprites and models, occlusion
		/// queries and the fog overlay follow in every case.
		/// </summary>
		void RenderDeferred()
		{
			SetProjection3D();
			GL_StateMachine.BlendingEnabled = true;
			GL_StateMachine.SetBlend(BlendingFactorSrc.SrcAlpha, BlendingFactorDest.OneMinusSrcAlpha);
			GL_StateMachine.DepthTestEnabled = true;
			GL_StateMachine.DepthMask(true);
			GL.AlphaFunc(AlphaFunction.Gequal, 0.5f);
			GL.Enable(EnableCap.AlphaTest);
			GL_StateMachine.ColorMask(true, true, true, true);
			GL_StateMachine.ColorMaterial = false;
			GL_StateMachine.SetColor4(1.0f, 1.0f, 1.0f, 1.0f);
			GL_StateMachine.Texture2DEnabled = true;
			GL_StateMachine.CullFaceEnabled = false;
			GL.ClearColor(0.0f, 0.0f, 0.0f, 1.0f);
			GL.Clear(ClearBufferMask.ColorBufferBit | ClearBufferMask.DepthBufferBit);

			float cameraAngle = this.state.cameraOrientation.Z;
			Vector3D cameraPosition = this.state.cameraPosition;
			float zNear = this.state.cameraNearPlane;
			float zFar = this.state.cameraFarPlane;
			// Math.Tan takes radians, so cameraFov is used as radians; 1.5708 (90°) gives a
			// tanHalfFov of 1.
			float tanHalfFov = (float)Math.Tan(this.state.cameraFov * 0.5);
			// Height over width, e.g. 1280 × 720 gives 0.5625.
			float ratio = this.state.cameraProjectionSize.Y / this.state.cameraProjectionSize.X;
			OpenGL_GraphicsCore.Current.VboHandler.SetClienstateForQuadVBO();

			var normalmapped = this.state.renderBuffersBeforePostFxNormalMapped;
			int count = normalmapped.Count;

			if(this.state.needsLightRendering) {
				// Diffuse pass
				GL.Disable(EnableCap.StencilTest);
				this.texDeferredDiffuse.BeginRenderToTexture();
				GL.DepthFunc(DepthFunction.Less);
				// Buffers are drawn from last to first. A nonzero modelRangeCount draws that slice
				// of the shared dynamic batch; otherwise the buffer's own model is drawn.
				for(int i = count - 1; i > -1; i--) {
					var rb = normalmapped[i];
					var tex = (OpenGL_Texture)rb.shaderTexture.Texture;
					GL_StateMachine.BindTexture(tex.GLTextureHandle);
					if(rb.modelRangeCount > 0) {
						this.dynamicGeometryVBO.Bind();
						this.dynamicGeometryVBO.Draw(rb.modelRangeStart, rb.modelRangeCount);
					} else {
						rb.model.Bind();
						rb.model.Draw();
					}
				}
				this.texDeferredDiffuse.EndRenderToTexture();

				// Lightshaft sources
				var lightshafts = this.state.renderBuffersLightshafts;
				int lightshaftCount = lightshafts.Count;
				// Light-shaft sources are drawn only when shafts are supported, enabled in the
				// state, and present.
				if(PrivateConfig.RendererLightshaftsSupported && this.state.lightShaftsEnabled && lightshaftCount > 0) {
					this.texLightshafts.BeginRenderToTexture();
					GL.ClearColor(0.0f, 0.0f, 0.0f, 1.0f);
					GL.Clear(ClearBufferMask.ColorBufferBit);
					GL_StateMachine.ColorMaterial = false;
					GL_StateMachine.Texture2DEnabled = true;
					GL_StateMachine.BlendingEnabled = true;
					// Color is added while destination alpha is kept, with depth tested but not
					// written and alpha test off, so overlapping sources sum. The states are
					// restored right after the loop.
					GL_StateMachine.SetBlendSeparate(BlendingFactorSrc.SrcAlpha, BlendingFactorDest.One, BlendingFactorSrc.Zero, BlendingFactorDest.One);
					GL_StateMachine.DepthTestEnabled = true;
					GL_StateMachine.AlphaTestEnabled = false;
					GL_StateMachine.DepthMask(false);
					OpenGL_GraphicsCore.Current.VboHandler.SetClienstateForQuadVBO();
					for(int i = 0; i < lightshaftCount; i++) {
						var bt = lightshafts[i];
						// Source alpha fades with FadeToBlackValue; a value of 0.25 keeps three
						// quarters of the blend alpha.
						GL_StateMachine.SetColor4(bt.Data.BlendColor.R, bt.Data.BlendColor.G, bt.Data.BlendColor.B, bt.Data.BlendColor.A * (1.0f - this.FadeToBlackValue));
						var texture = (OpenGL_Texture)bt.Data.Texture;
						GL_StateMachine.BindTexture(texture.GLTextureHandle);
						GL.PushMatrix();
						GL.Translate(bt.Data.Position.X, bt.Data.Position.Y, bt.Data.Position.Z);
						if(bt.Data.Angle != 0.0f) { GL.Rotate(bt.Data.Angle, 0, 0, 1); }
						// Sprites are scaled by their texture size in pixels and then shifted by
						// the texture's precalculated offset. Every quad draw in this class
						// follows the same pattern.
						GL.Scale(bt.Data.Scale.X * texture.Size.X, bt.Data.Scale.Y * texture.Size.Y, 1.0f);
						GL.Translate(texture.precalculatedOffsetForRendering.X, texture.precalculatedOffsetForRendering.Y, 0);
						OpenGL_GraphicsCore.Current.VboHandler.RenderQuadVBO();
						GL.PopMatrix();
					}
					this.texLightshafts.EndRenderToTexture();
					GL_StateMachine.AlphaTestEnabled = true;
					GL_StateMachine.DepthMask(true);
					GL_StateMachine.BlendingEnabled = false;
				}

				// Normal pass, marks covered pixels in the stencil buffer
				GL.DepthFunc(DepthFunction.Always);
				GL.ClearColor(0.0f, 0.0f, 0.0f, 0.0f);
				// Everything drawn below lands in the buffer cleared here, which texScreen copies
				// afterwards.
				GL.Clear(ClearBufferMask.ColorBufferBit | ClearBufferMask.DepthBufferBit | ClearBufferMask.StencilBufferBit);
				GL.ClearStencil(0);
				GL.Enable(EnableCap.StencilTest);
				// Every fragment that passes the depth test writes stencil 1. The sun pass is
				// later limited to stencil 1, that is, to pixels covered by normal-mapped
				// geometry.
				GL.StencilFunc(StencilFunction.Always, 1, 1);
				GL.StencilOp(StencilOp.Keep, StencilOp.Keep, StencilOp.Replace);
				// SmoothSampling is set to false right before the test, so each frame takes the
				// plain less-than depth branch.
				ProfileManager.CurrentProfile.SmoothSampling = false;
				if(ProfileManager.CurrentProfile.SmoothSampling) {
					GL.Enable(EnableCap.SampleAlphaToCoverage);
					GL.Disable(EnableCap.AlphaTest);
					GL.DepthFunc(DepthFunction.Always);
				} else {
					GL.DepthFunc(DepthFunction.Less);
				}
				GL_StateMachine.BlendingEnabled = false;
				GL_StateMachine.AlphaTestEnabled = true;
				// Only texels with alpha exactly 1 write normals, depth and stencil.
				GL.AlphaFunc(AlphaFunction.Equal, 1.0f);
				GL_StateMachine.ColorMask(true, true, true, true);
				OpenGL_GraphicsCore.Current.VboHandler.SetClienstateForQuadVBO();

				// The pass-0 program is enabled lazily on the first buffer, so an empty list
				// leaves no program bound.
				bool pass0Enabled = false;
				for(int i = count - 1; i > -1; i--) {
					var rb = normalmapped[i];
					var tex = (OpenGL_Texture)rb.shaderTexture.Texture;
					if(!pass0Enabled) {
						this.shDeferredPass0Model.Enable();
						pass0Enabled = true;
					}
					// Parameter 1 is the color texture and parameter 2 is the buffer's normal map.
					this.shDeferredPass0Model.SetParameter(1, (ITexture)tex);
					this.shDeferredPass0Model.SetParameter(2, rb.shaderTexture.NormalMap);
					if(rb.modelRangeCount > 0) {
						this.dynamicGeometryVBO.Bind();
						this.dynamicGeometryVBO.Draw(rb.modelRangeStart, rb.modelRangeCount);
					} else {
						rb.model.Bind();
						rb.model.Draw();
					}
				}
				GL.BlendEquation(BlendEquationMode.FuncAdd);
				this.shDeferredPass0Model.Disable();
				// The bound buffer now holds normals. Copying them into texScreen lets the light
				// shaders read them as parameter 2 while the buffer is reused for the lit output.
				this.texScreen.CopyBackbufferToTexture();
				// With the ATI hack, depth is copied as well; otherwise the light shaders bind the
				// window's depth texture texDepth directly.
				if(PrivateConfig.ATIGLHackEnabled) {
					this.texDepthA.CopyBackbufferToTexture();
				}
				if(ProfileManager.CurrentProfile.SmoothSampling) {
					GL.Disable(EnableCap.SampleAlphaToCoverage);
					GL.Enable(EnableCap.AlphaTest);
					GL.DepthFunc(DepthFunction.Less);
				}
			}

			// Alpha writes are off from here on, so the clear, the sky and the light passes keep
			// the alpha already in the buffer.
			GL_StateMachine.ColorMask(true, true, true, false);
			GL.Disable(EnableCap.AlphaTest);
			GL_StateMachine.DepthTestEnabled = false;
			GL.Disable(EnableCap.StencilTest);
			// Without a sky texture the buffer is cleared to black; with one, DrawSkyBox paints
			// over it.
			if(this.state.texSkyBox == null) {
				GL.ClearColor(0.0f, 0.0f, 0.0f, 1.0f);
				GL.Clear(ClearBufferMask.ColorBufferBit);
			}
			this.DrawSkyBox();

			if(this.state.needsLightRendering) {
				// The camera position with Y negated, subtracted from equally Y-negated sun, light
				// and path positions to form the relative positions the shaders receive.
				Vector3D cameraPositionFlipped = cameraPosition;
				cameraPositionFlipped.Y = -cameraPositionFlipped.Y;
				// Viewport-to-texture size ratio, passed as textureScale. It is 1 when the texture
				// matches the viewport exactly.
				float diffX = Globals.RenderWindow.ViewportSize.X / this.texScreen.Size.X;
				float diffY = Globals.RenderWindow.ViewportSize.Y / this.texScreen.Size.Y;
				// Sine and cosine of the negated camera Z angle; a 90° camera angle gives an rSin
				// of -1 and an rCos of 0.
				float rSin = (float)Math.Sin(-Matf.ToRadians(cameraAngle));
				float rCos = (float)Math.Cos(-Matf.ToRadians(cameraAngle));
				float farTimesNear = zFar * zNear;
				float farMinusNear = zFar - zNear;
				// The sun counts only when it has a non-black color and a positive radius;
				// otherwise the ambient program runs.
				bool hasSun = !this.state.sunColor.IsPitchBlack && this.state.sunRadius > 0.0f;

				// Sun / ambient light, only where the normal pass wrote
				GL.Enable(EnableCap.StencilTest);
				GL.StencilFunc(StencilFunction.Equal, 1, 1);
				GL_StateMachine.BlendingEnabled = true;
				// Blending is One/OneMinusSrcAlpha, front faces are culled so only back faces
				// draw, and depth is not written. Because back faces are drawn, the huge sphere
				// still rasterizes over the view with the camera inside it.
				GL_StateMachine.SetBlend(BlendingFactorSrc.One, BlendingFactorDest.OneMinusSrcAlpha);
				GL_StateMachine.ColorMaterial = true;
				GL_StateMachine.CullFaceEnabled = true;
				GL.CullFace(CullFaceMode.Front);
				GL_StateMachine.DepthMask(false);
				OpenGL_GraphicsCore.Current.VboHandler.SetClienstateForSphereVBO();
				GL.PushMatrix();
				// Offset by 1000 on Z and scaled to 10,100, so the sphere encloses the camera.
				GL.Translate(this.state.cameraPosition.X, this.state.cameraPosition.Y, this.state.cameraPosition.Z + 1000.0f);
				float sphereScale = 10100.0f;
				GL.Scale(sphereScale, sphereScale, sphereScale);
				var sunShader = hasSun ? this.shDeferredSunLight : this.shDeferredSunLightNoSun;
				sunShader.Enable();
				sunShader.SetParameter(50, zNear);
				sunShader.SetParameter(51, zFar);
				sunShader.SetParameter(52, rSin);
				sunShader.SetParameter(53, rCos);
				sunShader.SetParameter(54, ratio);
				if(hasSun) {
					this.shDeferredSunLight.SetParameter(1, this.texDeferredDiffuse);
					this.shDeferredSunLight.SetParameter(2, this.texScreen);
					if(PrivateConfig.ATIGLHackEnabled) {
						this.shDeferredSunLight.SetParameter(3, this.texDepthA);
					} else {
						this.shDeferredSunLight.SetParameter(3, this.texDepth);
					}
					this.shDeferredSunLight.SetParameter(4, diffX, diffY);
					this.shDeferredSunLight.SetParameter(11, tanHalfFov);
					this.shDeferredSunLight.SetParameter(16, zNear);
					this.shDeferredSunLight.SetParameter(17, zFar);
					this.shDeferredSunLight.SetParameter(18, farTimesNear);
					this.shDeferredSunLight.SetParameter(19, farMinusNear);
					Vector3D sunPosition = this.state.sunPosition;
					// The sun position is Y-flipped before the Y-flipped camera position is
					// subtracted from it.
					sunPosition.Y = sunPosition.Y * -1.0f;
					Vector3D sunRelative = sunPosition - cameraPositionFlipped;
					this.shDeferredSunLight.SetParameter(5, ref sunRelative);
					this.shDeferredSunLight.SetParameter(6, this.state.sunRadius);
					this.shDeferredSunLight.SetParameter(7, ref this.state.sunColor);
				} else {
					this.shDeferredSunLightNoSun.SetParameter(2, this.texScreen);
					this.shDeferredSunLightNoSun.SetParameter(4, diffX, diffY);
				}
				GraphicsManager.Core.DrawSphere3D();
				GL.PopMatrix();

				// Light volumes draw back faces, and their fragments pass only where the back face
				// is farther than the stored scene depth, that is, where scene geometry lies
				// nearer than the volume's far side. No depth is written.
				GL_StateMachine.DepthTestEnabled = true;
				GL.DepthFunc(DepthFunction.Greater);
				GL_StateMachine.DepthMask(false);

				// Common parameters of all light shaders
				var lightShaders = new OpenGL_GLSL_LinkedShader[]{
					this.shDeferredPointLight, this.shDeferredPointLightNoSpecular,
					this.shDeferredSpotLight, this.shDeferredSpotLightNoSpecular,
					this.shDeferredPathLight, this.shDeferredPathLightNoSpecular };
				// Uniform values belong to each program, so each one is enabled in turn to receive
				// the shared textures and view values. The per-light loop then sets only
				// light-specific values.
				foreach(var lightShader in lightShaders) {
					lightShader.Enable();
					lightShader.SetParameter(1, this.texDeferredDiffuse);
					lightShader.SetParameter(2, this.texScreen);
					if(PrivateConfig.ATIGLHackEnabled) {
						lightShader.SetParameter(3, this.texDepthA);
					} else {
						lightShader.SetParameter(3, this.texDepth);
					}
					lightShader.SetParameter(4, diffX, diffY);
					lightShader.SetParameter(17, zFar);
					lightShader.SetParameter(18, farTimesNear);
					lightShader.SetParameter(19, farMinusNear);
					lightShader.SetParameter(50, zNear);
					lightShader.SetParameter(51, zFar);
					lightShader.SetParameter(52, rSin);
					lightShader.SetParameter(53, rCos);
					lightShader.SetParameter(54, ratio);
				}

				GL_StateMachine.SetBlend(BlendingFactorSrc.One, BlendingFactorDest.One);
				// Starts null so the first light always enables its program. After that, programs
				// switch only when a light needs a different one.
				OpenGL_GLSL_LinkedShader currentShader = null;
				count = this.lightList.Count;
				for(int i = 0; i < count; i++) {
					var light = this.lightList[i];
					// Lights that do not illuminate normal maps are skipped here; they can still
					// take part in BuildShadows.
					if(!light.IlluminatesNormalMaps) { continue; }

					Vector3D lightPosition = light.Position;
					// Y is negated for the shader's relative position and negated back in the
					// Translate below, so the volume sits at the light's own position.
					lightPosition.Y = -lightPosition.Y;
					float radius = light.Radius;
					var lightColor = light.ColorMultipliedByIntensity;

					switch(light.lightType) {
						case LightType.Point: {
							if(light.hasSpecular) {
								if(currentShader != this.shDeferredPointLight) {
									currentShader = this.shDeferredPointLight;
									currentShader.Enable();
								}
							} else if(currentShader != this.shDeferredPointLightNoSpecular) {
								currentShader = this.shDeferredPointLightNoSpecular;
								currentShader.Enable();
							}
							Vector3D relative = lightPosition - cameraPositionFlipped;
							currentShader.SetParameter(5, ref relative);
							currentShader.SetParameter(6, radius);
							currentShader.SetParameter(7, ref lightColor);
							GL.PushMatrix();
							GL.Translate(lightPosition.X, -lightPosition.Y, lightPosition.Z);
							// The sphere is drawn 4% larger than the light radius, e.g. 100
							// becomes 104.
							radius *= 1.04f;
							GL.Scale(radius, radius, radius);
							GraphicsManager.Core.DrawSphere3D();
							GL.PopMatrix();
							break;
						}
						case LightType.Spot: {
							// Unlike the point and path cases, the spot case uses two independent
							// checks, which lead to the same program choice.
							if(light.hasSpecular && currentShader != this.shDeferredSpotLight) {
								currentShader = this.shDeferredSpotLight;
								currentShader.Enable();
							}
							if(!light.hasSpecular && currentShader != this.shDeferredSpotLightNoSpecular) {
								currentShader = this.shDeferredSpotLightNoSpecular;
								currentShader.Enable();
							}
							float outerAngleCos = light.spotOuterAngleCos;
							// The spot direction starts along +Z and is rotated by the light's X,
							// Y and Z angles in that order.
							Vector3D direction = new Vector3D(0.0f, 0.0f, 1.0f);
							direction.RotateX(light.XAngle);
							direction.RotateY(light.YAngle);
							direction.RotateZ(light.ZAngle);
							Vector3D relative = lightPosition - cameraPositionFlipped;
							currentShader.SetParameter(5, ref relative);
							currentShader.SetParameter(6, radius);
							currentShader.SetParameter(7, ref lightColor);
							currentShader.SetParameter(13, ref direction);
							currentShader.SetParameter(14, light.spotInnerAngleCos);
							currentShader.SetParameter(15, outerAngleCos);
							GL.PushMatrix();
							GL.Translate(lightPosition.X, -lightPosition.Y, lightPosition.Z);
							GL.Rotate(light.ZAngle, 0.0f, 0.0f, 1.0f);
							GL.Rotate(-light.XAngle, 1.0f, 0.0f, 0.0f);
							GL.Rotate(-light.YAngle, 0.0f, 1.0f, 0.0f);
							float halfAngle = Matf.ToRadians(light.SpotOuterAngle * 0.5f);
							if(halfAngle > 0.7853982f) {
								// Wider than 45 degrees: a sphere covers it better than a cone
								radius *= 1.01f;
								GL.Scale(radius, radius, radius);
								GraphicsManager.Core.DrawSphere3D();
							} else {
								// Cone radius is the light radius times 1.05 times the tangent of
								// the half-angle. A radius of 100 with a 60° outer angle gives 100
								// × 1.05 × tan 30° ≈ 60.6, with a length of 105.
								float coneRadius = radius * 1.05f * (float)Math.Tan(halfAngle);
								float coneLength = radius + 5.0f;
								GL.Scale(coneRadius, coneRadius, coneLength);
								GraphicsManager.Core.DrawCone3DFaster();
							}
							GL.PopMatrix();
							break;
						}
						case LightType.Path: {
							if(light.hasSpecular) {
								if(currentShader != this.shDeferredPathLight) {
									currentShader = this.shDeferredPathLight;
									currentShader.Enable();
								}
							} else if(currentShader != this.shDeferredPathLightNoSpecular) {
								currentShader = this.shDeferredPathLightNoSpecular;
								currentShader.Enable();
							}
							currentShader.SetParameter(6, radius);
							currentShader.SetParameter(7, ref lightColor);
							float scaledRadius = radius * 1.04f;
							// One cylinder is drawn per consecutive pair of path points, so a path
							// with fewer than two points draws nothing.
							for(int p = 0; p < light.pathLength - 1; p++) {
								Vector3D point = light.pathPoints[p];
								point.Y = point.Y * -1.0f;
								point -= cameraPositionFlipped;
								currentShader.SetParameter(8, ref point);
								point = light.pathPoints[p + 1];
								point.Y = point.Y * -1.0f;
								point -= cameraPositionFlipped;
								currentShader.SetParameter(9, ref point);

								GL.PushMatrix();
								// segment points from the next point back to this one. The start
								// is pushed one radius beyond this point and the length adds two
								// radii, so points 100 apart with radius 20 give a cylinder 140
								// long. The rotation comes from the segment's 2D direction.
								Vector3D segment = light.pathPoints[p] - light.pathPoints[p + 1];
								Vector3D offset = segment;
								offset.Magnitude = radius;
								Vector3D segmentStart = light.pathPoints[p] + offset;
								float segmentAngle = -90.0f - Matf.ToDegrees(segment.ToVector2D().Angle);
								float segmentLength = segment.Magnitude + light.Radius * 2.0f;
								GL.Translate(segmentStart.X, segmentStart.Y, segmentStart.Z);
								GL.Rotate(segmentAngle, 0.0f, 0.0f, 1.0f);
								GL.Rotate(90.0f, 1.0f, 0.0f, 0.0f);
								GL.Scale(scaledRadius, scaledRadius, segmentLength);
								GraphicsManager.Core.DrawCylinder3DFaster();
								GL.PopMatrix();
							}
							break;
						}
					}
				}
				this.shDeferredPass0Model.Disable();
			}

			// Shapes
			GL_StateMachine.DepthMask(true);
			GL_StateMachine.DepthTestEnabled = true;
			GL_StateMachine.CullFaceEnabled = false;
			GL.Disable(EnableCap.StencilTest);
			GL.DepthFunc(DepthFunction.Lequal);
			GL.Enable(EnableCap.AlphaTest);
			GL_StateMachine.BlendingEnabled = false;
			var shapes = this.state.renderBuffersBeforePostFxShapes;
			count = shapes.Count;
			for(int i = 0; i < count; i++) {
				shapes[i].Render(state);
			}

			// Entity wrappers
			GL_StateMachine.DepthMask(false);
			GL.Disable(EnableCap.AlphaTest);
			GL_StateMachine.SetBlend(BlendingFactorSrc.SrcAlpha, BlendingFactorDest.OneMinusSrcAlpha);
			GL_StateMachine.BlendingEnabled = true;
			var entities = this.state.renderBuffersBeforePostFxEntities;
			count = entities.Count;
			for(int i = 0; i < count; i++) {
				entities[i].Render(state);
			}

			// Textured
			GL_StateMachine.DepthMask(true);
			GL.Enable(EnableCap.AlphaTest);
			GL.AlphaFunc(AlphaFunction.Gequal, 0.4f);
			GL_StateMachine.ColorMaterial = true;
			GL_StateMachine.Texture2DEnabled = true;
			GL_StateMachine.BlendingEnabled = true;
			var textured = this.state.renderBuffersBeforePostFxTextured;
			count = textured.Count;
			for(int i = 0; i < count; i++) {
				var bt = textured[i];
				// Distorters are skipped here; they draw only into texDistortion.
				if(bt.IsDistorter) { continue; }

				GL_StateMachine.DepthTestEnabled = bt.Data.UseDepthTesting;
				// Transparent entries blend with their own color and write no depth. Opaque
				// entries use white, write depth and are alpha tested at 0.4.
				if(bt.Data.IsTransparent) {
					GL_StateMachine.DepthMask(false);
					GL.Disable(EnableCap.AlphaTest);
					GL_StateMachine.SetColor4(bt.Data.BlendColor.R, bt.Data.BlendColor.G, bt.Data.BlendColor.B, bt.Data.BlendColor.A);
				} else {
					GL_StateMachine.DepthMask(true);
					GL.Enable(EnableCap.AlphaTest);
					GL_StateMachine.SetColor4(1.0f, 1.0f, 1.0f, 1.0f);
				}
				// The separate blend functions use Zero and One for alpha, so these sprites never
				// change the buffer's alpha.
				switch(bt.Data.BlendingMode) {
					case BlendingMode.Additive: GL_StateMachine.SetBlendSeparate(BlendingFactorSrc.SrcAlpha, BlendingFactorDest.One, BlendingFactorSrc.Zero, BlendingFactorDest.One); break;
					case BlendingMode.Default:
					case BlendingMode.Auto: GL_StateMachine.SetBlendSeparate(BlendingFactorSrc.SrcAlpha, BlendingFactorDest.OneMinusSrcAlpha, BlendingFactorSrc.Zero, BlendingFactorDest.One); break;
				}

				var texture = (OpenGL_Texture)bt.Data.Texture;
				// Sprites without a model use the fixed-function quad path with shTextured off.
				// Entries with a model use shTextured and draw the model.
				if(bt.Data.Model == null) {
					this.shTextured.Disable();
					// The callback receives a copy by ref, and the copy is written back, so the
					// callback's changes reach bt.Data before drawing.
					if(bt.Data.BeforeRenderCallback != null) { var td = bt.Data; bt.Data.BeforeRenderCallback(ref td); bt.Data = td; }
					GL_StateMachine.BindTexture(texture.GLTextureHandle);
					// Atlas textures draw through their atlas batch rather than the shared quad
					// VBO.
					if(texture.IsInAtlas) {
						var atlasBatch = texture.TextureAtlasInfo.ModelRenderBatch;
						atlasBatch.Bind();
						GL.PushMatrix();
						GL.Translate(bt.Data.Position.X, bt.Data.Position.Y, bt.Data.Position.Z);
						if(bt.Data.Angle != 0.0f) { GL.Rotate(bt.Data.Angle, 0, 0, 1); }
						GL.Scale(bt.Data.Scale.X * texture.Size.X, bt.Data.Scale.Y * texture.Size.Y, 1.0f);
						GL.Translate(texture.precalculatedOffsetForRendering.X, texture.precalculatedOffsetForRendering.Y, 0);
						atlasBatch.Draw();
						GL.PopMatrix();
					} else {
						OpenGL_GraphicsCore.Current.VboHandler.SetClienstateForQuadVBO();
						GL.PushMatrix();
						GL.Translate(bt.Data.Position.X, bt.Data.Position.Y, bt.Data.Position.Z);
						if(bt.Data.Angle != 0.0f) { GL.Rotate(bt.Data.Angle, 0, 0, 1); }
						GL.Scale(bt.Data.Scale.X * texture.Size.X, bt.Data.Scale.Y * texture.Size.Y, 1.0f);
						GL.Translate(texture.precalculatedOffsetForRendering.X, texture.precalculatedOffsetForRendering.Y, 0);
						OpenGL_GraphicsCore.Current.VboHandler.RenderQuadVBO();
						GL.PopMatrix();
					}
				} else {
					this.shTextured.Enable();
					this.shTextured.SetParameter(0, (ITexture)texture);
					bt.Data.Model.Bind();
					bt.Data.Model.Draw();
				}
			}
			this.shTextured.Disable();
			GL_StateMachine.DepthTestEnabled = true;
			this.DrawParticleSystems(ParticleRenderMoment.BeforePostfx);

			// Occlusion queries: first the unoccluded coverage, then the depth-tested coverage
			GL_StateMachine.ColorMask(false, false, false, false);
			GL.Disable(EnableCap.AlphaTest);
			GL_StateMachine.DepthMask(false);
			GL_StateMachine.DepthTestEnabled = false;
			OpenGL_GraphicsCore.Current.VboHandler.SetClienstateForSphereVBO();
			// First pass: color writes, depth writes and the depth test are all off, so the sample
			// count is the sphere's full on-screen coverage.
			int queryCount = this.state.occlusionQueries.Count;
			for(int i = 0; i < queryCount; i++) {
				var query = this.state.occlusionQueries[i];
				// At least two free handles are required, so one stays available for the second
				// pass. Otherwise the query is marked Failed. A query failing here never enters
				// the pending list, while one failing in the second pass is already pending, and
				// Render returns its first handle.
				if(this.lowlevelQueryHandles.Count > 1) {
					int handle = this.lowlevelQueryHandles.Pop();
					GL.PushMatrix();
					GL.Translate(query.Position.X, query.Position.Y, query.Position.Z);
					GL.Scale(query.SphereRadius, query.SphereRadius, query.SphereRadius);
					GL.BeginQuery(QueryTarget.SamplesPassed, handle);
					GraphicsManager.Core.DrawSphere3D();
					GL.EndQuery(QueryTarget.SamplesPassed);
					GL.PopMatrix();
					query.State = OcclusionQueryState.Fetching;
					query.Renderer_MaxCoverageQueryId = handle;
					this.pendingOcclusionQueries.Add(query);
				} else {
					query.State = OcclusionQueryState.Failed;
				}
			}
			// Debug rendering makes the depth-tested spheres visible in RGB.
			if(PrivateConfig.DebugRenderEnabled) {
				GL_StateMachine.ColorMask(true, true, true, false);
			}
			// The second pass counts only samples that survive the less-or-equal depth test
			// against the scene.
			GL_StateMachine.DepthTestEnabled = true;
			GL.DepthFunc(DepthFunction.Lequal);
			queryCount = this.state.occlusionQueries.Count;
			for(int i = 0; i < queryCount; i++) {
				var query = this.state.occlusionQueries[i];
				if(this.lowlevelQueryHandles.Count > 1) {
					int handle = this.lowlevelQueryHandles.Pop();
					GL.PushMatrix();
					GL.Translate(query.Position.X, query.Position.Y, query.Position.Z);
					GL.Scale(query.SphereRadius, query.SphereRadius, query.SphereRadius);
					GL.BeginQuery(QueryTarget.SamplesPassed, handle);
					GraphicsManager.Core.DrawSphere3D();
					GL.EndQuery(QueryTarget.SamplesPassed);
					GL.PopMatrix();
					query.Renderer_CoveredQueryId = handle;
				} else {
					query.State = OcclusionQueryState.Failed;
				}
			}
			GL_StateMachine.ColorMask(true, true, true, true);

			// Fog and shadows overlay
			if(!PrivateConfig.DebugLightCoverageEnabled) {
				GL.PushMatrix();
				GL.LoadIdentity();
				GL_StateMachine.BlendingEnabled = true;
				// Light and fog from texShadows are added with SrcAlpha/One blending, depth tested
				// but not depth written.
				GL_StateMachine.SetBlend(BlendingFactorSrc.SrcAlpha, BlendingFactorDest.One);
				GL_StateMachine.DepthMask(false);
				GL_StateMachine.DepthTestEnabled = true;
				GL.DepthFunc(DepthFunction.Lequal);
				GL_StateMachine.Texture2DEnabled = true;
				GL_StateMachine.ColorMaterial = true;
				// Eye-space quad at fogZ = camera Z − 20, sized from the field of view. With
				// tanHalfFov 1 and camera Z 0 it spans ±20 in X and ±20 / cameraRatio in Y.
				float fogZ = -20.0f;
				fogZ += cameraPosition.Z;
				tanHalfFov = (float)Math.Tan(this.state.cameraFov * 0.5);
				float halfWidth = tanHalfFov * -fogZ;
				float halfHeight = halfWidth / this.state.cameraRatio;
				this.shFog.Enable();
				this.shFog.SetParameter(0, this.texShadows);
				GL.Begin(BeginMode.Quads);
				  GL_StateMachine.SetColor4(1.0f, 0.0f, 0.0f, 1.0f);
				  GL.TexCoord2(0, 1); GL.Vertex3(-halfWidth, -halfHeight, fogZ);
				  GL.TexCoord2(1, 1); GL.Vertex3(halfWidth, -halfHeight, fogZ);
				  GL.TexCoord2(1, 0); GL.Vertex3(halfWidth, halfHeight, fogZ);
				  GL.TexCoord2(0, 0); GL.Vertex3(-halfWidth, halfHeight, fogZ);
				GL.End();
				this.shFog.Disable();
				GL.PopMatrix();
				GL_StateMachine.DepthTestEnabled = false;
			}
		}

		/// <summary>
		/// Draws the non-distorter buffers in list order with the depth test off; distorters in
		/// these lists are ignored.
		/// </summary>
		void DrawEntitiesHud(List<IRenderBuffer> buffers)
		{
	    GL_StateMachine.DepthTestEnabled = false;		
		  int j = buffers.Count;
		  for(int i = 0; i < j; i++) {
		    var buffer = buffers[i];
		    if(!buffer.IsDistorter) {
		      buffer.Render(state);
		    }
		  }        
		}
		/// <summary>
		/// Draws the after-postfx buffers with depth writes off, alpha test off and blending on.
		/// The depth test follows DepthTestEntityWrappers, which is compared with lastState before
		/// every buffer, so a change made by one buffer's Render applies to the next buffer.
		/// </summary>
		void DrawEntitiesForwardRendAfterPostFx()
		{
			bool lastState = DepthTestEntityWrappers;
      if(DepthTestEntityWrappers) {
      	GL.DepthFunc(DepthFunction.Lequal);
				GL_StateMachine.DepthTestEnabled = true;
			} else {
      	GL_StateMachine.DepthTestEnabled = false;
      }

			GL_StateMachine.DepthMask(false);
      GL_StateMachine.BlendingEnabled = true;

      GL.Disable(EnableCap.AlphaTest);
      var list = this.state.renderBuffersAfterPostFx;
		  int j = list.Count;
	    for(int i = 0; i < j; i++) { 
	      var buffer = list[i];
	      if(this.DepthTestEntityWrappers != lastState) {
	      	if(this.DepthTestEntityWrappers) {
		      	GL.DepthFunc(DepthFunction.Lequal);
						GL_StateMachine.DepthTestEnabled = true;
					} else {
		      	GL_StateMachine.DepthTestEnabled = false;
		      }
		      lastState = this.DepthTestEntityWrappers;
		    }
	      if(!buffer.IsDistorter) {
	        buffer.Render(state);
	      }
	    }						                

		  // Disable depth test
	    GL_StateMachine.DepthTestEnabled = false;
		}
		/// <summary>
		/// Draws the HUD buffers that come after postfx. Line smoothing is enabled here and stays
		/// on for whatever draws next.
		/// </summary>
		void DrawEntitiesHudAfterPostFx()
		{
      GL.Disable(EnableCap.AlphaTest);
			// Use smooth lines
			GL.Enable(EnableCap.LineSmooth);
			GL.Hint(HintTarget.LineSmoothHint, HintMode.Nicest);

      var buffersHud = this.state.renderBuffersHudAfterPostFx;
		  int h = buffersHud.Count;
	    for(int i = 0; i < h; i++) { 
	      var buffer = buffersHud[i];
	      if(!buffer.IsDistorter) {
	        buffer.Render(state);
	      }
	    }
		}
		/// <summary>
		/// Draws textured sprites after the HUD, each with its own depth-test flag and
		/// before-render callback. Transparent ones blend with their color and skip depth writes;
		/// opaque ones write depth with alpha test. The depth test is left on afterwards.
		/// </summary>
		void DrawEntitiesTexturedAfterHud()
		{	    
			GL_StateMachine.ColorMaterial = false;
			GL_StateMachine.Texture2DEnabled = true;            
			GL_StateMachine.BlendingEnabled = true;
			
			OpenGL_GraphicsCore.Current.VboHandler.SetClienstateForQuadVBO();			

			var renderBufferTexturedAfterHudTextured = this.state.renderBuffersAfterHudTextured;
			int j = renderBufferTexturedAfterHudTextured.Count;			
			for(int i = 0; i < j; i++) { 
				var bt = renderBufferTexturedAfterHudTextured[i];        
				GL_StateMachine.DepthTestEnabled = bt.Data.UseDepthTesting;
				
            if(bt.Data.BeforeRenderCallback != null) { var td = bt.Data; bt.Data.BeforeRenderCallback(ref td); bt.Data = td; }
            if(bt.Data.IsTransparent) {
              GL_StateMachine.DepthMask(false);                        
              GL.Disable(EnableCap.AlphaTest);
              GL_StateMachine.SetColor4(bt.Data.BlendColor.R, bt.Data.BlendColor.G, bt.Data.BlendColor.B,	bt.Data.BlendColor.A);
              switch(bt.Data.BlendingMode) {
		            case BlendingMode.Additive: GL_StateMachine.SetBlendSeparate(BlendingFactorSrc.SrcAlpha, BlendingFactorDest.One, BlendingFactorSrc.Zero, BlendingFactorDest.One); break;
		            case BlendingMode.Default: GL_StateMachine.SetBlendSeparate(BlendingFactorSrc.SrcAlpha, BlendingFactorDest.OneMinusSrcAlpha, BlendingFactorSrc.Zero, BlendingFactorDest.One); break;		            
		          }
			        var texture = (OpenGL_Texture)bt.Data.Texture;
		        	GL_StateMachine.BindTexture(texture.GLTextureHandle);
		      	GL.PushMatrix();
		    	  GL.Translate(bt.Data.Position.X, bt.Data.Position.Y, bt.Data.Position.Z);
			      if(bt.Data.Angle != 0.0f) { GL.Rotate(bt.Data.Angle, 0, 0, 1); }                    
	          GL.Scale(bt.Data.Scale.X * texture.Size.X, bt.Data.Scale.Y * texture.Size.Y, 1.0f);                    
	          GL.Translate(texture.precalculatedOffsetForRendering.X, texture.precalculatedOffsetForRendering.Y, 0);
		        OpenGL_GraphicsCore.Current.VboHandler.RenderQuadVBO();                
			      GL.PopMatrix();
            } else {
              GL_StateMachine.DepthMask(true);              
              GL.Enable(EnableCap.AlphaTest);              
              GL_StateMachine.SetColor4(1.0f, 1.0f, 1.0f, 1.0f);
		          switch(bt.Data.BlendingMode) {
		            case BlendingMode.Additive: GL_StateMachine.SetBlendSeparate(BlendingFactorSrc.SrcAlpha, BlendingFactorDest.One, BlendingFactorSrc.Zero, BlendingFactorDest.One); break;
		            case BlendingMode.Default: GL_StateMachine.SetBlendSeparate(BlendingFactorSrc.SrcAlpha, BlendingFactorDest.OneMinusSrcAlpha, BlendingFactorSrc.Zero, BlendingFactorDest.One); break;		            
		          }
	            var texture = (OpenGL_Texture)bt.Data.Texture;
	          	GL_StateMachine.BindTexture(texture.GLTextureHandle);
		      		GL.PushMatrix();
		    	    GL.Translate(bt.Data.Position.X, bt.Data.Position.Y, bt.Data.Position.Z);
			        if(bt.Data.Angle != 0.0f) { GL.Rotate(bt.Data.Angle, 0, 0, 1); }                    
	            GL.Scale(bt.Data.Scale.X * texture.Size.X, bt.Data.Scale.Y * texture.Size.Y, 1.0f);                    
	            GL.Translate(texture.precalculatedOffsetForRendering.X, texture.precalculatedOffsetForRendering.Y, 0);
		          OpenGL_GraphicsCore.Current.VboHandler.RenderQuadVBO();                
			        GL.PopMatrix();
            }            
        }

			// Reenable depth test
	    GL_StateMachine.DepthTestEnabled = true;
		}
		/// <summary>
		/// With a sky texture, draws it centered in HUD space, rotated by the sky angle minus the
		/// camera roll, and scaled so the texture's width equals the projection's diagonal. A 1280
		/// × 720 projection has a diagonal of about 1468.6, so a 1024-wide texture is scaled by
		/// about 1.43.
		/// </summary>
		private void DrawSkyBox()
		{
      if(state.texSkyBox != null) {
		  	this.SetProjectionHud();
        GL.PushMatrix();						
				GL.LoadIdentity();

				Vector2D size = new Vector2D(Globals.RenderWindow.ProjectionSize.X, Globals.RenderWindow.ProjectionSize.Y);
				float scale = size.Magnitude /  state.texSkyBox.Size.X;
				state.texSkyBox.Draw(Globals.RenderWindow.ProjectionSize.X / 2f, Globals.RenderWindow.ProjectionSize.Y / 2f, 0.0f, -state.cameraOrientation.Z + state.skyAngle, scale, scale, ColorF.White, BlendingMode.Default);
        GL.PopMatrix();
        // Restores the 3D projection for callers that continue drawing the scene.
        this.SetProjection3D();
      }
		}
		/// <summary>
		/// Draws every particle system whose render moment matches and which has a texture. Shared
		/// state and the particle program are set up only when the first such system is found, so
		/// if none qualifies, no state changes at all.
		/// </summary>
		void DrawParticleSystems(ParticleRenderMoment renderMoment)
		{
			if(this.state.particleSystems.Count == 0) { return; }

			bool firstSystem = false;

			int j = this.state.particleSystems.Count;			
			for(int i = 0; i < j; i++) {
				var ps = this.state.particleSystems[i];
				if(ps.Settings.renderMoment == renderMoment) {

					if(ps.Settings.texture == null) { continue; }

					if(!firstSystem) {
						GL_StateMachine.Texture2DEnabled = true;            
						GL_StateMachine.BlendingEnabled = true;												
						GL.Disable(EnableCap.AlphaTest);
						// The Fog and Distortion moments draw while texShadows or texDistortion is
						// the target, and they keep the caller's depth state.
						if(renderMoment != ParticleRenderMoment.Fog && renderMoment != ParticleRenderMoment.Distortion) {
							GL_StateMachine.DepthTestEnabled = true;
							GL_StateMachine.DepthMask(false);
						}
						// Focal plane relative to the camera, minus twice the near plane. Focal 0,
						// camera Z -500 and near 65 give 370.
						float normalizedZ = this.state.postFxBlurFocalPlaneZ - this.state.cameraPosition.Z - (this.state.cameraNearPlane * 2.0f);
						
		        this.shParticles.Enable();
		        this.shParticles.SetParameter(51, normalizedZ);
		        this.shParticles.SetParameter(52, this.state.postFxBlurDOF);
		        this.shParticles.SetParameter(53, this.state.postFxExtraBlurriness);
						firstSystem = true;
					}
					
					GL_StateMachine.SetBlend(ps.Settings.blendSrc, ps.Settings.blendDest);
					this.shParticles.SetParameter(0, ps.Settings.texture);
					// Falls back to the sharp texture when no blurred one exists.
					this.shParticles.SetParameter(1, (ps.Settings.textureBlurred == null) ? ps.Settings.texture : ps.Settings.textureBlurred);
					ps.particleVBO.Bind();
					// Four vertices are drawn per particle.
					ps.particleVBO.Draw(0, ps.ParticleCountRendererThread * 4);
				}
			}

			// Blending and the depth test end up disabled only when something was drawn.
			if(firstSystem) {
				GL_StateMachine.BlendingEnabled = false;
				GL_StateMachine.DepthTestEnabled = false;
				this.shParticles.Disable();
			}
		}
    /// <summary>
    /// Fills texDistortion. It is cleared to 0.5 in red and green with only those channels
    /// writable, then every distorter render buffer and every distortion particle system draws into
    /// it. The color mask is left at red and green; RenderDeferred sets it back to all channels.
    /// </summary>
    void PostFxDrawDistortersToTexture()
    {
      // Draw distorters to the distortion map
  		GL_StateMachine.ColorMask(true, true, false, false); 
      this.texDistortion.BeginRenderToTexture();
      GL.ClearColor(.5f, .5f, 0.0f, 0.0f);
      GL.Clear(ClearBufferMask.ColorBufferBit);                  
      int j = this.state.renderBuffersBeforePostFxTextured.Count;
      for(int i = 0; i < j; i++) { 
        var rb = this.state.renderBuffersBeforePostFxTextured[i];
        if(rb.IsDistorter) {
          rb.Render(state);
        }
      }

			DrawParticleSystems(ParticleRenderMoment.Distortion);
      this.texDistortion.EndRenderToTexture();                		
    }
    /// <summary>
    /// Fills texBlurMask with per-pixel blurriness while GraphicsManager.RenderingMode is
    /// Blurriness. It is cleared to blurInfinity, then normal-mapped models, selected textured
    /// sprites and entity wrappers draw on top. Blue is masked out.
    /// </summary>
    void PostFxDrawBlurMaskToTexture()
    {
      GL_StateMachine.ColorMask(true, true, false, true);        
			GL_StateMachine.DepthMask(true);		

      // Draw blur to texMask, using alpha textures of objects and set alpha according to their depth to get depth of field
      GraphicsManager.RenderingMode = RenderMode.Blurriness;
      this.texBlurMask.BeginRenderToTexture();
      // Background blurriness: DOF 100 and a postFxBlurInfinity of 0.5 give (200 / 100 + 1) × 0.5
      // = 1.5. A negative DOF makes the first term 0.
      float blurInfinity = (Math.Max(0, 200.0f / this.state.postFxBlurDOF) + 1.0f) * this.state.postFxBlurInfinity;
      float normalizedZ = this.state.postFxBlurFocalPlaneZ - this.state.cameraPosition.Z - (this.state.cameraNearPlane * 2.0f);
      this.shBlurPass0MaskModel.Enable();
      this.shBlurPass0MaskModel.SetParameter(1, normalizedZ);
      this.shBlurPass0MaskModel.SetParameter(2, this.state.postFxBlurDOF);

      GL.ClearColor(blurInfinity, blurInfinity, 0.0f, 0.0f);
      GL.Clear(ClearBufferMask.ColorBufferBit | ClearBufferMask.DepthBufferBit);  
      GL_StateMachine.BlendingEnabled = true;
      GL_StateMachine.SetBlend(BlendingFactorSrc.SrcAlpha, BlendingFactorDest.OneMinusSrcAlpha);
			GL_StateMachine.DepthTestEnabled = true;
			GL.Enable(EnableCap.AlphaTest);
			// Only texels with alpha above 0.5 write depth and blurriness.
			GL.AlphaFunc(AlphaFunction.Greater, 0.5f);	                

			var normalmps = this.state.renderBuffersBeforePostFxNormalMapped;
			int n = normalmps.Count;
			for(int i = 0; i < n; i++) {
				var rb = normalmps[i];
				var tex = (OpenGL_Texture)rb.shaderTexture.Texture;
				bool hasRange = rb.modelRangeCount > 0;
				this.shBlurPass0MaskModel.SetParameter(0, (ITexture)tex);
				
				if(hasRange) {
					this.dynamicGeometryVBO.Bind();
					this.dynamicGeometryVBO.Draw(rb.modelRangeStart, rb.modelRangeCount);
				} else {
					rb.model.Bind();
					rb.model.Draw();
				}
			}
      this.shBlurPass0MaskModel.Disable();

      // Draw dismissable transparent particles
		  var renderBufferTexturedBeforePostFxTextured = this.state.renderBuffersBeforePostFxTextured;
			int m = renderBufferTexturedBeforePostFxTextured.Count;			
			for(int i = 0; i < m; i++) {
				var bt = renderBufferTexturedBeforePostFxTextured[i];
				// Transparent sprites are drawn only in TransparentParticle mode, scaled by 2.6
				// times their clamped alpha, so scale 1 at alpha 0.5 becomes 1.3. Opaque sprites
				// draw at their own scale, and other transparent sprites are left out.
				if(bt.Data.IsTransparent) {
					if(bt.Data.BlurmaskMode == BlurMaskRenderMode.TransparentParticle) {
				      GL_StateMachine.DepthTestEnabled = bt.Data.UseDepthTesting;
							float a = Math.Min(1.0f, bt.Data.BlendColor.A);
							bt.Data.Texture.Draw(bt.Data.Position.X, bt.Data.Position.Y, bt.Data.Position.Z, bt.Data.Angle, bt.Data.Scale.X * 2.6f * a, bt.Data.Scale.Y * 2.6f * a, bt.Data.BlendColor, BlendSrc.SrcAlpha, BlendDest.OneMinusSrcAlpha);
						}
					} else {
	      		GL_StateMachine.DepthTestEnabled = bt.Data.UseDepthTesting;
						float a = Math.Min(1.0f, bt.Data.BlendColor.A);
						bt.Data.Texture.Draw(bt.Data.Position.X, bt.Data.Position.Y, bt.Data.Position.Z, bt.Data.Angle, bt.Data.Scale.X, bt.Data.Scale.Y, bt.Data.BlendColor, BlendSrc.SrcAlpha, BlendDest.OneMinusSrcAlpha);
					}
				}						

      GL.Disable(EnableCap.AlphaTest);
      GL_StateMachine.DepthTestEnabled = false;
      // Draw entitywrappers
      var rbef = this.state.renderBuffersBeforePostFxEntities;		  
      int j = rbef.Count;
	    for(int i = 0; i < j; i++) {        
	      rbef[i].Render(state);
	    }

      // Finish up
      this.texBlurMask.EndRenderToTexture();
      // Restores the normal rendering mode so later draws are not treated as blurriness.
      GraphicsManager.RenderingMode = RenderMode.Default;
      this.shBlurPass0MaskModel.Disable();
      GL_StateMachine.ColorMask(true, true, true, true);
    }
    /// <summary>
    /// Postfx without blur: copies the back buffer to texScreen and redraws it as one full-screen
    /// quad with distortion, levels, saturation and noise.
    /// </summary>
    void PostFxDrawBasicFx()
    {
      // Copy framebuffer to texture
      this.texScreen.CopyBackbufferToTexture();
      
      GL_StateMachine.ColorMask(true, true, true, true);

			// Set up blending mode for quad
			GL_StateMachine.BlendingEnabled = false;
		  GL_StateMachine.Texture2DEnabled = true;          
			
			float diffX = Globals.RenderWindow.ViewportSize.X / this.texScreen.Size.X;
			float diffY = Globals.RenderWindow.ViewportSize.Y / this.texScreen.Size.Y;
			
			this.shPostFxPass0.Enable();
			this.shPostFxPass0.SetParameter(                  0, this.texScreen);
			this.shPostFxPass0.SetParameter(                  1, this.texDistortion);
			// textureScale gets the inverse ratio here, texture size over viewport size.
			this.shPostFxPass0.SetParameter(                  3, 1.0f / diffX, 1.0f / diffY);			
			this.shPostFxPass0.SetParameter(                  6, this.state.noiseTime);
			this.shPostFxPass0.SetParameter(                  7, this.state.inBlackRed, this.state.inBlackGreen, this.state.inBlackBlue);
			this.shPostFxPass0.SetParameter(                  8, this.state.inWhiteRed, this.state.inWhiteGreen, this.state.inWhiteBlue);
			this.shPostFxPass0.SetParameter(                  9, this.state.saturation);			
			this.shPostFxPass0.SetParameter(                 75, this.state.noiseAmount);			
      GL.Begin(BeginMode.Quads);
        // The HUD projection has Y growing downward while texture coordinates grow upward, so the
        // top edge samples at diffY and the bottom edge at 0. diffX and diffY limit sampling to
        // the viewport-sized part of the texture.
        GL.TexCoord2(0, diffY); GL.Vertex2(0, 0);
        GL.TexCoord2(diffX, diffY); GL.Vertex2(Globals.RenderWindow.ProjectionSize.X, 0);
        GL.TexCoord2(diffX, 0); GL.Vertex2(Globals.RenderWindow.ProjectionSize.X, Globals.RenderWindow.ProjectionSize.Y);
        GL.TexCoord2(0, 0); GL.Vertex2(0, Globals.RenderWindow.ProjectionSize.Y);
      GL.End();

      this.shPostFxPass0.Disable();
    }
    /// <summary>
    /// Two-pass blur. The horizontal pass goes into half-size texBlur; the vertical pass then
    /// combines texScreen, the blur mask, texBlur and texDistortion, applies color levels, and
    /// draws onto the cleared buffer.
    /// </summary>
    void PostFxDrawBlur()
    {
      this.texScreen.CopyBackbufferToTexture();
			GL.ClearColor(0, 0, 0, 1);
      GL.Clear(ClearBufferMask.ColorBufferBit);    
      float diffX = Globals.RenderWindow.ViewportSize.X / this.texScreen.Size.X;
      float diffY = Globals.RenderWindow.ViewportSize.Y / this.texScreen.Size.Y;

      int blurOffsetSize = blurOffsets.Length;
      // In this pass, offsets 0–7 scale with the X ratio and 8–10 with the Y ratio, and all are
      // then multiplied by postFxBlurSpread. For example, spread 2 with diffX 1 makes offset 0
      // equal 0.0128.
      blurOffsets[0]  = 0.0064f * diffX;
      blurOffsets[1]  = 0.008f * diffX;
      blurOffsets[2]  = 0.009f * diffX;
      blurOffsets[3]  = 0.012f * diffX;
      blurOffsets[4]  = 0.006f * diffX;
      blurOffsets[5]  = 0.0107f * diffX;
      blurOffsets[6]  = 0.0064f * diffX;
      blurOffsets[7]  = 0.005f * diffX;
      blurOffsets[8]  = 0.0035f * diffY;
      blurOffsets[9]  = 0.006f * diffY;
      blurOffsets[10] = 0.0045f * diffY;
      for(int i = 0; i < blurOffsetSize; i++) { blurOffsets[i] *= this.state.postFxBlurSpread; }

      // BlurPass1X              
      this.texBlur.BeginRenderToTexture();							                  
			this.shBlurPass1X.Enable();
			this.shBlurPass1X.SetParameter(                          0, this.texScreen);
			this.shBlurPass1X.SetParameter(                          1, this.texBlurMask);
			this.shBlurPass1X.SetParameter(                          2, this.texDistortion);
      this.shBlurPass1X.SetParameter(                          3, 1.0f / diffX, 1.0f / diffY);
      this.shBlurPass1X.SetParameter(                          4, this.state.postFxExtraBlurriness);
      this.shBlurPass1X.SetParameter(                         10, blurOffsets[0]);
      this.shBlurPass1X.SetParameter(                         11, blurOffsets[1]);
      this.shBlurPass1X.SetParameter(                         12, blurOffsets[2]);
      this.shBlurPass1X.SetParameter(                         13, blurOffsets[3]);
      this.shBlurPass1X.SetParameter(                         14, blurOffsets[4]);
      this.shBlurPass1X.SetParameter(                         15, blurOffsets[5]);
      this.shBlurPass1X.SetParameter(                         16, blurOffsets[6]);
      this.shBlurPass1X.SetParameter(                         17, blurOffsets[7]);
      this.shBlurPass1X.SetParameter(                         18, blurOffsets[8]);
      this.shBlurPass1X.SetParameter(                         19, blurOffsets[9]);                  
      this.shBlurPass1X.SetParameter(                         20, blurOffsets[10]);
      GL.Begin(BeginMode.Quads);
        GL.TexCoord2(0, diffY); GL.Vertex2(0, 0);
        GL.TexCoord2(diffX, diffY); GL.Vertex2(Globals.RenderWindow.ProjectionSize.X, 0);
        GL.TexCoord2(diffX, 0); GL.Vertex2(Globals.RenderWindow.ProjectionSize.X, Globals.RenderWindow.ProjectionSize.Y);
        GL.TexCoord2(0, 0); GL.Vertex2(0, Globals.RenderWindow.ProjectionSize.Y);
      GL.End();                  
      this.texBlur.EndRenderToTexture();

			GL.Clear(ClearBufferMask.ColorBufferBit);

      // BlurPass2Y_Pass0
			OpenGL_GLSL_LinkedShader shBlurPass2Y_PassX;
      // The noise variant is used when bloom does not run afterwards (bloom Off, or noiseAmount
      // exactly 1), so noise is applied here instead.
      if(ProfileManager.CurrentProfile.PostFxBloomQuality == GfxSetting.Off || this.state.noiseAmount == 1.0f) {
        shBlurPass2Y_PassX = this.shBlurPass2Y_Pass0Noise;
				shBlurPass2Y_PassX.Enable();
        shBlurPass2Y_PassX.SetParameter(                 30, this.state.noiseTime);
				shBlurPass2Y_PassX.SetParameter(                 75, this.state.noiseAmount);
      } else {
      	shBlurPass2Y_PassX = this.shBlurPass2Y_Pass0;
        shBlurPass2Y_PassX.Enable();
      }
      shBlurPass2Y_PassX.SetParameter(0, this.texScreen);
      shBlurPass2Y_PassX.SetParameter(1, this.texBlurMask);
      shBlurPass2Y_PassX.SetParameter(2, this.texBlur);      
      shBlurPass2Y_PassX.SetParameter(3, this.texDistortion);
      shBlurPass2Y_PassX.SetParameter(4, 1.0f / diffX, 1.0f / diffY);
      shBlurPass2Y_PassX.SetParameter(5, this.state.postFxExtraBlurriness);
      shBlurPass2Y_PassX.SetParameter(7, this.state.inBlackRed, this.state.inBlackGreen, this.state.inBlackBlue);
      shBlurPass2Y_PassX.SetParameter(8, this.state.inWhiteRed, this.state.inWhiteGreen, this.state.inWhiteBlue);
      shBlurPass2Y_PassX.SetParameter(9, this.state.saturation);

      // Swap out for Y offsets
      blurOffsets[0]  = 0.0064f * diffY;
      blurOffsets[1]  = 0.008f * diffY;
      blurOffsets[2]  = 0.009f * diffY;
      blurOffsets[3]  = 0.012f * diffY;
      blurOffsets[4]  = 0.006f * diffY;
      blurOffsets[5]  = 0.0107f * diffY;
      blurOffsets[6]  = 0.0064f * diffY;
      blurOffsets[7]  = 0.005f * diffY;
      blurOffsets[8]  = 0.0035f * diffX;
      blurOffsets[9]  = 0.006f * diffX;
      blurOffsets[10] = 0.0045f * diffX;
      for(int i = 0; i < blurOffsetSize; i++) { blurOffsets[i] *= this.state.postFxBlurSpread; }

      shBlurPass2Y_PassX.SetParameter(10, blurOffsets[0]);
      shBlurPass2Y_PassX.SetParameter(11, blurOffsets[1]);
      shBlurPass2Y_PassX.SetParameter(12, blurOffsets[2]);
      shBlurPass2Y_PassX.SetParameter(13, blurOffsets[3]);
      shBlurPass2Y_PassX.SetParameter(14, blurOffsets[4]);
      shBlurPass2Y_PassX.SetParameter(15, blurOffsets[5]);
      shBlurPass2Y_PassX.SetParameter(16, blurOffsets[6]);
      shBlurPass2Y_PassX.SetParameter(17, blurOffsets[7]);
      shBlurPass2Y_PassX.SetParameter(18, blurOffsets[8]);
      shBlurPass2Y_PassX.SetParameter(19, blurOffsets[9]);            
      shBlurPass2Y_PassX.SetParameter(20, blurOffsets[10]);
      GL.Begin(BeginMode.Quads);
        GL.TexCoord2(0, diffY); GL.Vertex2(0, 0);
        GL.TexCoord2(diffX, diffY); GL.Vertex2(Globals.RenderWindow.ProjectionSize.X, 0);
        GL.TexCoord2(diffX, 0); GL.Vertex2(Globals.RenderWindow.ProjectionSize.X, Globals.RenderWindow.ProjectionSize.Y);
        GL.TexCoord2(0, 0); GL.Vertex2(0, Globals.RenderWindow.ProjectionSize.Y);
      GL.End();
      shBlurPass2Y_PassX.Disable();     
    }
    /// <summary>
    /// Bloom extracts bright pixels into quarter-size texBloomExtractedBright and blurs them
    /// horizontally in place, twice at Best quality, optionally mixing in light shafts. A vertical
    /// pass then adds the result over texScreen onto the cleared buffer, using the glitch variant
    /// when glitch is active.
    /// </summary>
    private void PostFxDrawBloom()
    {						
			// Bloom texture is allowed to either have extended regions of light, OR render lightshafts, not both at the same time (would look aweful and slow things down)
			bool bloomExtendOnly = !(PrivateConfig.RendererLightshaftsSupported && ProfileManager.CurrentProfile.LightShaftQuality != GfxSetting.Off);

		  float diffX = Globals.RenderWindow.ViewportSize.X / this.texScreen.Size.X;
		  float diffY = Globals.RenderWindow.ViewportSize.Y / this.texScreen.Size.Y;

      // texScreen
			texScreen.CopyBackbufferToTexture();
    
      // texBloomExtractedBright
	    this.shBloomPass0ExtractBright.Enable();                                  
	    this.shBloomPass0ExtractBright.SetParameter(           0, this.texScreen);          
	    this.shBloomPass0ExtractBright.SetParameter(           1, 1.0f / diffX, 1.0f / diffY);                                 
	    this.shBloomPass0ExtractBright.SetParameter(           2, this.state.postFxBloomThreshold);                                 
			this.texBloomExtractedBright.BeginRenderToTexture();			
      GL.Begin(BeginMode.Quads);
        GL.TexCoord2(0, diffY); GL.Vertex2(0, 0);
        GL.TexCoord2(diffX, diffY); GL.Vertex2(Globals.RenderWindow.ProjectionSize.X, 0);
        GL.TexCoord2(diffX, 0); GL.Vertex2(Globals.RenderWindow.ProjectionSize.X, Globals.RenderWindow.ProjectionSize.Y);
        GL.TexCoord2(0, 0); GL.Vertex2(0, Globals.RenderWindow.ProjectionSize.Y);
      GL.End();
      this.texBloomExtractedBright.EndRenderToTexture();

			// texBloomExtractedBright blur pass 1X
			float blur = 0.65f * (bloomExtendOnly ? 2.0f : 1.0f);
      blurOffsets[0]  = 0.001f * diffX;
      blurOffsets[1]  = 0.002f * diffX;
      blurOffsets[2]  = 0.003f * diffX;
      blurOffsets[3]  = 0.004f * diffX;
      blurOffsets[4]  = 0.005f * diffX;
      blurOffsets[5]  = 0.006f * diffX;
      blurOffsets[6]  = 0.007f * diffX;
      blurOffsets[7]  = 0.008f * diffX;
      blurOffsets[8]  = 0.0015f * diffY;
      blurOffsets[9]  = 0.003f * diffY;
      blurOffsets[10] = 0.0045f * diffY;
      for(int i = 0; i < 11; i++) { blurOffsets[i] *= blur; blurOffsets[i] *= 4.0f; }

      OpenGL_GLSL_LinkedShader bloomShader;
      
      // A light-shaft bloom program is chosen only for the Bloom20 and Bloom40 types when shafts
      // are supported, enabled and present. Any other case uses the plain X program.
      if(PrivateConfig.RendererLightshaftsSupported && this.state.lightShaftsEnabled && this.state.renderBuffersLightshafts.Count > 0) {
					switch(this.state.lightShaftType) {
						case LightshaftType.Bloom20: bloomShader = this.shBloomPass1X_20; break;
						case LightshaftType.Bloom40: bloomShader = this.shBloomPass1X_40; break;
						default: bloomShader = this.shBloomPass1X; break;
					}
			} else {
				bloomShader = this.shBloomPass1X;
			}

      bloomShader.Enable();
      bloomShader.SetParameter(          0, this.texBloomExtractedBright);
      bloomShader.SetParameter(         10, blurOffsets[0]);                                   
      bloomShader.SetParameter(         12, blurOffsets[2]);
      bloomShader.SetParameter(         14, blurOffsets[4]);
      bloomShader.SetParameter(         16, blurOffsets[6]);
      bloomShader.SetParameter(         18, blurOffsets[8]);                                                            
      bloomShader.SetParameter(         19, blurOffsets[9]);  
      bloomShader.SetParameter(         20, blurOffsets[10]);            
      
			// Prepare volumetric lightshaft method
			if(PrivateConfig.RendererLightshaftsSupported && state.lightShaftsEnabled && state.renderBuffersLightshafts.Count > 0 && bloomShader != this.shBloomPass1X) {
				// Exposure and decay are divided by the sample count and density is multiplied by
				// it; an exposure of 0.6 with 20 samples gives 0.03.
				var samplecount = this.GetLightshaftSampleCount;
				var lightScreenspacePosition = this.CalculateLightShaftLightPos();
        bloomShader.SetParameter(30, texLightshafts);
				bloomShader.SetParameter(31, this.state.lightShaftExposure / samplecount);
				bloomShader.SetParameter(32, this.state.lightShaftDecay / samplecount);
				bloomShader.SetParameter(33, this.state.lightShaftDensity * samplecount);
				bloomShader.SetParameter(34, ref lightScreenspacePosition);
			}
      
			texBloomExtractedBright.BeginRenderToTexture();
      GL.Begin(BeginMode.Quads);
        // Full 0–1 texture coordinates here, since the source and the target are the quarter-size
        // texture itself rather than a viewport-sized copy.
        GL.TexCoord2(0, 1.0f); GL.Vertex2(0, 0);
        GL.TexCoord2(1.0f, 1.0f); GL.Vertex2(Globals.RenderWindow.ProjectionSize.X, 0);
        GL.TexCoord2(1.0f, 0); GL.Vertex2(Globals.RenderWindow.ProjectionSize.X, Globals.RenderWindow.ProjectionSize.Y);
        GL.TexCoord2(0, 0); GL.Vertex2(0, Globals.RenderWindow.ProjectionSize.Y);
      GL.End();
      this.texBloomExtractedBright.EndRenderToTexture();

      // texBloomExtractedBright blur pass 2X
			if(ProfileManager.CurrentProfile.PostFxBloomQuality == GfxSetting.Best) {
				// The second X pass always uses the plain bloom program. If a light-shaft variant
				// was used first, the plain program is re-enabled and given the same offsets.
				if(bloomShader != this.shBloomPass1X) {
					// If another pass1x shader was bound before, re-bind classic bloom pass1x shader				
					bloomShader = this.shBloomPass1X;
			    bloomShader.Enable();
		      bloomShader.SetParameter(          0, this.texBloomExtractedBright);
		      bloomShader.SetParameter(         10, blurOffsets[0]);                                   
		      bloomShader.SetParameter(         12, blurOffsets[2]);
		      bloomShader.SetParameter(         14, blurOffsets[4]);
		      bloomShader.SetParameter(         16, blurOffsets[6]);
		      bloomShader.SetParameter(         18, blurOffsets[8]);                                                            
		      bloomShader.SetParameter(         19, blurOffsets[9]);  
		      bloomShader.SetParameter(         20, blurOffsets[10]);
			    bloomShader.Enable();								
				}
	      texBloomExtractedBright.BeginRenderToTexture();
	      GL.Begin(BeginMode.Quads);
	        GL.TexCoord2(0, 1.0f); GL.Vertex2(0, 0);
	        GL.TexCoord2(1.0f, 1.0f); GL.Vertex2(Globals.RenderWindow.ProjectionSize.X, 0);
	        GL.TexCoord2(1.0f, 0); GL.Vertex2(Globals.RenderWindow.ProjectionSize.X, Globals.RenderWindow.ProjectionSize.Y);
	        GL.TexCoord2(0, 0); GL.Vertex2(0, Globals.RenderWindow.ProjectionSize.Y);
	      GL.End();
	      bloomShader.Disable();
	      this.texBloomExtractedBright.EndRenderToTexture();
			} else {
	      bloomShader.Disable();
			}

			// texBloomExtractedBright blur pass 2Y
      blurOffsets[0]  = 0.001f * diffY;
      blurOffsets[1]  = 0.002f * diffY;
      blurOffsets[2]  = 0.003f * diffY;
      blurOffsets[3]  = 0.004f * diffY;
      blurOffsets[4]  = 0.005f * diffY;
      blurOffsets[5]  = 0.006f * diffY;
      blurOffsets[6]  = 0.007f * diffY;
      blurOffsets[7]  = 0.008f * diffY;
      blurOffsets[8]  = 0.0015f * diffX;
      blurOffsets[9]  = 0.003f * diffX;
      blurOffsets[10] = 0.0045f * diffX;
      // The Y offsets get the same blur factor, but 3.5 instead of 4.
      for(int i = 0; i < 11; i++) { blurOffsets[i] *= blur; blurOffsets[i] *= 3.5f; }

      // texScreen
      GL.ClearColor(0, 0, 0, 1);
			GL.Clear(ClearBufferMask.ColorBufferBit);
      bool useGlitchShader = IsGlitchEnabled();
      bloomShader = useGlitchShader ? this.shBloomPass2Y_Glitch : this.shBloomPass2Y;
      bloomShader.Enable();
      bloomShader.SetParameter(           0, this.texScreen);
      bloomShader.SetParameter(           1, this.texBloomExtractedBright);
      // This program receives diffX and diffY directly, whereas the blur programs receive their
      // inverses.
      bloomShader.SetParameter(           3, diffX, diffY);
      bloomShader.SetParameter(           4, this.state.noiseTime);
			
      bloomShader.SetParameter(         10, blurOffsets[0]);                                   
      bloomShader.SetParameter(         12, blurOffsets[2]);
      bloomShader.SetParameter(         14, blurOffsets[4]);
      bloomShader.SetParameter(         16, blurOffsets[6]);
      bloomShader.SetParameter(         18, blurOffsets[8]);                                                            
      bloomShader.SetParameter(         19, blurOffsets[9]);  
      bloomShader.SetParameter(         20, blurOffsets[10]);      		

      if(useGlitchShader) {
		    bloomShader.SetParameter(                          50, this.state.glitchAmount);
		    bloomShader.SetParameter(                          51, this.GetGlitchTime());
      }

      bloomShader.SetParameter(                          75, this.state.noiseAmount);

      GL.Begin(BeginMode.Quads);
        GL.TexCoord2(0, 1.0f); GL.Vertex2(0, 0);
        GL.TexCoord2(1.0f, 1.0f); GL.Vertex2(Globals.RenderWindow.ProjectionSize.X, 0);
        GL.TexCoord2(1.0f, 0); GL.Vertex2(Globals.RenderWindow.ProjectionSize.X, Globals.RenderWindow.ProjectionSize.Y);
        GL.TexCoord2(0, 0); GL.Vertex2(0, Globals.RenderWindow.ProjectionSize.Y);
      GL.End();                  

      this.shBloomPass2Y.Disable();
    }
    /// <summary>
    /// Glitch counts as on for any amount above 0.00001.
    /// </summary>
    bool IsGlitchEnabled()
    {
    	bool isGlitch = this.state.glitchAmount > 0.00001f;
      return isGlitch;
    }
    /// <summary>
    /// Full-screen glitch pass over a fresh copy of the back buffer. It does nothing when glitch is
    /// off.
    /// </summary>
    void PostFxDrawGlitchFx()
    {
    	if(!IsGlitchEnabled()) { return; }
			
			GL_StateMachine.BlendingEnabled = false;
			// texScreen
      this.texScreen.CopyBackbufferToTexture();

		  float diffX = Globals.RenderWindow.ViewportSize.X / this.texScreen.Size.X;
		  float diffY = Globals.RenderWindow.ViewportSize.Y / this.texScreen.Size.Y;

      var ___shGlitch = this.shGlitch;
      ___shGlitch.Enable();      
      ___shGlitch.SetParameter(                          0, this.texScreen);      
      ___shGlitch.SetParameter(                          50, this.state.glitchAmount);
      ___shGlitch.SetParameter(                          51, this.GetGlitchTime());      
			___shGlitch.Enable();
      GL.Begin(BeginMode.Quads);
        GL.TexCoord2(0, diffY); GL.Vertex2(0, 0);
        GL.TexCoord2(diffX, diffY); GL.Vertex2(Globals.RenderWindow.ProjectionSize.X, 0);
        GL.TexCoord2(diffX, 0); GL.Vertex2(Globals.RenderWindow.ProjectionSize.X, Globals.RenderWindow.ProjectionSize.Y);
        GL.TexCoord2(0, 0); GL.Vertex2(0, Globals.RenderWindow.ProjectionSize.Y);
      GL.End();
      ___shGlitch.Disable();
		}
		/// <summary>
		/// Sample count used to scale the light-shaft uniforms: 20 for Bloom20 and Separate20, 21
		/// for Bloom40, and 31 for every other type, including Separate40.
		/// </summary>
		float GetLightshaftSampleCount {
			get {
				return (this.state.lightShaftType == LightshaftType.Bloom20 || this.state.lightShaftType == LightshaftType.Separate20) ? 20.0f : (this.state.lightShaftType == LightshaftType.Bloom40 ? 21.0f : 31.0f); 
			}
		}
		/// <summary>
		/// Returns 1 plus ten times the fractional part of noiseTime, so 3.7 gives 8. The int cast
		/// truncates toward zero, so a negative time such as -0.3 gives -2.
		/// </summary>
		float GetGlitchTime()
		{
      return 1.0f + 10.0f * (this.state.noiseTime - (int)(this.state.noiseTime));
  	}
	  /// <summary>
	  /// Adds the separate light-shaft pass onto the buffer with One/One blending. Separate20 uses
	  /// the 20-sample program, and any other type reaching here uses the 40-sample one.
	  /// </summary>
	  void PostFxDrawLightshafts()
	  {
	  	if(PrivateConfig.RendererLightshaftsSupported && this.state.lightShaftsEnabled && this.state.renderBuffersLightshafts.Count > 0) {
				GL_StateMachine.BlendingEnabled = true;
				GL_StateMachine.SetBlend(BlendingFactorSrc.One, BlendingFactorDest.One);
				
				var lightScreenspacePosition = this.CalculateLightShaftLightPos();
				OpenGL_GLSL_LinkedShader shLightshafts = (this.state.lightShaftType == LightshaftType.Separate20) ? this.shLightshafts_20 : this.shLightshafts_40;
	      shLightshafts.Enable();                                  
	      float numberOfSamples = this.GetLightshaftSampleCount;
	      shLightshafts.SetParameter(           0, this.texLightshafts);
	      shLightshafts.SetParameter(           1, this.state.lightShaftExposure / numberOfSamples);
	      shLightshafts.SetParameter(           2, this.state.lightShaftDecay / numberOfSamples);
	      shLightshafts.SetParameter(           3, this.state.lightShaftDensity * numberOfSamples);
	      shLightshafts.SetParameter(           5, ref lightScreenspacePosition);
	      
				float diffX = 1.0f; // Because we have a framebuffer that's the correct size, and not allowing vbl wrapping for "optimization" purposes
				float diffY = 1.0f; // Same as above

				GL.Begin(BeginMode.Quads);
	        GL.TexCoord2(0, diffY); GL.Vertex2(0, 0);
	        GL.TexCoord2(diffX, diffY); GL.Vertex2(Globals.RenderWindow.ProjectionSize.X, 0);
	        GL.TexCoord2(diffX, 0); GL.Vertex2(Globals.RenderWindow.ProjectionSize.X, Globals.RenderWindow.ProjectionSize.Y);
	        GL.TexCoord2(0, 0); GL.Vertex2(0, Globals.RenderWindow.ProjectionSize.Y);
	      GL.End();
	      shLightshafts.Disable();   
	      GL_StateMachine.BlendingEnabled = false;   
	    }
	  }
		/// <summary>
		/// Converts the light-shaft source from world space to 0–1 texture space. The relative
		/// screen coordinates are Y-flipped, shifted by 1 and halved, so (0.5, 0.5) becomes (0.75,
		/// 0.25) and (-1, 1) becomes (0, 0).
		/// </summary>
		Vector2D CalculateLightShaftLightPos()
		{		
			var lightScreenspacePosition = Camera.WorldPointToRelativeScreenCoordinates(this.state.lightShaftPosition, this.state.cameraPosition, this.state.cameraOrientation.Z, this.state.cameraRatio);
  	  lightScreenspacePosition.Y = lightScreenspacePosition.Y * -1.0f;
      lightScreenspacePosition = lightScreenspacePosition + new Vector2D(1.0f, 1.0f);
      lightScreenspacePosition = lightScreenspacePosition * 0.5f;
			return lightScreenspacePosition;
		}
    /// <summary>
    /// Builds texShadows. First, each visible light's mask minus its shadows is added into RGB;
    /// then alpha is reset and filled with fog particles, fog illumination from lights, and fog
    /// particle systems. RGB therefore carries light color and alpha carries fog, and the fog
    /// overlay in RenderDeferred reads both.
    /// </summary>
    void BuildShadows()
    {
    	int j;
      ColorF clear = ColorF.Transparent;     

      this.texShadows.BeginRenderToTexture();
		  GL_StateMachine.ColorMask(true, true, true, true);
      GL.ClearColor(clear.R, clear.G, clear.B, clear.A);
      GL.Clear(ClearBufferMask.ColorBufferBit);    

      // Overall, let's just disable the depth test
	    GL_StateMachine.DepthTestEnabled = false; 
      GL.Hint(HintTarget.FogHint, HintMode.Fastest);
	    GL_StateMachine.BlendingEnabled = true;
      // DrawLightShadowed's ConstantAlpha blend factor multiplies by this constant alpha of 0, so
      // each light's final quad writes alpha 0 and the next light starts from cleared alpha.
      GL.BlendColor(0.0f, 0.0f, 0.0f, 0.0f);
      
      // Lightmap-draw shadows
			GL_StateMachine.Texture2DEnabled = true;        
			GL_StateMachine.BindTexture(this.texLightmasks.GLTextureHandle);
      // With no shadow vertices this frame, no light quads are drawn in this first pass.
      if(this.state.shadowVerticeCount != 0) {
        this.shadowVBO.Bind();
    		j = lightList.Count;      			
        for(int i = 0; i < j; i++) { 
          var l = this.lightList[i];
          if(l.shadowBuffer.isLightVisible) {
            this.DrawLightShadowed(l, false);                  
          }
        }
			}
		
			OpenGL_GraphicsCore.Current.VboHandler.SetClienstateForQuadVBO();
			
	    // Clearing with only alpha writable resets alpha to 0 and keeps the RGB light result.
	    GL_StateMachine.ColorMask(false, false, false, true);
      GL_StateMachine.SetBlend(BlendingFactorSrc.SrcAlpha, BlendingFactorDest.OneMinusSrcAlpha);
      GL.ClearColor(0.0f, 0.0f, 0.0f, 0.0f);
      GL.Clear(ClearBufferMask.ColorBufferBit);                    
      
      // Draw fogparticle buffer
      var renderBufferFogParticles = this.state.renderBuffersFogParticles;
      OpenGL_Texture customTexture = null;
      float bentA = 0.0f;
      j = renderBufferFogParticles.Count;	  
	    // The first fog buffer's texture is bound for all of them, and the color changes only when
	    // a buffer's alpha differs from the last one. Every entry must be a RenderBufferTextured,
	    // or the cast throws.
	    if(j > 0) {
	      var bt =(RenderBufferTextured)(renderBufferFogParticles[0]);
	      customTexture = (OpenGL_Texture)bt.Data.Texture;
	      GL_StateMachine.BindTexture(customTexture.GLTextureHandle);
	      bentA = bt.Data.BlendColor.A;
	      GL_StateMachine.SetColor4(1, 1, 1, bentA);
	    }
			for(int i = 0; i < j; i++) {			
        var bt =(RenderBufferTextured)(renderBufferFogParticles[i]);
        var m = bt.Data.BlendColor.A;
        GL.PushMatrix();
        if(m != bentA) { bentA = m; GL_StateMachine.SetColor4(1, 1, 1, bentA); }
        GL.Translate(bt.Data.Position.X, bt.Data.Position.Y, bt.Data.Position.Z);
        GL.Rotate(bt.Data.Angle, 0, 0, 1);
        GL.Scale(bt.Data.Scale.X * customTexture.Size.X, bt.Data.Scale.Y * customTexture.Size.Y, 1.0f);                  
        OpenGL_GraphicsCore.Current.VboHandler.RenderQuadVBO();										
        GL.PopMatrix();
      }                  

      // Lightmap-draw shadows with fog added to the equation
      j = lightList.Count;
      if(j > 0 && this.state.shadowVerticeCount != 0) {
        GL_StateMachine.Texture2DEnabled = true;
			  GL_StateMachine.BindTexture(this.texLightmasks.GLTextureHandle);
        this.shadowVBO.Bind();
        for(int i = 0; i < j; i++) {					
          Light light = this.lightList[i];                             
          // The second light pass writes only alpha, scaled by FogIlluminationIntensity, and only
          // for lights that are visible without fog.
          if(light.shadowBuffer.isLightVisible && light.isVisibleWithoutFog) {
            this.DrawLightShadowed(light, true);                     
          }
        }
      }
      
      // Add particle fog (NB. always max 1.0f fog amount!)            
      this.DrawParticleSystems(ParticleRenderMoment.Fog);

      this.texShadows.EndRenderToTexture();

			// Switch back to texScreen rendering
		  GL_StateMachine.ColorMask(true, true, true, true);
	    GL.Hint(HintTarget.FogHint, HintMode.Nicest);
    }
    /// <summary>
    /// Works within one light's range of the shadow VBO; the light quad is the 4 vertices right
    /// after the light's shadow vertices. Alpha first receives the mask, then shadow geometry
    /// zeroes alpha where it covers. Finally RGB adds the light color weighted by destination
    /// alpha, while alpha is multiplied by the constant 0. With drawOnlyAlpha, only the first step
    /// runs, scaled by fog intensity.
    /// </summary>
    void DrawLightShadowed(Light light, bool drawOnlyAlpha)
    {
      GL_StateMachine.ColorMask(false, false, false, true);        
      GL_StateMachine.SetBlend(BlendingFactorSrc.SrcAlpha, BlendingFactorDest.One);
      var realcolor = ColorF.White;
      if(drawOnlyAlpha) { realcolor.A = light.FogIlluminationIntensity; }
      GL_StateMachine.SetColor4(realcolor.R, realcolor.G, realcolor.B, realcolor.A);
      shadowVBO.Draw(light.shadowBufferIndex + light.shadowBufferVerticeCount, 4);

      if(!drawOnlyAlpha) {          
          if(light.CastsShadows) {
            // One/Zero blending with color 0 overwrites alpha with 0 inside the shadow geometry,
            // since only alpha is writable.
            GL_StateMachine.SetBlend(BlendingFactorSrc.One, BlendingFactorDest.Zero);          
      		  GL_StateMachine.SetColor4(0, 0, 0, 0);  
            shadowVBO.Draw(light.shadowBufferIndex, light.shadowBufferVerticeCount);
          }
            realcolor = light.ClampedRealColorMultipliedByFadeIntensity;
		        GL_StateMachine.ColorMask(true, true, true, true);                                    
            GL_StateMachine.SetColor4(realcolor.R, realcolor.G, realcolor.B, realcolor.A);
            // For RGB, source × destination alpha is added to what is there; for alpha, source ×
            // constant alpha (0) is written with a destination weight of 0.
            GL_StateMachine.SetBlendSeparate(BlendingFactorSrc.DstAlpha, BlendingFactorDest.One, BlendingFactorSrc.ConstantAlpha, BlendingFactorDest.Zero);
      shadowVBO.Draw(light.shadowBufferIndex + light.shadowBufferVerticeCount, 4);
      }               
    }    		
    /// <summary>
    /// Perspective projection from the state's near and far planes, or 65 and 12,800 when there is
    /// no camera or state. The frustum spans zNear on each side horizontally, and its vertical
    /// extent is zNear × Y / X of the viewport aspect with bottom and top swapped. Aspect (16, 9)
    /// with zNear 65 gives ±65 wide and 36.56 to -36.56 high.
    /// </summary>
    void SetProjection3D()
    {			
			float zNear, zFar;

      if(GraphicsManager.Camera != null && this.state != null) {
        zNear = this.state.cameraNearPlane;
        zFar = this.state.cameraFarPlane;
      } else {
        zNear = 65.0f;
        zFar = 12800.0f;
      }      
      var ps = Globals.RenderWindow.ViewportAspectratio; 
      var ___ratio = zNear / ps.X * ps.Y;
      var projectionMatrix = Matrix4.CreatePerspectiveOffCenter(-zNear, zNear, ___ratio, -___ratio, zNear, zFar);

      GL.MatrixMode(MatrixMode.Projection);
      GL.LoadMatrix(ref projectionMatrix);  
      GL.MatrixMode(MatrixMode.Modelview);
    }
    /// <summary>
    /// Orthographic HUD projection with its origin at the top left and Y pointing down, sized to
    /// the camera projection size. Each dimension is at least 1 so a zero size cannot give an empty
    /// volume, and the depth range is 0 to 12,800.
    /// </summary>
    void SetProjectionHud()
    {
      GL.MatrixMode(MatrixMode.Projection);
      GL.LoadIdentity();             
      GL.Ortho(0, Math.Max(1.0f, this.state.cameraProjectionSize.X), Math.Max(1.0f, this.state.cameraProjectionSize.Y), 0.0f, 0.0f, 12800.0f);
			GL.MatrixMode(MatrixMode.Modelview);
    }
    /// <summary>
    /// Runs each task's action, last added first. Tasks stay in the list until
    /// PerformPostRenderTasks.
    /// </summary>
    void ExecutePreRenderTasks()
    {
    	int j = this.preRenderTasks.Count - 1;
      for(int i = j; i > -1; i--) {
        var task = this.preRenderTasks[i];
        if(task.TaskAction != null) { task.TaskAction(); }        
      }
    }
		/// <summary>
		/// Records one capture request; calls made while a request is pending are ignored.
		/// </summary>
		public void CapturescreenNextFrame(string savePath, bool copyToClipBoard, Action<string> screencaptureCompleteCallback)
		{
			if(!this.shouldCaptureScreenOnNextFrame) {
				this.shouldCaptureScreenOnNextFrame = true;
				this.screencaptureSavePath = savePath;
				this.screencaptureCompleteCallback = screencaptureCompleteCallback;
				this.copyScreencaptureToClipboard = copyToClipBoard;
			}
		}
		/// <summary>
		/// A null task is logged as a warning and dropped.
		/// </summary>
		public void AddPreRenderTask(PreRenderTask task)
    {
      if(task == null) { Log.Write("AddPreRenderTask parameter can't be null.", DebugLevel.Warning); return; }
      this.preRenderTasks.Add(task);
    }
    /// <summary>
    /// Rebuilds every viewport-sized target, disposing the previous set first when one exists. For
    /// a 1280 × 720 viewport: screen 1280 × 720, distortion 160 × 90, blur mask and blur 640 × 360,
    /// bloom 320 × 180, and deferred diffuse 640 × 360 at Best DiffuseQuality or 320 × 180
    /// otherwise. Shadows are 1280 × 720 divided by ShadowQuality.
    /// </summary>
    private void ConstructTextures()
    {
    	if(this.hasTextures) {
    		if(PrivateConfig.ATIGLHackEnabled) {
	    		this.texDepthA.Dispose();
    		} else {
					// Without the ATI hack, the depth input is read again from the SDL window when
					// that is the window type in use.
					var sdlWindow = (Globals.RenderWindow as SDL2.SDL2_OpenGL_DisplayWindow);
					if(sdlWindow != null) { this.texDepth = sdlWindow.GetDepthBufferGLHandle(); }    			
				}

	    	this.texScreen.Dispose();
	    	this.texShadows.Dispose();
	    	this.texDistortion.Dispose();
	      this.texBlurMask.Dispose();
	      this.texBlur.Dispose();
	      this.texBloomExtractedBright.Dispose();
        this.texDeferredDiffuse.Dispose();
      }

      int w = (int)Globals.RenderWindow.ViewportSize.X;
      int h = (int)Globals.RenderWindow.ViewportSize.Y;

      Log.Write("Reconstructing renderer textures - " + ValueTypeStringConverter.ToStringInvariant(w) + " x " + ValueTypeStringConverter.ToStringInvariant(h));

      if(PrivateConfig.ATIGLHackEnabled) {
      	this.texDepthA = new OpenGL_TextureDepth(w, h, 0, 0);
      }
      this.texScreen = new OpenGL_Texture(w, h, 0, 0);
      this.texShadows = new OpenGL_Texture(w / (int)ProfileManager.CurrentProfile.ShadowQuality, h / (int)ProfileManager.CurrentProfile.ShadowQuality, 0, 0);      
      this.texDistortion = new OpenGL_Texture(w / 8, h / 8, 0, 0);
      this.texBlurMask = new OpenGL_Texture(w / 2, h / 2, 0, 0);
      this.texBlur = new OpenGL_Texture(w / 2, h / 2, 0, 0);      
      this.texBloomExtractedBright = new OpenGL_Texture(w / 4, h / 4, 0, 0);
      if(ProfileManager.CurrentProfile.DiffuseQuality == GfxQuality.Best) {
				int div = 2;      
      	this.texDeferredDiffuse = new OpenGL_Texture(w / div, h / div, 0, 0);
      } else {
				int div = 4;
      	this.texDeferredDiffuse = new OpenGL_Texture(w / div, h / div, 0, 0);
			}
			
			this.ConstructLightShaftTexture();

			// Regenerate PBO
			if(this.screencapturePBO != 0) {
				this.pendingScreencaptureDownload = false;
				this.framesSinceLastScreenShotcapture = 0;
				GL.DeleteBuffers(1, ref this.screencapturePBO);
				this.screencapturePBO = 0;
			}
			GL.GenBuffers(1, out this.screencapturePBO);	
			GL.BindBuffer(BufferTarget.PixelPackBuffer, this.screencapturePBO);
			// Only the array's length sets the size, e.g. 1280 × 720 gives 3,686,400 bytes.
			var databuffer = new byte[(int)Globals.RenderWindow.ViewportSize.X * (int)Globals.RenderWindow.ViewportSize.Y * 4];
			GL.BufferData(BufferTarget.PixelPackBuffer, (IntPtr)(databuffer.Length), databuffer, BufferUsageHint.StreamRead); // NB Length is not the same as viewport dimensions because red, green, blue, alpha 4 * 8 bits
			GL.BindBuffer(BufferTarget.PixelPackBuffer, 0);
			
      this.hasTextures = true;                            
    }    
    /// <summary>
    /// Sized from the viewport at the time of the call; Init calls it once.
    /// </summary>
    private void ConstructScreencaptureTemporaryBuffer()
    {
			var w = (int)Globals.RenderWindow.ViewportSize.X;
      var h = (int)Globals.RenderWindow.ViewportSize.Y;
			this.screencaptureTemporaryBuffer = new byte[w * h * 4];
    }    
    /// <summary>
    /// Replaces texLightshafts at half viewport size for Best DiffuseQuality, else quarter size,
    /// using the current wrap mode, and clears the change flag.
    /// </summary>
    private void ConstructLightShaftTexture()
    {
    	// Free up texture
    	if(texLightshafts != null) {
    		texLightshafts.Dispose();
    		texLightshafts = null;
    	}
    		
      int w = (int)Globals.RenderWindow.ViewportSize.X;
      int h = (int)Globals.RenderWindow.ViewportSize.Y;
      // The cast converts by underlying value, so each TextureWrappingMode value must equal the
      // matching TextureWrapMode value.
      TextureWrapMode mode = (TextureWrapMode)this.lightShaftTextureWarppingMode;
      
      if(ProfileManager.CurrentProfile.DiffuseQuality == GfxQuality.Best) {
				int div = 2;      
	      this.texLightshafts = new OpenGL_Texture(w / div, h / div, 0, 0, mode);
      } else {
				int div = 4;
	      this.texLightshafts = new OpenGL_Texture(w / div, h / div, 0, 0, mode);
			}

			this.lightShaftTextureWrappingModeChanged = false;
		}
		/// <summary>
		/// Only an actual change sets the flag, so repeated calls with the same mode trigger no
		/// rebuild.
		/// </summary>
		public void SetLightShaftTextureWrappingMode(TextureWrappingMode mode)
		{
			if(this.lightShaftTextureWarppingMode != mode) {
				this.lightShaftTextureWarppingMode = mode;
				this.lightShaftTextureWrappingModeChanged = true;
			}
		}
    /// <summary>
    /// Runs the completion actions last added first, then clears the task list and calls
    /// Synchronize on it. Call it after the frame has been drawn.
    /// </summary>
    internal void PerformPostRenderTasks() {
    	int j = this.preRenderTasks.Count - 1;
      for(int i = j; i > - 1; i--) {      	
        var task = this.preRenderTasks[i];        
        if(task.TaskCompletedAction != null) { task.TaskCompletedAction(); }
      }
      this.preRenderTasks.ClearNow();
      this.preRenderTasks.Synchronize();
    }
	}
}
