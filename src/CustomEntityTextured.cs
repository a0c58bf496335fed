/*
 * Draws an editor-placed textured quad or a baked vertex mesh through a single render item,
 * `TexturedDrawList.Items[0]`. Nearly every property reads or writes that item, so each
 * constructor adds it before anything else touches it. Each `Update` copies position, scale and
 * angle into it and then recomputes alpha. That alpha comes from distance fading and
 * brightness-group input. For the default flare texture, the alpha also picks one of four
 * pre-scaled flare textures. Mesh upload and disposal are queued as renderer pre-render tasks
 * rather than run inline.
 */
#region Using Statements
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
#endregion

namespace TE
{
    /// <summary>
    /// A generic entity that can be used to import custom textures and such to the game
    /// </summary>
	[Editable("CustomEntityTextured", Info = "Used to import custom textures to the game.", Group = "Custom Entity Bases")]
	[System.Reflection.Obfuscation(Feature = "properties renaming")]
	public class CustomEntityTextured : ProgressAnimatedEntity, IInitializable, IBrightnessChild, ITransformationAttachable
    {
        /// <summary>
        /// A negative value leaves distance fading off, because `UpdateBrightness` and
        /// `GeometryPreBatchingType` only react to values above zero.
        /// </summary>
        const float VISIBLITY_FADE_START_DEFAULT = -1f;
        const string STR_TEXTURE_NAME_DEFAULT_FLARE = "lensflare1";
        /// <summary>
        /// Indexed by alpha band in `UpdateBrightness`: 0 for alpha of 0.5 or more, then 1, 2 and 3
        /// for successively lower bands.
        /// </summary>
        static ITexture[] LENSFLARE_TEXTURES_WITH_SCALED_ALPHA =
        {
            GraphicsManager.GetTexture("lensflare1_100%"),
            GraphicsManager.GetTexture("lensflare1_50%"),
            GraphicsManager.GetTexture("lensflare1_25%"),
            GraphicsManager.GetTexture("lensflare1_12.5%")
        };

        /// <summary>
        /// Set by the `Texture` setter; it halves-and-quarters nothing by itself but switches on
        /// the 0.125 scale and the alpha-band texture swap.
        /// </summary>
        bool usingDefaultFlare = false;
		protected string textureName = "";
		protected ITexture texture;
		private IModelRenderBatch model;
        private ColorF color = ColorF.White;
        bool isBrightnessChild;
        /// <summary>
        /// Last multiplier received through `UpdateBrightnessChild`; only read while
        /// `isBrightnessChild` is true.
        /// </summary>
        float childBrightness;
        private TransformationAttachmentHandler attachmentHandler;

		public CustomEntityTextured()
		{
            BrightnessGroup = "";
			// Adds the one draw item that every property accessor indexes as `Items[0]`.
			TexturedDrawList.Add(TextureRenderData.Default());
			RenderMoment = RenderMoment.BeforePostfx;
			VisiblityFadeStartDistance = VISIBLITY_FADE_START_DEFAULT;
		}

		public CustomEntityTextured(IModelRenderBatch model, bool manageEntity) 
			: base(manageEntity)
		{
			BrightnessGroup = "";
			this.model = model;
			// Must precede the `Texture` assignment below, whose setter writes into `Items[0]`.
			TexturedDrawList.Add(model.Settings.TextureRenderData);
			Vertices = new ModelRenderBatchEntity.ModelRenderBatchEntityVerticeData()
			{
				vertices = model.Vertices == null ? null : model.Vertices.ToArray() // copy
			};
			Texture = model.Settings.TextureRenderData.Texture.Name;
			isUpdatedAlways = true;
			isRenderedAlways = true;
		}

		[System.ComponentModel.Category("Texture")]
		[Editable("Texture")]
		public string Texture
		{
			get
			{
				return textureName;
			}
			set
			{
				// If the lookup returns null, `textureName`, the bounding shape and the draw item
				// keep their previous values, though the `texture` field itself is overwritten.
				texture = GraphicsManager.GetTexture(value, true);
				if (texture != null)
				{
					textureName = value;
					// The bounding shape is rebuilt from the new texture, so it carries the
					// current scale only when the texture is assigned after the scale.
					BoundingShape = OBRect2D.FromTexture(texture, Position, ZAngle);
					BoundingShape.XScale = XScale;
					BoundingShape.YScale = YScale;
					TexturedDrawList.Items[0].Texture = texture;
					usingDefaultFlare = String.Equals(value, STR_TEXTURE_NAME_DEFAULT_FLARE);
				}
            }
		}

        [System.ComponentModel.Category("Texture")]
        [Editable("UseDepthTesting", DefaultValue = true)]
        public bool UseDepthTesting
        {
            get
            {
                return TexturedDrawList.Items[0].UseDepthTesting;
            }
            set
            {
				TexturedDrawList.Items[0].UseDepthTesting = value;
            }
        }

