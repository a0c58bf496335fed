/*
 * Holds one frame's renderer snapshot. That covers camera, sun, sky, color levels, post-effect and
 * light-shaft settings, plus lists of render buffers grouped by pass, lights, particle systems and
 * occlusion queries. SetRendererState first picks the light-shaft buffer nearest the stored camera
 * position and moves the renderer's light-shaft source toward it. Unless setLightShaftPosNow is
 * set, it then copies current values from the camera and renderer into the fields.
 * ClearRenderBuffers empties the render-buffer lists, the light list and the particle-system list,
 * returning lights to the pool first. GetPooledLight hands out those pooled lights.
 */
using System;
using System.Collections.Generic;
using AdvanceMath;
using C5;
using System.Linq;

namespace TE
{
    public class RendererState
    {
        /// <summary>
        /// These camera defaults apply only until the first full SetRendererState call overwrites
        /// them.
        /// </summary>
        internal float cameraNearPlane = 65;
        internal float cameraFarPlane = 12800;
        internal float cameraFov = 90;

        internal Vector3D cameraPosition;
        internal Vector3D cameraOrientation;
        internal float cameraRatio;
        internal Vector2D cameraProjectionSize;

        internal Vector3D sunPosition;
        internal float sunRadius;
        internal ColorF sunColor;

        internal ITexture texSkyBox;
        internal float skyAngle;

        internal float inBlackRed;
        internal float inWhiteRed;
        internal float inBlackGreen;
        internal float inWhiteGreen;
        internal float inBlackBlue;
        internal float inWhiteBlue;
        internal float saturation;

        internal float postFxBloomThreshold;

        internal float postFxBlurDOF;

        internal float postFxBlurFocalPlaneZ;

        public float postFxExtraBlurriness;

        public float postFxBlurSpread;

        public float postFxBlurInfinity;

        public float lightShaftDecay;

        public float lightShaftDensity;

        public float lightShaftExposure;

        public bool lightShaftsEnabled;

        public Vector3D lightShaftPosition;

        public LightshaftType lightShaftType;

        internal float fadeToBlackValue;

        internal bool blackOutEnabled = false;
        internal float noiseTime;
        internal float noiseAmount;
        internal float glitchAmount;

        internal bool needsLightRendering;

        internal List<IRenderBuffer> renderBuffersBeforePostFx = new List<IRenderBuffer>();
        /// <summary>
        /// These two passes are kept in the order their sorter comparers define. The plain lists
        /// keep insertion order.
        /// </summary>
        internal SortedArray<RenderBufferNormalmapped> renderBuffersBeforePostFxNormalMapped = new SortedArray<RenderBufferNormalmapped>(new RenderBufferNormalmappedDrawSorter());
        internal SortedArray<RenderBufferTextured> renderBuffersBeforePostFxTextured = new SortedArray<RenderBufferTextured>(new RenderBufferTexturedDrawSorter());
        internal List<IRenderBuffer> renderBuffersBeforePostFxShapes = new List<IRenderBuffer>();
        internal List<RenderBufferEntitywrapper> renderBuffersBeforePostFxEntities = new List<RenderBufferEntitywrapper>();
        internal List<IRenderBuffer> renderBuffersFogParticles = new List<IRenderBuffer>();

        internal List<IRenderBuffer> renderBuffersAfterPostFx = new List<IRenderBuffer>();

        internal List<IRenderBuffer> renderBuffersHudBeforePostFx = new List<IRenderBuffer>();

        internal List<IRenderBuffer> renderBuffersHudAfterPostFx = new List<IRenderBuffer>();
        internal List<RenderBufferTextured> renderBuffersAfterHudTextured = new List<RenderBufferTextured>();
        internal List<IRenderBuffer> renderBuffersAfterHudHud = new List<IRenderBuffer>();

