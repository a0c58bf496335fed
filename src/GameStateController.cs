using System;
using System.Collections.Generic;
using AdvanceMath;
using C5;

namespace TE
{
    /// <summary>
    /// Drives each frame. The update thread (UpdateManager) calls OnUpdateFrame: it times the
    /// frame, runs the current scene (culling, delays, tweens, then every entity of the update
    /// list), its particle systems, sound and music, and fills ThreadManager's updated
    /// RendererState from the draw and light lists. The render thread (the window) calls
    /// OnRenderFrame: it draws the loading bar while assets load, else initialises the renderer
    /// once and draws ThreadManager's rendered state.
    /// </summary>
    public static class GameStateController
    {
        /// <summary>
        /// The longest step the scene takes in one frame, so that a stall (loading, a hitch) does
        /// not throw entities and timers far ahead. The precise times are not limited.
        /// </summary>
        const float MAX_FRAME_DELTATIME = 0.1f;

        static bool rendererInitialized;
        static volatile bool stopCurrentFrameUpdate;
        static float realDeltaTimeAccumulator;
        static readonly List<Entity> shadowCasters = new List<Entity>();
        static bool startLevelPending;
        static ITerminal startTerminal;

        /// <summary>
        /// Game time runs at this multiple of real time (slow motion below 1).
        /// </summary>
        public static float GameSpeed = 1f;

        /// <summary>
        /// True while the start sequence loads assets: the scene is not run and the renderer
        /// draws LoadbarState instead of the scene.
        /// </summary>
        public static bool isLoadingAssets;

        /// <summary>
        /// What the loading bar shows; the start sequence fills it.
        /// </summary>
        public static RendererLoadbarState LoadbarState = new RendererLoadbarState();

        /// <summary>
        /// The number of the update frame being run, counting from 1.
        /// </summary>
        public static int CurrentFrame { get; private set; }

        /// <summary>
        /// The real time of the last frame, in seconds.
        /// </summary>
        public static float PreciseRealDeltaTime { get; private set; }

        /// <summary>
        /// Begins the start sequence: the render thread loads the assets behind the loading bar,
        /// then the update thread loads the start level. The terminal, if any, goes to the scripts.
        /// </summary>
        public static void BeginStartSequence(ITerminal terminal)
        {
            startTerminal = terminal;
            startLevelPending = true;
            isLoadingAssets = true;
        }

        /// <summary>
        /// Ends the running update frame's pass over the scene, as when its scene is removed.
        /// </summary>
        public static void StopCurrentFrameUpdate()
        {
            stopCurrentFrameUpdate = true;
        }

        public static void OnUpdateFrame()
        {
            stopCurrentFrameUpdate = false;
            CurrentFrame++;

            PreciseRealDeltaTime = UpdateManager.DeltaTime;
            float realDeltaTime = Math.Min(PreciseRealDeltaTime, MAX_FRAME_DELTATIME);
            float preciseDeltaTime = PreciseRealDeltaTime * GameSpeed;
            float deltaTime = realDeltaTime * GameSpeed;
            realDeltaTimeAccumulator += realDeltaTime;

            RendererState state = ThreadManager.CurrentUpdatedState;
            state.ClearRenderBuffers();

            // The start sequence: the assets load in OnRenderFrame, then the start level loads here.
            if (startLevelPending && !isLoadingAssets)
            {
                startLevelPending = false;
                LoadStartLevel();
            }

            Scene scene = SceneManager.CurrentScene;
            if (scene != null && !isLoadingAssets)
            {
                SceneManager.Update(realDeltaTime, PreciseRealDeltaTime, deltaTime, preciseDeltaTime);

                SortedArray<Entity> updateList = scene.GetUpdateList();
                for (int i = 0; i < updateList.Count && !stopCurrentFrameUpdate; i++)
                {
                    updateList[i].Update(deltaTime, realDeltaTime);
                }

                if (!stopCurrentFrameUpdate)
                {
                    scene.ParticleSystemManager.Update(deltaTime, state);
                    FillRenderBuffers(scene, state);
                    FillLights(scene, state);

                    if (scene.ShadowLayerColorsCanBeAskedNotifier != null)
                    {
                        scene.ShadowLayerColorsCanBeAskedNotifier(deltaTime, realDeltaTime);
                    }
                }
            }

            TextureStreamManager.Instance.Update(deltaTime);
            SoundManager.Core.Update(deltaTime, realDeltaTime);
            MusicManager.Update(realDeltaTime);

            state.SetRendererState(realDeltaTime, realDeltaTimeAccumulator, false);

            // The level header's final post effects, which the scripts change, act on the frame.
            GameControllerBase header = ScriptFunctions.GameController;
            if (header != null)
            {
                state.saturation *= header.PostFxSaturationFinalMultiplier;
                state.noiseAmount = Matf.LinearInterpolate(state.noiseAmount, 1f, header.PostFxNoiseFinalBlendAmount);
                state.glitchAmount += header.PostFxGlitchAmount.Value * header.PostFxGlitchAmountFinalMultiplier;
            }
        }