        [Editable("BlendingMode", DefaultValue = BlendingMode.Default)]
        [System.ComponentModel.Category("Texture")]
        public BlendingMode Blending
        {
            get
            {
                return TexturedDrawList.Items[0].BlendingMode;
            }
            set
            {
                TexturedDrawList.Items[0].BlendingMode = value;
            }
        }

        [Editable("IsTransparent", DefaultValue = false)]
		[System.ComponentModel.Category("Texture")]
		public bool IsTransparent
        {
            get
            {
                return TexturedDrawList.Items[0].IsTransparent;
            }
            set
            {
                TexturedDrawList.Items[0].IsTransparent = value;
                // Keeps the base entity flag in step with the draw item so both agree on
                // transparency.
                this.isTransparent = value;
            }
        }

        [Editable("RenderMoment", DefaultValue = RenderMoment.BeforePostfx)]
        [System.ComponentModel.Category("Texture")]
        public new RenderMoment RenderMoment
        {
            get 
            {
                return base.RenderMoment; 
            }
            set
            {
                // The draw item and the base entity are set together so the hidden base property
                // and the renderer see the same moment.
                TexturedDrawList.Items[0].RenderMoment = value;
                base.RenderMoment = value;
            }
        }

        [Editable("VisiblityFadeStartDistance", DefaultValue = VISIBLITY_FADE_START_DEFAULT)]
        public float VisiblityFadeStartDistance { get; set; }
        
        [Editable("IsLightShaftSource", DefaultValue = false)]
		[System.ComponentModel.Category("Texture")]
        public new bool IsLightShaftSource
        {
            get
            {
                return isLightShaftSource;
            }
            set
            {
                isLightShaftSource = value;
            }
        }

        [Editable("Color")]
		[System.ComponentModel.Editor(typeof(ColorFEditorController), typeof(System.Drawing.Design.UITypeEditor))]
		[System.ComponentModel.Category("Texture")]
		public ColorF Color
        {
            get
            {
                return color;
            }
            set
            {
                color = value;
                // Only the RGB part lasts; `UpdateBrightness` overwrites `BlendColor.A` on every
                // update.
                TexturedDrawList.Items[0].BlendColor = value;
            }
        }

        [Editable("RotationSpeed", DefaultValue = 0f)]
		[System.ComponentModel.Category("Texture")]
		public float RotationSpeed { get; set; }
		
		[Editable("Vertices")]
		[System.ComponentModel.Browsable(false)]
		public ModelRenderBatchEntity.ModelRenderBatchEntityVerticeData Vertices { get; set; }

		[System.ComponentModel.Browsable(false)]
        public override EntityGeometryPreBatchingType GeometryPreBatchingType
        {
            get
            {
                // Any per-frame behaviour, such as animation, grouping, fading, light shafts,
                // brightness groups or rotation, keeps the entity live; otherwise it can be
                // removed and merged into pre-batched geometry.
                if (IsAnimated || !String.IsNullOrEmpty(EntityGroup) || VisiblityFadeStartDistance > 0f
                    || isLightShaftSource || !String.IsNullOrEmpty(BrightnessGroup) || RotationSpeed != 0f)
                {
                    return EntityGeometryPreBatchingType.DontBatch;
                }
                return EntityGeometryPreBatchingType.RemoveEntityAndBatch;
            }
        }

		public override void Update(float deltaTime, float realDeltaTime)
        {
			// While editing in the editor, an entity that carries baked vertices removes itself.
			if (Globals.editingInEditor && !IsRemoved)
			{
				if (Vertices != null && Vertices.vertices != null)
				{
                    Remove();
				}
			}

			// Rotation is applied only at runtime, so `ZAngle` stays as placed while in the
			// editor.
			if (!Globals.inEditor)
            {
                // Update position and angle
				ZAngle += RotationSpeed * deltaTime;
            }

            TexturedDrawList.Items[0].Position = Position;
            if (usingDefaultFlare)
			{
                // The default flare is drawn at one eighth of the entity scale; for example, a
                // scale of 8 draws at 1.
                TexturedDrawList.Items[0].Scale = Scale * 0.125f;
			}
			else
			{
				TexturedDrawList.Items[0].Scale = Scale;
			}
            TexturedDrawList.Items[0].Angle = ZAngle;

            UpdateBrightness();
        }

        public override void EditorUpdate(float deltaTime, float realDeltaTime)
        {
            Update(deltaTime, realDeltaTime);
        }

        public override string ToString()
        {
            return Position.ToString() + "  " + textureName;
        }

		public override void Remove()
		{
			// Clearing the draw list stops rendering at once, while the mesh is disposed later
			// through the renderer's pre-render queue.
			TexturedDrawList.Clear();

			if (model != null)
			{
				var task = new PreRenderTask(null, () => 
                {
                    DeleteMesh(model);
                });
				GraphicsManager.Renderer.AddPreRenderTask(task);
			}

			base.Remove();
		}