        internal List<RenderBufferTextured> renderBuffersLightshafts = new List<RenderBufferTextured>();
        internal List<Light> lightBuffer = new List<Light>();
        internal int shadowVerticeCount;
        internal int dynamicGeometryVerticeCount;
        /// <summary>
        /// Fixed arrays of 65535 vertices each, allocated once with the state.
        /// </summary>
        internal VertexPositionTexcoordNormalScale[] shadowVertices = new VertexPositionTexcoordNormalScale[65535];
        internal VertexPositionTexcoordNormalScale[] dynamicGeometryVertices = new VertexPositionTexcoordNormalScale[65535];


        internal List<ParticleSystem> particleSystems = new List<ParticleSystem>();


        internal List<OcclusionQuery> occlusionQueries = new List<OcclusionQuery>();

        internal bool renderingLoadingBar = true;

        /// <summary>
        /// The pool is created with 250, a predicate that reads each light's CantBeGivenFromPool
        /// flag, and the label Lights.
        /// </summary>
        private Pool<Light> lightInstancePool = new Pool<Light>(250, (light) => {return light.CantBeGivenFromPool;}, "Lights");



        internal Light GetPooledLight()
        {
            Light light = this.lightInstancePool.New();
            return light;
        }



        internal void ClearRenderBuffers()
        {
            this.renderBuffersBeforePostFx.Clear();
            this.renderBuffersBeforePostFxNormalMapped.Clear();
            this.renderBuffersBeforePostFxTextured.Clear();
            this.renderBuffersBeforePostFxShapes.Clear();
            this.renderBuffersBeforePostFxEntities.Clear();
            this.renderBuffersFogParticles.Clear();

            this.renderBuffersAfterPostFx.Clear();

            this.renderBuffersHudBeforePostFx.Clear();
            this.renderBuffersHudAfterPostFx.Clear();
            this.renderBuffersAfterHudTextured.Clear();
            this.renderBuffersAfterHudHud.Clear();
            this.renderBuffersLightshafts.Clear();

            // Each light is released back to the pool before the list is cleared. Clearing first
            // would drop the references needed to release them.
            int count = this.lightBuffer.Count;
            for (int i = 0; i < count; i++)
            {
                this.lightBuffer[i].ReleasePoolInstance();
            }

            this.lightBuffer.Clear();
                                    
            this.particleSystems.Clear();

            // Pool cleanup runs after every light of this frame has been released.
            lightInstancePool.CleanUp();
        }