        public static void OnRenderFrame()
        {
            RendererState state = ThreadManager.CurrentRenderedState;
            if (state.renderingLoadingBar)
            {
                // The start sequence loads the assets from here, one step per frame.
                if (isLoadingAssets)
                {
                    LoadAssetsStep();
                }
                if (LoadbarState.progressBar.Texture != null && LoadbarState.progressBarBg.Texture != null)
                {
                    GraphicsManager.Renderer.RenderLoadProgressBar(LoadbarState);
                }
                return;
            }

            if (!rendererInitialized)
            {
                GraphicsManager.Renderer.Init();
                rendererInitialized = true;
            }
            GraphicsManager.Renderer.Render(state);
        }

        /// <summary>
        /// One step of the asset loading, with the loading bar (Data/Textures/Loadbar) filled to
        /// the progress; at the end the scene may start.
        /// </summary>
        static void LoadAssetsStep()
        {
            if (LoadbarState.progressBar.Texture == null)
            {
                LoadbarState.cameraPosition = new Vector3D(0, 0, -640);
                LoadbarState.bgColor = ColorF.Black;
                LoadbarState.progressBarBg = LoadLoadbarTexture("loadbarbg");
                LoadbarState.progressBar = LoadLoadbarTexture("loadbar");
            }

            float progress = Globals.LoadAssets();
            LoadbarState.progressBar.Scale.X = Math.Min(progress, 1f);
            if (progress > 1f)
            {
                // The menu widgets' style takes the loaded font, textures and sounds.
                GuiManager.Init();
                GuiManager.AreWidgetsEnabled = true;
                isLoadingAssets = false;
            }
        }

        /// <summary>
        /// A loading bar texture, placed centred on the screen; it grows to the right from its
        /// left edge as its X scale does.
        /// </summary>
        static TextureRenderData LoadLoadbarTexture(string name)
        {
            string file = FileHandling.PathTextures + "Loadbar" + FileHandling.DirectorySeparator + name + ".png";
            TextureSettings settings = new TextureSettings(TextureSettings.FindSettingFile(file));
            TextureRenderData data = TextureRenderData.Create(GraphicsManager.Core.LoadTexture(file, ref settings));
            data.Position = new Vector3D(-data.Texture.Size.X * 0.5f, -data.Texture.Size.Y * 0.5f, 0);
            return data;
        }

        /// <summary>
        /// Loads the start level, the one World.ini names in the levels folder: the world map
        /// first, then the level into a new scene and physics world (its gravity the header's)
        /// whose header is a Globals.gameControllerType (else a GameControllerBase). Its entities
        /// get Init and PostInit, the header's sun and post effects go to the renderer, and the level starts.
        /// </summary>
        internal static void LoadStartLevel()
        {
            SerializationManager.InitEntities();
            WorldManager.Init();

            string levelName = WorldManager.worldLevelKey;
            Scene scene = new Scene(new CullingSystemBruteForce(), levelName);
            SceneManager.AddScene(scene);
            SceneManager.CurrentScene = scene;

            PhysicsManager.Core.CurrentWorld = PhysicsManager.Core.CreateWorld(new Vector2D());
            GameControllerBase header = Globals.gameControllerType != null ? (GameControllerBase)Activator.CreateInstance(Globals.gameControllerType) : new GameControllerBase();
            LevelFile.LoadFromFile(FileHandling.PathSpLevels + levelName + FileHandling.FileExtensionLevel, header);

            // With texture streaming on, the level's textures are loaded and the ones no longer needed freed.
            TextureStreamManager.Instance.ResetTextureRefCounts();
            if (header.NeededTextureKeys != null)
            {
                TextureStreamManager.Instance.LoadTextures(header.NeededTextureKeys.Items, true);
            }
            TextureStreamManager.Instance.FreeUnUsedStreamedTextures();
            PhysicsManager.Core.Gravity = header.StartGravity;
            ApplyHeaderToRenderer(header);

            ScriptFunctions.GameController = header;
            if (startTerminal != null)
            {
                ScriptFunctions.SetTerminal(startTerminal);
            }

            List<Entity> entities = new List<Entity>(scene.GetEntityList());
            foreach (Entity entity in entities)
            {
                // A normal-mapped prop copies its place into its draw data, and a polygon entity moves its
                // polygon into the world, in EditorUpdate, which the editor runs.
                IPolygonEntity polygonEntity = entity as IPolygonEntity;
                if (polygonEntity != null)
                {
                    polygonEntity.UpdatePoly();
                }
                if (entity is NormalMappedProp || polygonEntity != null)
                {
                    entity.EditorUpdate(0, 0);
                }
                IInitializable initializable = entity as IInitializable;
                if (initializable != null)
                {
                    initializable.Init(header);
                }
            }
            foreach (Entity entity in entities)
            {
                IPostInitializable postInitializable = entity as IPostInitializable;
                if (postInitializable != null)
                {
                    postInitializable.PostInit(header);
                }
            }

            WorldManager.OnLevelStart();
            header.OnLevelStart();
            Log.Write("Start level " + levelName + " started.");
        }

