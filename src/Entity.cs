/*
 * Base scene object. An entity registers itself with SceneManager when constructed unless told not
 * to. It holds a 3D position, angles with Z in degrees, and a 2D scale, and every transform setter
 * copies the change into BoundingShape. A world-space outline is built lazily from ShapePolyOrig
 * behind a dirty flag that those setters raise. The entity also holds the draw lists that
 * renderers read. GetCopy makes shallow copies with fresh draw lists. Serialize and DeSerialize
 * turn the state into Base64 text through EntityStateSerializer and back. AbstractEntityReferencer
 * lets other objects yield an entity, and an Entity yields itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AdvanceMath;

namespace TE
{
    /// <summary>
    /// Callers use GetReferencedEntity. The base hook returns null unless a subclass overrides
    /// GetReferencedEntity_Internal.
    /// </summary>
    public abstract class AbstractEntityReferencer
    {
        public Entity GetReferencedEntity()
        {
            Entity e = GetReferencedEntity_Internal();
            return e;
        }
        protected virtual Entity GetReferencedEntity_Internal()
        {
            return null;
        }
    }
    [System.Reflection.Obfuscation(Feature = "properties renaming")]
    [System.ComponentModel.TypeConverter(typeof(PropertySorter))]
    public partial class Entity : AbstractEntityReferencer ,IComparable, ITrueEngineSerializableDataType
    {
        /// <summary>
        /// Used when loading entities to check if a scene has already been set.
        /// </summary>
        public bool IsAdded;
        [System.ComponentModel.Browsable(false)]
        public bool IsRemoved { get; private set; }
        /// <summary>
        /// Public backing field of IsUpdatedAlways. Subclasses such as AlwaysUpdatedRendered set it
        /// directly.
        /// </summary>
        public bool isUpdatedAlways;
        [System.ComponentModel.Browsable(false)]
        public bool requiresUniqueId { get; set; }

        [System.ComponentModel.Browsable(false)]
        public bool IsPartOfLevel { get; internal set; }
        public long EditorReferenceId = -1;
        public bool enabledInEditor;
        /// <summary>
        /// Default bounds are a 128 by 128 oriented rectangle. The transform setters write into
        /// whatever shape is assigned here, so a shape assigned later gets earlier transform values
        /// only if it is built from them.
        /// </summary>
        public IBoundingShape BoundingShape = new OBRect2D(0, 0, 128, 128, 64, 64, 0, 0);
        public EditorCustomBehaviour EditorCustomBehaviour;
        /// <summary>
        /// Outline in local space. shapePoly is its cached world-space copy, built by ShapePoly.
        /// While ShapePolyOrig is null, ShapePoly returns the cached array unchanged, which may be
        /// null.
        /// </summary>
        protected Vector2D[] ShapePolyOrig;
        protected Vector2D[] shapePoly;
        /// <summary>
        /// Raised by the position, Z angle and scale setters. XAngle and YAngle leave it alone
        /// because the outline only uses rotation about Z.
        /// </summary>
        public bool shapePolyNeedsUpdate = true;
        [Editable("NotSerialized", DefaultValue = false)]
        [System.ComponentModel.Browsable(false)]
        public bool DontSerializeUnlessEmbeddedToOtherEntity { get; set; }
        public bool IsShadowCaster = false;

        ///////////////Transform//////////////////
        protected Vector3D position = new Vector3D(0, 0, 0);
        protected Vector3D angle = new Vector3D(0, 0, 0);
        private Vector2D scale = new Vector2D(1, 1);
        ////////////////Texture sheet entity////////////////////////
        protected ShaderTextureRenderData ShaderTextureObj;
        protected IShapeBuffer DrawBuffer;
        public List<ShaderTextureRenderData> NormalmappedDrawList = new List<ShaderTextureRenderData>();

        public ListPublicArray< TextureRenderData> TexturedDrawList = new ListPublicArray<TextureRenderData>();
        public List<IShapeBuffer> ForwardDrawBufferList = new List<IShapeBuffer>();

        public float Alpha = 1;
        public bool isRenderedAlways = false;
        public bool isTransparent = false;
        public bool isLightShaftSource;
        public bool IsVisible = true;

        public RenderMoment RenderMoment;
        public Entity() : this(true) { }
        /// <summary>
        /// Passing false creates an entity that is not in the scene and leaves IsAdded false, so a
        /// loader can add it later.
        /// </summary>
        public Entity(bool addToScene)
        {
            if (addToScene)
            {
                SceneManager.AddEntity(this);
                this.IsAdded = true;
            }
            EntityGroup = string.Empty;
            Enabled = true;
            this.enabledInEditor = true;
        }
        public virtual void Update(float deltaTime, float realDeltaTime) { }
        public virtual void EditorUpdate(float deltaTime, float realDeltaTime) { }
        /// <summary>
        /// Unregisters first, then flags IsRemoved. Overrides need to call this to leave the scene.
        /// </summary>
        public virtual void Remove()
        {
            SceneManager.RemoveEntity(this);
            IsRemoved = true;
        }
        [Editable("EntityGroup", DefaultValue = "")]
        public string EntityGroup { get; set; }
        [Editable("Enabled", DefaultValue = true)]
        public virtual bool Enabled { get; set; }
        [Editable("Id", DefaultValue = 0L)]
        public long UniqueID { get; set; }
        [Editable("IsRenderedAlways", DefaultValue = false)]
        public bool IsRenderedAlways { get { return isRenderedAlways; } set { isRenderedAlways = value; } }

        [Editable("IsUpdatedAlways", DefaultValue = false)]
        public bool IsUpdatedAlways { get { return isUpdatedAlways; } set { isUpdatedAlways = value; } }
        [System.ComponentModel.Browsable(false)]
        public Vector2D[] ShapePoly
        {
            get
            {
                // Rebuilds only when a transform changed and a source outline exists. Otherwise
                // the cached result from the last rebuild is returned.
                if (shapePolyNeedsUpdate && ShapePolyOrig != null)
                {
                    // The output buffer is reused when the vertex count matches, so repeated
                    // rebuilds don't allocate.
                    if(shapePoly == null || shapePoly.Length!=ShapePolyOrig.Length)
                    {
                        shapePoly = new Vector2D[ShapePolyOrig.Length];
                    }
                    // Every rebuild starts again from the local outline, so transforms are never
                    // applied on top of earlier results.
                    ShapePolyOrig.CopyTo(shapePoly, 0);
                    // Scale is applied in local axes, then rotation by ZAngle converted to radians
                    // and negated, then translation by X and Y only. For example, with angle 0,
                    // vertex (10,0), scale (2,1) and position (100,50): (10,0) becomes (20,0) and
                    // then (120,50).
                    PolygonMath.ScaleVertices(ref shapePoly, ref scale);
                    PolygonMath.RotateVertices(ref shapePoly, -Matf.ToRadians(angle.Z));
                    PolygonMath.TranslateVertices(ref shapePoly, new Vector2D(XPosition, YPosition));
                    shapePolyNeedsUpdate = false;
                }
                return shapePoly;
                    
            }
        }

        [System.ComponentModel.Browsable(false)]
        public virtual Vector3D Position
        {
            get
            {
                return position;
            }
            // Writes all three axes into the bounding shape in one step. The per-axis setters
            // below each update just their own axis.
            set
            {
                position = value;
                BoundingShape.XPos = value.X;
                BoundingShape.YPos = value.Y;
                BoundingShape.ZPos = value.Z;
                shapePolyNeedsUpdate = true;
            }
        }

        [System.ComponentModel.Browsable(false)]
        public Vector3D PrevPosition { get; set; }
        [System.ComponentModel.Category("-Transformation")]
        [System.ComponentModel.Description("The entity's position in the X-axis in the game world")]
        [PropertyOrder(0)]
        [Editable("x", DefaultValue = 0.0f)]
        [System.ComponentModel.DisplayName("Position X")]
        public virtual float XPosition
        {
            get
            {
                return position.X;
            }
            set
            {
                position.X = value;
                BoundingShape.XPos = value;
                shapePolyNeedsUpdate = true;
            }
        }
        [PropertyOrder(1)]
        [System.ComponentModel.Description("The entity's position in the Y-axis in the game world")]
        [System.ComponentModel.Category("-Transformation")]
        [System.ComponentModel.DisplayName("Position Y")]
        [Editable("y", DefaultValue = 0.0f)]
        public virtual float YPosition
        {
            get
            {
                return position.Y;
            }
            set
            {
                position.Y = value;
                BoundingShape.YPos = value;
                shapePolyNeedsUpdate = true;
            }
        }
        [PropertyOrder(2)]
        [System.ComponentModel.DisplayName("Position Z")]
        [Editable("z", DefaultValue = 0.0f)]
        [System.ComponentModel.Description("The entity's position in the Z-axis in the game world")]
        [System.ComponentModel.Category("-Transformation")]
        public virtual float ZPosition
        {
            get
            {
                return position.Z;
            }
            set
            {
                position.Z = value;
                BoundingShape.ZPos = value;
                shapePolyNeedsUpdate = true;
            }
        }
        [System.ComponentModel.Browsable(false)]
        public Vector3D Angle
        {
            get
            {
                return angle;
            }
        }


        [System.ComponentModel.Browsable(false)]
        public virtual float XAngle
        {
            get
            {
                return angle.X;
            }
            // XAngle and YAngle are stored only. They don't reach BoundingShape or the outline.
            set
            {
                angle.X = value;
            }
        }
        [System.ComponentModel.Browsable(false)]
        public virtual float YAngle
        {
            get
            {
                return angle.Y;
            }
            set
            {
                angle.Y = value;
            }
        }
        [System.ComponentModel.Description("The entity's rotation around the game worlds Z-axis in degrees.")]
        [PropertyOrder(3)]
        [System.ComponentModel.Category("-Transformation")]
        [System.ComponentModel.DisplayName("Angle")]
        [Editable("za", DefaultValue = 0.0f)]
        public virtual float ZAngle
        {
            get
            {
                return angle.Z;
            }
            // The degrees value is given to BoundingShape.Angle unchanged. Only ShapePoly converts
            // it to radians.
            set
            {
                angle.Z = value;
                BoundingShape.Angle = value;
                shapePolyNeedsUpdate = true;
            }
        }

        [System.ComponentModel.Browsable(false)]
        public virtual Vector2D Scale
        {
            get
            {
                return scale;
            }
            // Both scale axes are pushed to the bounding shape. The outline uses the same field on
            // its next read.
            set
            {
                scale = value;
                BoundingShape.XScale = scale.X;
                BoundingShape.YScale = scale.Y;
                shapePolyNeedsUpdate = true;
            }
        }
        [PropertyOrder(4)]
        [Editable("xs", DefaultValue = 1.0f, Info="The entity's scale in it's own X-axis.")]
        [System.ComponentModel.Category("-Transformation")]
        [System.ComponentModel.DisplayName("Scale X")]
        public virtual float XScale
        {
            get
            {
                return scale.X;
            }
            set
            {
                scale.X = value;
                BoundingShape.XScale = scale.X;
                shapePolyNeedsUpdate = true;
            }
        }
        [System.ComponentModel.DisplayName("Scale Y")]
        [Editable("ys", DefaultValue = 1.0f, Info = "The entity's scale in it's own Y-axis.")]
        [System.ComponentModel.Category("-Transformation")]
        [PropertyOrder(5)]
        public virtual float YScale
        {
            get
            {
                return scale.Y;
            }
            set
            {
                scale.Y = value;
                BoundingShape.YScale = scale.Y;
                shapePolyNeedsUpdate = true;
            }
        }

        [System.ComponentModel.Browsable(false)]
        public virtual EntityGeometryPreBatchingType GeometryPreBatchingType { get; protected set; }

        public virtual void Draw() { }
        /// <summary>
        /// Assigns the id only when this entity needs one and has none yet, and returns whether it
        /// was used. For example, with requiresUniqueId true and UniqueID 0, passing 42 sets 42 and
        /// returns true, and a later call with 43 returns false.
        /// </summary>
        public bool SetUniqueIdIfNeeded(long uniqueId)
        {
            if (this.requiresUniqueId && this.UniqueID == 0)
            {
                this.UniqueID = uniqueId;
                return true;
            }
            return false;
        }
        /// <summary>
        /// MemberwiseClone copies fields shallowly, so BoundingShape, DrawBuffer, ShaderTextureObj
        /// and ForwardDrawBufferList are the same objects as in the source. The copy is not
        /// registered with SceneManager, because no constructor runs.
        /// </summary>
        public virtual Entity GetCopy()
        {
            Entity entity = (Entity)this.MemberwiseClone();
            // The normal-mapped list starts empty. The textured list is a new list holding the
            // same item references.
            entity.NormalmappedDrawList = new List<ShaderTextureRenderData>();
            entity.shapePoly = shapePoly == null ? null : (Vector2D[])shapePoly.Clone();
            entity.TexturedDrawList = new ListPublicArray<TextureRenderData>();
            // i holds the count and k is the index; items are read through the list's public Items
            // array.
            for (int i = TexturedDrawList.Count, k = 0; k < i; k++)
            {
                entity.TexturedDrawList.Add(TexturedDrawList.Items[k]);
            }
            return entity;
        }
        public override string ToString()
        {
            return Position.ToString() + "  " + base.ToString();
        }
        /// <summary>
        /// The natural order is the draw order of EntityZSorter: larger Z first, and an entity is
        /// equal only to itself, so entities at the same depth are all kept by sorted sets.
        /// </summary>
        public int CompareTo(object obj)
        {
            return ((IComparer<Entity>)zSorter).Compare(this, (Entity)obj);
        }
        static readonly EntityZSorter zSorter = new EntityZSorter();
        protected override Entity GetReferencedEntity_Internal()
        {
            return this;
        }
        /// <summary>
        /// Writes the entity state as text, then Base64-encodes it so it fits in a single string
        /// value.
        /// </summary>
        public string Serialize()
        {
            System.IO.StringWriter stringWriter = new System.IO.StringWriter();
            EntityStateSerializer.SerializeEntityState(this, stringWriter);
            string base64String = StringHelper.EncodeToBase64(stringWriter.ToString());
            stringWriter.Dispose();
            return base64String;
        }
        /// <summary>
        /// Decodes and builds a new entity rather than changing this one. An empty decoded string
        /// gives null.
        /// </summary>
        public object DeSerialize(string s)
        {
            s = StringHelper.DecodeFromBase64(s);
            if (s.Length == 0)
            {
                return null;
            }
            else
            {
                System.IO.StringReader stringReader = new System.IO.StringReader(s);
                Entity entity = EntityStateSerializer.DeserializeEntity(stringReader, false);
                stringReader.Dispose();
                return entity;
            }
        }
    }
    
    /// <summary>
    /// Sets both always flags so that every subclass, including GUI widgets, starts with them on.
    /// The parameterless base constructor also adds it to the scene.
    /// </summary>
    public abstract class AlwaysUpdatedRendered : Entity
    {
       
        public AlwaysUpdatedRendered()
        {
            this.isUpdatedAlways = true;
            this.isRenderedAlways = true;
        }
    }
}
