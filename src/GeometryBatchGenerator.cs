/*
 * Merges a level's static sprites into a few large quad meshes, four vertices per sprite, so that
 * consecutive sprites sharing a texture or atlas and render settings go into one batch. Both
 * non-private entry points funnel into the private worker. The public one builds IModelRenderBatch
 * objects and also reports the entities used and the texture names needed. The internal one only
 * writes normal-mapped vertices into a caller's array and records their ranges. The worker gathers
 * draw data into two static lists, sorts them with the comparers below, then walks each list,
 * opening a new batch whenever texture or settings change. Calls must not overlap, since the lists
 * and the scratch rectangle are shared statics.
 */
using System;
using System.Collections.Generic;

using AdvanceMath;

using OpenTK.Graphics.OpenGL;
using OpenTK;

namespace TE
{
    public static class GeometryBatchGenerator
    {
        /// <summary>
        /// Full-mode entry: it passes null buffers and generateMinimalInfo false, so the worker
        /// creates render batches, updates entities, times the run and never touches the ref
        /// buffers.
        /// </summary>
        public static List<IModelRenderBatch> GenerateLevelStaticMesh(IEnumerable<Entity> levelEntities, out List<Entity> entitiesThatWereAddedToTheMesh, out HashSet<string> neededTextures)
        {
            List<IModelRenderBatch> generatedBatches;
            C5.SortedArray<RenderBufferTextured> generatedRenderBuffersTextured = null;
            C5.SortedArray<RenderBufferNormalmapped> generatedRenderBuffersNormalmapped = null;
            VertexPositionTexcoordNormalScale[] generatedVertices = null;
            
            int generatedVerticeCount;

            GenerateLevelStaticMesh(levelEntities, out generatedBatches, out entitiesThatWereAddedToTheMesh, out neededTextures, ref generatedRenderBuffersNormalmapped, ref generatedRenderBuffersTextured, ref generatedVertices, out generatedVerticeCount, false);
            return generatedBatches;
        }

        /// <summary>
        /// Minimal-mode entry: generatedVertices must already hold room for four vertices per
        /// collected normal-mapped item, and generatedNormalmapped must be non-null, because the
        /// worker indexes and adds to them directly. Vertices are written from index 0, ranges are
        /// appended, and textured sprites produce no output here.
        /// </summary>
        internal static void GenerateLevelStaticMesh(IEnumerable<Entity> levelEntities, ref C5.SortedArray<RenderBufferNormalmapped> generatedNormalmapped, ref C5.SortedArray<RenderBufferTextured> generatedTextured, ref VertexPositionTexcoordNormalScale[] generatedVertices, out int generatedVerticeCount)
        {
            List<IModelRenderBatch> generatedBatches;
            List<Entity> entitiesThatWereAddedToTheMesh;
            HashSet<string> neededTextures;
            GenerateLevelStaticMesh(levelEntities, out generatedBatches, out entitiesThatWereAddedToTheMesh, out neededTextures, ref generatedNormalmapped, ref generatedTextured, ref generatedVertices, out generatedVerticeCount, true);

        }

        /// <summary>
        /// Scratch rectangle reused for every quad; size, center offset, position and scale are
        /// overwritten before the corners are read, so nothing from the previous sprite leaks
        /// except an equal angle.
        /// </summary>
        static OBRect2D calculationObrect = new OBRect2D();