        /// <summary>
        /// The level header's sun and post effects become the renderer's.
        /// </summary>
        static void ApplyHeaderToRenderer(GameControllerBase header)
        {
            OpenGL_Renderer renderer = GraphicsManager.Renderer;
            renderer.SunPosition = header.StartSunPosition;
            renderer.SunRadius = header.StartSunRadius;
            renderer.SunColor = header.StartSunColor;
            renderer.PostFxSaturation = header.StartPostFxSaturation;
            renderer.PostFxInBlackRed = header.StartPostFxRedIB;
            renderer.PostFxInWhiteRed = header.StartPostFxRedIW;
            renderer.PostFxInBlackGreen = header.StartPostFxGreenIB;
            renderer.PostFxInWhiteGreen = header.StartPostFxGreenIW;
            renderer.PostFxInBlackBlue = header.StartPostFxBlueIB;
            renderer.PostFxInWhiteBlue = header.StartPostFxBlueIW;
            renderer.PostFxBlurFocalPlaneZ = header.StartPostFxBlurFocalPoint;
            renderer.PostFxBlurDepthOfField = header.StartPostFxBlurDOF;
            renderer.PostFxBlurSpread = header.StartPostFxBlurSpread;
            renderer.PostFxBlurInfinity = header.StartPostFxBlurInfinity;
            renderer.PostFxBloomThreshold = header.StartPostFxBloomThreshold;
            renderer.PostFxLightshaftType = header.StartPostFXLightshaftType;
            renderer.PostFxLightshaftsEnabled = header.StartPostFxLightshaftsEnabled;
            renderer.PostFxLightshaftExposure = header.StartPostFxLightshaftExposure;
            renderer.PostFxLightshaftDecay = header.StartPostFxLightshaftDecay;
            renderer.PostFxLightshaftDensity = header.StartPostFxLightshaftDensity;
            renderer.SetLightShaftTextureWrappingMode(header.StartPostFxLightshaftTextureWrappingMode);
        }