        internal void SetRendererState(float realDeltaTime, float realDeltaTimeAccumulator, bool setLightShaftPosNow)
        {
            // Starting at float.MaxValue means any buffer is closer, so the first buffer is always
            // taken.
            float shortestDistToCamera = float.MaxValue;
            RenderBufferTextured? selectedLightShaft = null;

            int count = this.renderBuffersLightshafts.Count;
            for (int i = 0; i < count; i++)
            {
                RenderBufferTextured lightShaftBuffer = this.renderBuffersLightshafts[i];
                // cameraPosition still holds the previous snapshot at this point, because the
                // camera fields are refreshed further down.
                var diff = lightShaftBuffer.Data.Position - this.cameraPosition;
                float dist = diff.Magnitude;

                // The strict comparison means that among equally distant buffers, the first one
                // wins.
                if (dist < shortestDistToCamera)
                {
                    selectedLightShaft = lightShaftBuffer;
                    shortestDistToCamera = dist;
                }
            }


            // With no light-shaft buffers, the renderer's source position is left unchanged.
            if (selectedLightShaft.HasValue)
            {
                Vector3D shaftPos = selectedLightShaft.Value.Data.Position;
                if (setLightShaftPosNow)
                {
                    // Snapping jumps straight to the target with no interpolation.
                    GraphicsManager.Renderer.PostFxLightShaftSourcePosition = shaftPos;
                }
                else
                {
                    var diff = GraphicsManager.Renderer.PostFxLightShaftSourcePosition - shaftPos;
                    float dist = diff.Magnitude;

                    // The rate grows with the gap to the target. By min–max normalization over
                    // 0..2500, a gap of 1250 gives 0.5 × 500 = 250, so far jumps close faster and
                    // near ones ease in.
                    GraphicsManager.Renderer.PostFxLightShaftSourcePosition = Matf.InterpolateTowardsValue(GraphicsManager.Renderer.PostFxLightShaftSourcePosition, shaftPos, realDeltaTime, Matf.MinMaxNormalize(dist, 0, 2500) * 500);
                }
            }


            // A snapping call updates only the shaft source and leaves every snapshot field as it
            // was.
            if (setLightShaftPosNow)
            {
                return;
            }

            this.cameraOrientation = GraphicsManager.Camera.Angle;
            this.cameraPosition = GraphicsManager.Camera.Position;
            this.cameraNearPlane = GraphicsManager.Camera.NearPlaneZ;
            this.cameraFarPlane = GraphicsManager.Camera.FarPlaneZ;
            this.cameraFov = GraphicsManager.Camera.Fov;

            this.cameraProjectionSize = Globals.RenderWindow.ProjectionSize;
            this.cameraRatio = GraphicsManager.Camera.Ratio;

            this.sunPosition = GraphicsManager.Renderer.SunPosition;
            this.sunRadius = GraphicsManager.Renderer.SunRadius;
            this.sunColor = GraphicsManager.Renderer.SunColor;

            this.texSkyBox = GraphicsManager.Renderer.SkyBoxTexture;
            this.skyAngle = GraphicsManager.Renderer.SkyAngle;

            this.inBlackRed = GraphicsManager.Renderer.PostFxInBlackRed;
            this.inBlackGreen = GraphicsManager.Renderer.PostFxInBlackGreen;
            this.inBlackBlue = GraphicsManager.Renderer.PostFxInBlackBlue;
            this.inWhiteRed = GraphicsManager.Renderer.PostFxInWhiteRed;
            this.inWhiteGreen = GraphicsManager.Renderer.PostFxInWhiteGreen;
            this.inWhiteBlue = GraphicsManager.Renderer.PostFxInWhiteBlue;

            this.postFxBloomThreshold = GraphicsManager.Renderer.PostFxBloomThreshold;

            // The depth of field is floored at 0.001, so a zero or negative setting is stored as
            // 0.001 and this field is never zero.
            this.postFxBlurDOF = Math.Max(0.001f, GraphicsManager.Renderer.PostFxBlurDepthOfField);
            this.postFxBlurFocalPlaneZ = GraphicsManager.Renderer.PostFxBlurFocalPlaneZ;
            this.postFxBlurSpread = GraphicsManager.Renderer.PostFxBlurSpread;
            this.postFxBlurInfinity = GraphicsManager.Renderer.PostFxBlurInfinity;
            this.postFxExtraBlurriness = GraphicsManager.Renderer.PostFxBlurExtraBlurriness;

            this.lightShaftDecay = GraphicsManager.Renderer.PostFxLightshaftDecay;
            this.lightShaftDensity = GraphicsManager.Renderer.PostFxLightshaftDensity;
            this.lightShaftExposure = GraphicsManager.Renderer.PostFxLightshaftExposure;
            this.lightShaftsEnabled = GraphicsManager.Renderer.PostFxLightshaftsEnabled;
            this.lightShaftType = GraphicsManager.Renderer.PostFxLightshaftType;
            // This is read after the interpolation above, so it includes this frame's move.
            this.lightShaftPosition = GraphicsManager.Renderer.PostFxLightShaftSourcePosition;

            this.saturation = GraphicsManager.Renderer.PostFxSaturation;

            this.fadeToBlackValue = GraphicsManager.Renderer.FadeToBlackValue;
            this.blackOutEnabled = GraphicsManager.Renderer.BlackOutEnabled;

            // Noise time advances 10 per accumulated second, starting at 10. For example, an
            // accumulator of 2.5 gives 35.
            this.noiseTime = 10 + realDeltaTimeAccumulator * 10;
            this.glitchAmount = GraphicsManager.Renderer.PostFxGlitchAmount;
            this.noiseAmount = GraphicsManager.Renderer.PostFxNoiseAmount;

            // Lights are rendered only when not in a menu.
            this.needsLightRendering = !Globals.inMenu;

            // The loading bar is drawn while assets are loading.
            renderingLoadingBar = GameStateController.isLoadingAssets;
        }
    }
}