        private static void GenerateLevelStaticMesh(IEnumerable<Entity> levelEntities, out List<IModelRenderBatch> generatedModels, out List<Entity> entitiesThatWereAddedToTheMesh, out HashSet<string> neededTextures,
                                                   ref C5.SortedArray<RenderBufferNormalmapped> generatedNormalmapped, ref C5.SortedArray<RenderBufferTextured> generatedTextured, ref VertexPositionTexcoordNormalScale[] generatedVertices, out int generatedVerticeCount, bool generateMinimalInfo)
        {
            // Timer id, started and finished only in full mode.
            int m = 0;
            if (!generateMinimalInfo)
            {
                m = DebugTimer.StartMeasure("Level static mesh generation");
            }

            // The static working lists are emptied first so items from an earlier call are not
            // merged into this one.
            shaderTextureObjs.Clear();
            textureObjs.Clear();
            
            if (generateMinimalInfo)
            {
                generatedModels = null;
                entitiesThatWereAddedToTheMesh = null;
                neededTextures = null;
            }
            else
            {
                generatedModels = new List<IModelRenderBatch>();
                entitiesThatWereAddedToTheMesh = new List<Entity>();
                neededTextures = new HashSet<string>();
            }
            foreach (Entity entity in levelEntities)
            {
                // DontBatch keeps an entity out of the full-mode mesh, but minimal mode still
                // collects its normal-mapped items (see the check below).
                bool includeInStaticMesh = (entity.GeometryPreBatchingType != EntityGeometryPreBatchingType.DontBatch);

                bool hasUpdatedLevelEntities = false;
                bool haveAddedItems = false;

                // Only entries whose model is null are collected; entries with a model are left
                // out of the static mesh.
                List<ShaderTextureRenderData> entityNormalmappedList = entity.NormalmappedDrawList;
                int entityNormalmappedCount = entityNormalmappedList.Count;
                for (int i = 0; i < entityNormalmappedCount; i++) //actually there's only one item in list, because Normalmapped-object doesn't support effects because of multitexturing
                {
                    ShaderTextureRenderData data = entityNormalmappedList[i];
                    if (data.model == null)
                    {
                        // Update(0, 0) runs at most once per entity and only in full mode, shared
                        // with the textured loop through hasUpdatedLevelEntities.
                        if (!generateMinimalInfo && !hasUpdatedLevelEntities)
                        {
                            entity.Update(0, 0);
                            hasUpdatedLevelEntities = true;
                        }
                        if (generateMinimalInfo || includeInStaticMesh)
                        {
                            shaderTextureObjs.Add(data);
                            haveAddedItems = true;
                        }
                    }
                }

                if (includeInStaticMesh)
                {
                    ListPublicArray<TextureRenderData> entityTextureList = entity.TexturedDrawList;
                    int entityTextureCount = entityTextureList.Count;
                    for (int i = 0; i < entityTextureCount; i++)
                    {
                        // The test depends on the entity, not the item, so either all of an
                        // entity's textured items are taken or none are.
                        if (entity.RenderMoment == RenderMoment.BeforePostfx)
                        {
                            if (!generateMinimalInfo && !hasUpdatedLevelEntities)
                            {
                                entity.Update(0, 0);
                                hasUpdatedLevelEntities = true;
                            }
                            TextureRenderData data = entityTextureList[i];
                            textureObjs.Add(data);
                            haveAddedItems = true;
                        }
                    }
                }
                // An entity is listed once if any normal-mapped or textured item of it was
                // collected.
                if (!generateMinimalInfo)
                {
                    if (haveAddedItems)
                    {
                        entitiesThatWereAddedToTheMesh.Add(entity);
                    }
                }
            }


            // Static flag read by the comparer; in minimal mode ties on Z are further broken by X
            // and then Y.
            ShaderTextureObjComparer.CompareXY = generateMinimalInfo;
            shaderTextureObjs.Sort(ShaderTextureObjComparer.Instance);
            textureObjs.Sort(TextureObjComparer.Instance);

            generatedVerticeCount = 0;
            IModelRenderBatch normalmappedBatch = null;

            // Pending vertex range in minimal mode; it is closed and added when the texture
            // changes and once more after the loop.
            RenderBufferNormalmapped latest = new RenderBufferNormalmapped();
            {
                IShaderTexture prevShaderTexture = null;
                int shaderTextureCount = shaderTextureObjs.Count;
                for (int i = 0; i < shaderTextureCount; i++)
                {
                    ShaderTextureRenderData data = shaderTextureObjs[i];
                    IShaderTexture shaderTexture = data.ShaderTexture;
                    ITexture tex = data.ShaderTexture.Texture;

                    bool shaderTextureChanged;
                    // The first item never counts as a change. Two atlas textures compare by atlas
                    // id, so different images in atlas 3 share one batch; otherwise the
                    // ShaderTexture objects themselves are compared.
                    if (prevShaderTexture == null)
                        shaderTextureChanged = false;
                    else if (tex.IsInAtlas && prevShaderTexture.Texture.IsInAtlas)
                        shaderTextureChanged = (tex.TextureAtlasInfo.AtlasId != prevShaderTexture.Texture.TextureAtlasInfo.AtlasId);
                    else
                        shaderTextureChanged = !(shaderTexture == prevShaderTexture);
                        

                    if ((i == 0) || shaderTextureChanged) //Create new batch if texture changes
                    {
                        if (generateMinimalInfo)
                        {
                            // Close the previous range: its count is the vertices written since it
                            // started. Example: three sprites from 0 give 12 vertices, count 12,
                            // and the next range starts at 12.
                            if (i > 0)
                            {
                                latest.modelRangeCount = generatedVerticeCount - latest.modelRangeStart;
                                generatedNormalmapped.Add(latest);
                            }

                            latest = new RenderBufferNormalmapped();
                            latest.shaderTexture = shaderTexture;

                            latest.modelRangeStart = generatedVerticeCount;
                        }
                        else
                        {
                            // The batch takes this item's ShaderTexture; later items in the same
                            // atlas join it without changing its settings.
                            normalmappedBatch = GraphicsManager.Core.CreateModelRenderBatch();
                            normalmappedBatch.Settings = new ModelRenderBatchSettings() { ShaderTexture = shaderTexture};
                            generatedModels.Add(normalmappedBatch);
                        }

                        // Names are added only for the item that opens a batch; the HashSet drops
                        // repeats.
                        if (!generateMinimalInfo)
                        {
                            if (shaderTexture.Texture != null)
                            {
                                neededTextures.Add(shaderTexture.Texture.Name);
                            }
                            if (shaderTexture.GlossMap != null)
                            {
                                neededTextures.Add(shaderTexture.GlossMap.Name);
                            }
                            if (shaderTexture.NormalMap != null)
                            {
                                neededTextures.Add(shaderTexture.NormalMap.Name);
                            }
                        }
                    }

                    Vector2D scale = data.Scale;
                    // Math.Sign gives -1, 0 or 1 per axis; the X sign travels in the texcoord Z
                    // and the Y sign in the third normal component.
                    Vector2D flippedState = new Vector2D((float)Math.Sign(scale.X), (float)Math.Sign(scale.Y));

                    // Degrees become negated radians. Example: Angle 90 gives -π/2, so SinA is -1
                    // and CosA about 0.
                    float angleRadians = -Matf.ToRadians(data.Angle);

                    float SinA = (float)Math.Sin(angleRadians);
                    float CosA = (float)Math.Cos(angleRadians);
                    // The normal slot carries sine, cosine and vertical flip instead of a surface
                    // normal; all four corners share it.
                    Vector3D scaleAndRotation = new Vector3D(SinA, CosA, flippedState.Y);

                    if (tex.IsInAtlas)
                    {
                        TextureAtlasInfoSingleImage atlasInfo = tex.TextureAtlasInfo;

                        // Pixel size of the atlas region is atlas size times UV span. Example:
                        // AtlasWidth 1024, Left 0.25, Right 0.5 gives 256; unlike the textured
                        // pass, it is not rounded.
                        float width = (float)(atlasInfo.AtlasWidth * (atlasInfo.Right - atlasInfo.Left));
                        float height = (float)(atlasInfo.AtlasHeight * (atlasInfo.Bottom - atlasInfo.Top));

                        calculationObrect.Width = width;
                        calculationObrect.Height = height;

                        // The center is rescaled from the original image size to the region size,
                        // minus half the visible top-left offset. Example: Center.X 32,
                        // WidthOriginal 64, width 48, VisibleTopLeftX 8 gives 24 - 4 = 20.
                        if (tex.Settings.correctCenterOffset)
                        {
                            calculationObrect.CenterXOffset = (float)tex.Center.X / atlasInfo.WidthOriginal * width - atlasInfo.VisibleTopLeftX * 0.5f;
                            calculationObrect.CenterYOffset = (float)tex.Center.Y / atlasInfo.HeightOriginal * height - atlasInfo.VisibleTopLeftY * 0.5f;
                        }
                        else
                        {
                            calculationObrect.CenterXOffset = (float)tex.Center.X / atlasInfo.WidthOriginal * width;
                            calculationObrect.CenterYOffset = (float)tex.Center.Y / atlasInfo.HeightOriginal * height;
                        }
                    }
                    else
                    {
                        // Outside an atlas the full texture size and center are used as given.
                        calculationObrect.Width = tex.Size.X;
                        calculationObrect.Height = tex.Size.Y;

                        calculationObrect.CenterXOffset = tex.Center.X;
                        calculationObrect.CenterYOffset = tex.Center.Y;
                    }

                    calculationObrect.XPos = data.Position.X;
                    calculationObrect.YPos = data.Position.Y;
                    calculationObrect.ZPos = data.Position.Z;
                    
                    calculationObrect.XScale = data.Scale.X;
                    calculationObrect.YScale = data.Scale.Y;
                    // The angle is assigned only when it differs from the value left by the
                    // previous sprite.
                    if (data.Angle != calculationObrect.Angle)
                    {
                        calculationObrect.Angle = data.Angle;
                    }

                    Vector2D topLeftTex, topRightTex, bottomRightTex, bottomLeftTex;
                    // Atlas images map to their sub-rectangle of UV space; standalone textures use
                    // the whole 0..1 square.
                    if (tex.IsInAtlas)
                    {
                        TextureAtlasInfoSingleImage atlasInfo = tex.TextureAtlasInfo;
                        topLeftTex = new Vector2D((float)atlasInfo.Left, (float)atlasInfo.Top);
                        topRightTex = new Vector2D((float)atlasInfo.Right, (float)atlasInfo.Top);
                        bottomRightTex = new Vector2D((float)atlasInfo.Right, (float)atlasInfo.Bottom);
                        bottomLeftTex = new Vector2D((float)atlasInfo.Left, (float)atlasInfo.Bottom);
                    }
                    else
                    {
                        topLeftTex = new Vector2D(0, 0);
                        topRightTex = new Vector2D(1, 0);
                        bottomRightTex = new Vector2D(1, 1);
                        bottomLeftTex = new Vector2D(0, 1);
                    }

                    // Corners go upper-left, upper-right, lower-right, lower-left at depth
                    // Position.Z; minimal mode advances the array count by four, full mode appends
                    // to the current batch.
                    if (generateMinimalInfo)
                    {
                        generatedVertices[generatedVerticeCount++] = new VertexPositionTexcoordNormalScale(calculationObrect.UpperLeftCorner.ToVector3D(data.Position.Z), topLeftTex.ToVector3D(flippedState.X), scaleAndRotation);
                        generatedVertices[generatedVerticeCount++] = new VertexPositionTexcoordNormalScale(calculationObrect.UpperRightCorner.ToVector3D(data.Position.Z), topRightTex.ToVector3D(flippedState.X), scaleAndRotation);
                        generatedVertices[generatedVerticeCount++] = new VertexPositionTexcoordNormalScale(calculationObrect.LowerRightCorner.ToVector3D(data.Position.Z), bottomRightTex.ToVector3D(flippedState.X), scaleAndRotation);
                        generatedVertices[generatedVerticeCount++] = new VertexPositionTexcoordNormalScale(calculationObrect.LowerLeftCorner.ToVector3D(data.Position.Z), bottomLeftTex.ToVector3D(flippedState.X), scaleAndRotation);
                    }
                    else
                    {
                        normalmappedBatch.AddVertice(new VertexPositionTexcoordNormalScale(calculationObrect.UpperLeftCorner.ToVector3D(data.Position.Z), topLeftTex.ToVector3D(flippedState.X), scaleAndRotation));
                        normalmappedBatch.AddVertice(new VertexPositionTexcoordNormalScale(calculationObrect.UpperRightCorner.ToVector3D(data.Position.Z), topRightTex.ToVector3D(flippedState.X), scaleAndRotation));
                        normalmappedBatch.AddVertice(new VertexPositionTexcoordNormalScale(calculationObrect.LowerRightCorner.ToVector3D(data.Position.Z), bottomRightTex.ToVector3D(flippedState.X), scaleAndRotation));
                        normalmappedBatch.AddVertice(new VertexPositionTexcoordNormalScale(calculationObrect.LowerLeftCorner.ToVector3D(data.Position.Z), bottomLeftTex.ToVector3D(flippedState.X), scaleAndRotation));
                    }

                    prevShaderTexture = shaderTexture;
                }

                // The last range is closed only when items existed, so an empty list adds no range
                // without a texture.
                if (generateMinimalInfo && shaderTextureCount > 0)
                {
                    latest.modelRangeCount = generatedVerticeCount - latest.modelRangeStart;
                    generatedNormalmapped.Add(latest);
                }

                // Cleared so the textured pass opens a fresh batch on its first sprite instead of
                // appending to the last normal-mapped one.
                normalmappedBatch = null;

                {
                    // Settings of the previous sprite; their start values never matter because the
                    // first sprite always opens a batch.
                    ITexture prevTexture = null;
                    BlendingMode prevBlendmode = BlendingMode.Auto;
                    bool prevUseDepthTesting = false;
                    bool prevIsTransparent = false;
                    bool prevIsDistorter = false;

                    int textureObjsCount = textureObjs.Count;
                    for (int i = 0; i < textureObjsCount; i++)
                    {
                        TextureRenderData spriteData = textureObjs[i];
                        ITexture tex = spriteData.Texture;
                        // Sprites without a texture are skipped and do not update the previous
                        // settings.
                        if (tex != null)
                        {
                            bool batchModeChanged;
                            if (prevTexture == null)
                                batchModeChanged = false;
                            else
                            {
                                // Same atlas id, or the same texture object, keeps the batch; any
                                // differing blending, depth test, transparency or distorter flag
                                // forces a new one.
                                if (tex.IsInAtlas && prevTexture.IsInAtlas)
                                    batchModeChanged = (tex.TextureAtlasInfo.AtlasId != prevTexture.TextureAtlasInfo.AtlasId);
                                else
                                    batchModeChanged = !(tex == prevTexture);

                                if ((spriteData.BlendingMode != prevBlendmode) || (spriteData.UseDepthTesting != prevUseDepthTesting)
                                                       || (spriteData.IsTransparent != prevIsTransparent)
                                                       || (spriteData.IsDistorter != prevIsDistorter))
                                    batchModeChanged = true;
                            }
                            
                            if ((normalmappedBatch == null) || batchModeChanged) //Create new batch if texture or render settings change
                            {
                                if (!generateMinimalInfo)
                                {
                                    normalmappedBatch = GraphicsManager.Core.CreateModelRenderBatch();
                                    // The batch copies the first sprite's data with a white blend
                                    // color; each sprite's own color goes into its vertices
                                    // instead.
                                    TextureRenderData tdata = spriteData;
                                    tdata.BlendColor = ColorF.White;
                                    tdata.Position.Z = spriteData.Position.Z;
                                    normalmappedBatch.Settings = new ModelRenderBatchSettings() { TextureRenderData = tdata };
                                    generatedModels.Add(normalmappedBatch);
                                    if (tdata.Texture != null)
                                    {
                                        neededTextures.Add(tdata.Texture.Name);
                                    }
                                }
                            }

                            // RGB rides in the normal slot and alpha in the texcoord Z, so one
                            // batch can mix sprite colors.
                            ColorF color = spriteData.BlendColor;
                            Vector3D colorOnTexcoord = new Vector3D(color.R, color.G, color.B);

                            if (tex.IsInAtlas)
                            {
                                TextureAtlasInfoSingleImage atlasInfo = tex.TextureAtlasInfo;

                                // Region size is rounded to whole pixels here. Example: 1024 ×
                                // 0.1234 = 126.36 becomes 126.
                                float width = (float)Math.Round(atlasInfo.AtlasWidth * (atlasInfo.Right - atlasInfo.Left));
                                float height = (float)Math.Round(atlasInfo.AtlasHeight * (atlasInfo.Bottom - atlasInfo.Top));

                                calculationObrect.Width = width;
                                calculationObrect.Height = height;

                                if (tex.Settings.correctCenterOffset)
                                {
                                    calculationObrect.CenterXOffset = (float)tex.Center.X / atlasInfo.WidthOriginal * width - atlasInfo.VisibleTopLeftX * 0.5f;
                                    calculationObrect.CenterYOffset = (float)tex.Center.Y / atlasInfo.HeightOriginal * height - atlasInfo.VisibleTopLeftY * 0.5f;
                                }
                                else
                                {
                                    calculationObrect.CenterXOffset = (float)tex.Center.X / atlasInfo.WidthOriginal * width;
                                    calculationObrect.CenterYOffset = (float)tex.Center.Y / atlasInfo.HeightOriginal * height;
                                }
                            }
                            else
                            {
                                calculationObrect.Width = tex.Size.X;
                                calculationObrect.Height = tex.Size.Y;

                                calculationObrect.CenterXOffset = tex.Center.X;
                                calculationObrect.CenterYOffset = tex.Center.Y;
                            }

                            calculationObrect.XPos = spriteData.Position.X;
                            calculationObrect.YPos = spriteData.Position.Y;
                            calculationObrect.ZPos = spriteData.Position.Z;
                            calculationObrect.XScale = spriteData.Scale.X;
                            calculationObrect.YScale = spriteData.Scale.Y;
                            if (spriteData.Angle != calculationObrect.Angle)
                            {
                                calculationObrect.Angle = spriteData.Angle;
                            }

                            Vector2D topLeftTex, topRightTex, bottomRightTex, bottomLeftTex;
                            if (tex.IsInAtlas)
                            {
                                TextureAtlasInfoSingleImage atlasInfo = tex.TextureAtlasInfo;
                                topLeftTex = new Vector2D((float)atlasInfo.Left, (float)atlasInfo.Top);
                                topRightTex = new Vector2D((float)atlasInfo.Right, (float)atlasInfo.Top);
                                bottomRightTex = new Vector2D((float)atlasInfo.Right, (float)atlasInfo.Bottom);
                                bottomLeftTex = new Vector2D((float)atlasInfo.Left, (float)atlasInfo.Bottom);
                            }
                            else
                            {
                                topLeftTex = new Vector2D(0, 0);
                                topRightTex = new Vector2D(1, 0);
                                bottomRightTex = new Vector2D(1, 1);
                                bottomLeftTex = new Vector2D(0, 1);
                            }

                            // Same corner order as the normal-mapped pass, carrying color instead
                            // of rotation.
                            if (!generateMinimalInfo)
                            {
                                normalmappedBatch.AddVertice(new VertexPositionTexcoordNormalScale(calculationObrect.UpperLeftCorner.ToVector3D(spriteData.Position.Z), topLeftTex.ToVector3D(color.A), colorOnTexcoord));
                                normalmappedBatch.AddVertice(new VertexPositionTexcoordNormalScale(calculationObrect.UpperRightCorner.ToVector3D(spriteData.Position.Z), topRightTex.ToVector3D(color.A), colorOnTexcoord));
                                normalmappedBatch.AddVertice(new VertexPositionTexcoordNormalScale(calculationObrect.LowerRightCorner.ToVector3D(spriteData.Position.Z), bottomRightTex.ToVector3D(color.A), colorOnTexcoord));
                                normalmappedBatch.AddVertice(new VertexPositionTexcoordNormalScale(calculationObrect.LowerLeftCorner.ToVector3D(spriteData.Position.Z), bottomLeftTex.ToVector3D(color.A), colorOnTexcoord));
                            }

                            prevTexture = tex;
                            prevBlendmode = spriteData.BlendingMode;
                            prevUseDepthTesting = spriteData.UseDepthTesting;
                            prevIsTransparent = spriteData.IsTransparent;
                            prevIsDistorter = spriteData.IsDistorter;
                        }
                    }

                    // Matches StartMeasure, which also ran only in full mode.
                    if (!generateMinimalInfo)
                    {
                        DebugTimer.FinishMeasure(m);
                    }
                }
            }
        }