        /// <summary>
        /// Hands the draw list's sprites, normal-mapped quads and models, shape buffers and
        /// self-drawing entities to the renderer's lists for their render moments.
        /// </summary>
        static void FillRenderBuffers(Scene scene, RendererState state)
        {
            SortedArray<Entity> drawList = scene.GetDrawList();

            // Normal-mapped quads become vertices of the dynamic geometry buffer, one range per texture.
            GeometryBatchGenerator.GenerateLevelStaticMesh(drawList, ref state.renderBuffersBeforePostFxNormalMapped, ref state.renderBuffersBeforePostFxTextured, ref state.dynamicGeometryVertices, out state.dynamicGeometryVerticeCount);

            int count = drawList.Count;
            for (int i = 0; i < count; i++)
            {
                Entity entity = drawList[i];

                List<ShaderTextureRenderData> normalmapped = entity.NormalmappedDrawList;
                for (int j = 0; j < normalmapped.Count; j++)
                {
                    if (normalmapped[j].model != null)
                    {
                        state.renderBuffersBeforePostFxNormalMapped.Add(RenderBufferNormalmapped.FromShaderTextureObj(normalmapped[j]));
                    }
                }

                ListPublicArray<TextureRenderData> textured = entity.TexturedDrawList;
                for (int j = 0; j < textured.Count; j++)
                {
                    TextureRenderData data = textured.Items[j];
                    if (data.Texture == null)
                    {
                        continue;
                    }

                    RenderBufferTextured buffer = new RenderBufferTextured(data);
                    if (entity is FogParticle)
                    {
                        state.renderBuffersFogParticles.Add(buffer);
                        continue;
                    }
                    if (entity.isLightShaftSource)
                    {
                        state.renderBuffersLightshafts.Add(buffer);
                    }

                    switch (data.RenderMoment)
                    {
                        case RenderMoment.BeforePostfx:
                        case RenderMoment.BeforePostfxForwardRendering:
                        case RenderMoment.BeforeAndAfterPostfxForwardRendering:
                            state.renderBuffersBeforePostFxTextured.Add(buffer);
                            break;
                        case RenderMoment.AfterHud:
                            state.renderBuffersAfterHudTextured.Add(buffer);
                            break;
                        default:
                            AddForwardBuffer(state, data.RenderMoment, buffer);
                            break;
                    }
                }

                List<IShapeBuffer> shapes = entity.ForwardDrawBufferList;
                for (int j = 0; j < shapes.Count; j++)
                {
                    AddForwardBuffer(state, entity.RenderMoment, new RenderBufferEntitywrapper(entity, shapes[j]));
                }

                // Entities of the forward and HUD moments draw themselves on the render thread.
                switch (entity.RenderMoment)
                {
                    case RenderMoment.BeforePostfx:
                    case RenderMoment.AfterHud:
                        break;
                    case RenderMoment.BeforePostfxForwardRendering:
                        state.renderBuffersBeforePostFxEntities.Add(new RenderBufferEntitywrapper(entity));
                        break;
                    case RenderMoment.BeforeAndAfterPostfxForwardRendering:
                        state.renderBuffersBeforePostFxEntities.Add(new RenderBufferEntitywrapper(entity));
                        state.renderBuffersAfterPostFx.Add(new RenderBufferEntitywrapper(entity));
                        break;
                    default:
                        AddForwardBuffer(state, entity.RenderMoment, new RenderBufferEntitywrapper(entity));
                        break;
                }
            }
        }

        static void AddForwardBuffer(RendererState state, RenderMoment moment, IRenderBuffer buffer)
        {
            switch (moment)
            {
                case RenderMoment.AfterPostfxForwardRendering:
                    state.renderBuffersAfterPostFx.Add(buffer);
                    break;
                case RenderMoment.HudBeforePostfx:
                    state.renderBuffersHudBeforePostFx.Add(buffer);
                    break;
                case RenderMoment.HudAfterPostfx:
                    state.renderBuffersHudAfterPostFx.Add(buffer);
                    break;
                case RenderMoment.AfterHudHudForwardRendering:
                    state.renderBuffersAfterHudHud.Add(buffer);
                    break;
                default:
                    state.renderBuffersBeforePostFxShapes.Add(buffer);
                    break;
            }
        }

        /// <summary>
        /// Gives the renderer a copy of each visible light, with its shadow geometry: for every
        /// light, the shadow quads cast by the update list's shadow casters, then the four vertices
        /// of the light's own quad, in the shadow vertex buffer.
        /// </summary>
        static void FillLights(Scene scene, RendererState state)
        {
            shadowCasters.Clear();
            SortedArray<Entity> updateList = scene.GetUpdateList();
            for (int i = 0; i < updateList.Count; i++)
            {
                if (updateList[i].IsShadowCaster)
                {
                    shadowCasters.Add(updateList[i]);
                }
            }

            VertexPositionTexcoordNormalScale[] vertices = state.shadowVertices;
            int vertexIndex = 0;
            SortedArray<Light> lights = scene.GetLightList();
            for (int i = 0; i < lights.Count; i++)
            {
                Light light = lights[i];
                light.shadowBuffer.Update(light, shadowCasters);

                List<Vector2D> shadowPolys = light.shadowBuffer.shadowPolys;
                int shadowVertexCount = shadowPolys.Count;
                if (vertexIndex + shadowVertexCount + 4 > vertices.Length)
                {
                    break;
                }

                for (int k = 0; k < shadowVertexCount; k++)
                {
                    float z = light.shadowBuffer.zDepths[k / 4];
                    vertices[vertexIndex + k] = new VertexPositionTexcoordNormalScale(shadowPolys[k].ToVector3D(z), Vector3D.Zero, Vector3D.Zero);
                }
                Array.Copy(light.shadowBuffer.lightVertices, 0, vertices, vertexIndex + shadowVertexCount, 4);

                Light copy = state.GetPooledLight();
                light.CopyPropertiesToInstanceAndRegisterItFromPool(copy);
                copy.SetShadowBufferRange(vertexIndex, shadowVertexCount);
                state.lightBuffer.Add(copy);

                vertexIndex += shadowVertexCount + 4;
            }
            state.shadowVerticeCount = vertexIndex;
        }
    }
}