		private void OnUploadMesh(IModelRenderBatch model)
		{
            // Bakes the vertex copy held in `Vertices` into the batch, and only then hands the
            // batch to the draw item.
            model.Bake(false, Vertices.vertices);
			TexturedDrawList.Items[0].Model = model;
		}

		private void DeleteMesh(IModelRenderBatch model)
		{
            model.Dispose();
		}

        private void UpdateBrightness()
        {
            // Alpha is built from `color.A`, scaled by the child brightness when this is a
            // brightness child, and faded linearly with camera Z distance inside the fade range.
            float newA = 1f;
            if (VisiblityFadeStartDistance > 0f)
            {
                float camAndThisDist = Math.Abs(GraphicsManager.Camera.Position.Z - this.ZPosition);
                float brightness = isBrightnessChild ? childBrightness : 1f;
				if (camAndThisDist < VisiblityFadeStartDistance)
				{
                    // For example, a fade start of 100, a distance of 25, `color.A` of 0.8 and
                    // brightness 1 give 0.8 × 0.25 = 0.2.
                    newA = (color.A * brightness) * (camAndThisDist / VisiblityFadeStartDistance);
				}
				else
				{
                    newA = color.A * brightness;
				}
            }
            else if (isBrightnessChild)
            {
				// Brightness children re-apply their own colour here, since a group update may
				// have changed `BlendColor`.
				TexturedDrawList.Items[0].BlendColor = this.color;
                newA = color.A * childBrightness;
            }
            else
            {
                newA = color.A;
            }
            if (usingDefaultFlare)
			{
				// Lower alpha bands swap in a flare texture from the matching band, and `newA` is
				// rescaled against that band's upper bound with `Matf.MinMaxNormalize`. With the
				// 0.2 example above, the 0.125 to 0.25 branch is taken and texture 2 is used.
				if (newA < 0.5f)
				{
					if (newA > 0.25f)
					{
						TexturedDrawList.Items[0].Texture = LENSFLARE_TEXTURES_WITH_SCALED_ALPHA[1];
						newA = Matf.MinMaxNormalize(newA, 0f, 0.5f);
					}
					else if (newA > 0.125f)
					{
						TexturedDrawList.Items[0].Texture = LENSFLARE_TEXTURES_WITH_SCALED_ALPHA[2];
						newA = Matf.MinMaxNormalize(newA, 0f, 0.25f);
					}
					else
					{
						TexturedDrawList.Items[0].Texture = LENSFLARE_TEXTURES_WITH_SCALED_ALPHA[3];
						newA = Matf.MinMaxNormalize(newA, 0f, 0.125f);
					}
				}
				else
				{
					TexturedDrawList.Items[0].Texture = LENSFLARE_TEXTURES_WITH_SCALED_ALPHA[0];
				}
			}
            TexturedDrawList.Items[0].BlendColor.A = newA;
        }

		#region Implementation of IInitializable
		public void Init(GameControllerBase gameControllerThatInitializes)
		{
			base.Init(gameControllerThatInitializes);
			// A mesh batch is only created when vertex data exists, which happens through the
			// model constructor or an editor-set `Vertices` value; the upload runs later as a
			// queued pre-render task.
			if (Vertices != null)
			{
				model = GraphicsManager.Core.CreateModelRenderBatch();
                var task = new PreRenderTask(() => {
                    OnUploadMesh(model);
				}, null);
                GraphicsManager.Renderer.AddPreRenderTask(task);
			}
		}
		#endregion

        #region Implementation of IBrightnessChild
        [Editable("BrightnessGroup", DefaultValue = "")]
        public string BrightnessGroup { get; set; }

        public void MakeBrightnessChild()
        {
            // Once set, this flag is never cleared here, so the entity stays in brightness-child
            // mode.
            isBrightnessChild = true;
        }

        public void UpdateBrightnessChild(float deltaTime, float brightnessMultiplier)
        {
            this.childBrightness = brightnessMultiplier;
            // Recomputes alpha immediately instead of waiting for the next `Update`.
            UpdateBrightness();
        }
		#endregion

		#region Implementation of ITransformationAttachable
		public TransformationAttachmentHandler GetAttachmentHandler()
		{
			// The warning does not stop the call; a handler is still returned.
			if (IsAnimated)
			{
                Log.Write("Can't attach the transformation of entity with IsAnimated=true to other entity.", DebugLevel.Warning);
			}
			// Created lazily on first request, after which the same handler instance is returned
			// every time.
			if (attachmentHandler == null)
			{
				attachmentHandler = new TransformationAttachmentHandler(this);
			}
			return attachmentHandler;  
		}
		#endregion
    }
}