        /// <summary>
        /// Orders normal-mapped items so equal textures sit next to each other. When the two
        /// ShaderTexture objects differ, the GL handle comparison replaces the atlas result;
        /// otherwise atlas order stands. Ties then fall to Z, and with CompareXY to X and Y.
        /// </summary>
        class ShaderTextureObjComparer : Comparer<ShaderTextureRenderData>
        {
            /// <summary>
            /// Set by the worker before each sort; shared by every use of Instance.
            /// </summary>
            internal static bool CompareXY;
            public override int Compare(ShaderTextureRenderData x, ShaderTextureRenderData y)
            {
                int result = 0;
                if (x.ShaderTexture.Texture.IsInAtlas && y.ShaderTexture.Texture.IsInAtlas)
                    result = x.ShaderTexture.Texture.TextureAtlasInfo.AtlasId.CompareTo(y.ShaderTexture.Texture.TextureAtlasInfo.AtlasId);
                if (!object.ReferenceEquals(x.ShaderTexture, y.ShaderTexture))
                    result = x.ShaderTexture.Texture.GLTextureHandle.CompareTo(y.ShaderTexture.Texture.GLTextureHandle);
                if (result == 0)
                    result = x.Position.Z.CompareTo(y.Position.Z);
                if (CompareXY)
                {
                    if (result == 0)
                        result = x.Position.X.CompareTo(y.Position.X);
                    if (result == 0)
                        result = x.Position.Y.CompareTo(y.Position.Y);
                }
                return result;
            }
            public static readonly ShaderTextureObjComparer Instance = new ShaderTextureObjComparer();
        }

        /// <summary>
        /// Orders sprites with distorters first, then depth-tested ones (true sorts before false
        /// because y is compared to x), then by Z from largest to smallest.
        /// </summary>
        class TextureObjComparer : Comparer<TextureRenderData>
        {
            public override int Compare(TextureRenderData x, TextureRenderData y)
            {
                if (x.IsDistorter != y.IsDistorter)
                    return y.IsDistorter.CompareTo(x.IsDistorter);
                if (x.UseDepthTesting != y.UseDepthTesting)
                    return y.UseDepthTesting.CompareTo(x.UseDepthTesting);
                int result = y.Position.Z.CompareTo(x.Position.Z);
                if (result != 0)
                    return result;
                return 0;
            }
            public static readonly TextureObjComparer Instance = new TextureObjComparer();
        }

        /// <summary>
        /// Working lists reused across calls to keep their capacity; cleared at the start of every
        /// run.
        /// </summary>
        static List<ShaderTextureRenderData> shaderTextureObjs = new List<ShaderTextureRenderData>();
        static List<TextureRenderData> textureObjs = new List<TextureRenderData>();
    }
}
