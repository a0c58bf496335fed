/*
 * Defines a polygon area with a color (red, blue or purple) that can be removed through a progress
 * key. The vertices stay in local space in polygonShape, and poly holds the working copy.
 * EditorUpdate rebuilds poly by rotating it by the entity's Z angle and moving it to its position
 * whenever the shape was edited or the entity moved or turned. Outside the editor the area is
 * hidden, and its outline is drawn only when debug rendering is on. Init and OnProgressChanged
 * remove the entity once its progress key is available. Init also sets Color from AreaColor.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using AdvanceMath;

namespace TE
{
    /// <summary>
    /// Defines a point light area in the scene that can influence the color calculations in this and other rooms.
    /// </summary>
    /// 
    [Editable("LightAreaPolygon", Info = "An area which affects getcolorcalculations.", EditorImageName="pointlight_editoricon", Group = "Dynamic:Areas")]
    [System.Reflection.Obfuscation(Feature = "properties renaming")]
    [EditorIcon("action_editoricon")]
    public class LightAreaPolygon : Entity, IInitializable, IPolygonEntity, IProgressChangeListener, IDontFlipXOnEditor
    {
        IPhysicsBody body;

        float restitution = 0;

        AdvanceMath.Vector2D[] poly;

        /// <summary>
        /// Used only to size the first bounding rectangle: 128 by 128 with its centre at half of
        /// that, 64 by 64.
        /// </summary>
        private static float startWidth = 128;
        private static float startHeight = 128;
        private float friction = 3f;

        private Polygon2D polygonShape;

        /// <summary>
        /// Angle seen at the previous EditorUpdate, used to detect rotation.
        /// </summary>
        float prevAngle;

        /// <summary>
        /// Hack/helper that is set when an AreaHandler unlocks an activated polygon.
        /// </summary>
        public bool edited = true; //default should clear calculations on next interval

        public LightAreaPolygon()
        {
            this.DrawBuffer = GraphicsManager.Core.CreateDrawBuffer(5, ShapeDrawMode.Polygon);
            this.ForwardDrawBufferList.Add(this.DrawBuffer);
            this.BoundingShape = new OBRect2D(
                this.XPosition, this.YPosition, LightAreaPolygon.startWidth, LightAreaPolygon.startHeight,
                LightAreaPolygon.startWidth * 0.5f, LightAreaPolygon.startHeight * 0.5f, this.ZPosition,
                this.ZAngle);

            // In the editor the area is always rendered, after post effects. In the game it is
            // invisible.
            this.isUpdatedAlways = true;

            if (Globals.inEditor)
            {
                this.isRenderedAlways = true;
                RenderMoment = TE.RenderMoment.AfterPostfxForwardRendering;
            }
            else
            {
                this.IsVisible = false;
            }

            // The default shape is a 600 by 600 square centred on the entity. Setting it through
            // the property also fills poly with the untransformed vertices.
            this.PolygonShape = new Polygon2D();
            this.PolygonShape.AddVertice(new Vector2D(-300, -300));
            this.PolygonShape.AddVertice(new Vector2D(300, -300));
            this.PolygonShape.AddVertice(new Vector2D(300, 300));
            this.PolygonShape.AddVertice(new Vector2D(-300, 300));
        }


        [Editable("ProgressKey", DefaultValue = null)]
        [System.ComponentModel.Description("The key that links this light area polygon with a progress key.")]
        public string ProgressKey
        {
            get;
            set;
        }

        [Editable("Color", DefaultValue = LightAreaColor.Red)]
        public LightAreaColor AreaColor
        {
            get;
            set;
        }

        [Editable("PolygonShape")]
        [System.ComponentModel.Browsable(false)]
        public Polygon2D PolygonShape
        {
            get
            {
                return this.polygonShape;
            }
            set
            {
                this.polygonShape = value;
                // This copy is in local space. It is only rotated and moved by EditorUpdate, and
                // edited starts true so the first EditorUpdate does this.
                this.poly = this.polygonShape.ToArray();
            }
        }

        [System.ComponentModel.Browsable(false)]
        public TE.ColorF Color
        {
            get;
            private set;
        }

        /// <summary>
        /// Does no transforming of its own, so in the game poly keeps whatever the setter or an
        /// earlier EditorUpdate left in it.
        /// </summary>
        public override void Update(float deltaTime, float realDeltaTime)
        {
            base.Update(deltaTime, realDeltaTime);
        }

        public override void EditorUpdate(float deltaTime, float realDeltaTime)
        {
            // Rebuilds from the local shape each time so that rotations don't add up. For example,
            // with angle 0 and position (100, 50), the vertex (300, -300) becomes (400, -250).
            if (this.edited == true || this.Position != this.PrevPosition || this.ZAngle != this.prevAngle)
            {
                this.poly = this.PolygonShape.ToArray();
                PolygonMath.RotateVertices(ref this.poly, -Matf.ToRadians(this.ZAngle));
                PolygonMath.TranslateVertices(ref this.poly, this.Position.ToVector2D());

                this.edited = false;
            }
            // Updated on every call, so the next comparison only notices a change since this
            // frame.
            this.prevAngle = this.ZAngle;
        }

        public override void Draw()
        {
            // The outline is drawn only in the game with debug rendering on.
            if (Globals.inEditor == true || PrivateConfig.DebugRenderEnabled == false) { return; }

            try
            {
                // Red areas get an orange-yellow line, and every other AreaColor, purple included,
                // gets blue.
                ColorF color = this.AreaColor == LightAreaColor.Red ? new ColorF(1f, 0.8f, 0f, 1f) : ColorF.Blue;
                float z = -10;

                if (this.poly != null)
                {
                    int count = this.poly.Length;

                    // Joins each vertex to the next and wraps the last one back to index 0, so
                    // four vertices draw 0-1, 1-2, 2-3 and 3-0 and close the outline.
                    for (int i = 0; i < count; i++)
                    {
                        int next = i + 1;
                        if (next > count - 1)
                        {
                            next = 0;
                        }

                        Vector3D start = this.poly[i].ToVector3D(z);
                        Vector3D end = this.poly[next].ToVector3D(z);

                        GraphicsManager.Core.DrawLine3D(start, end, 1, color);
                    }
                }
                base.Draw();
            }
            catch (Exception)
            {
            }
        }

        #region IInitializable Members

        public void Init(GameControllerBase gameControllerThatInitializes)
        {
            // With no progress key the area is never removed here.
            if (!string.IsNullOrEmpty(this.ProgressKey))
            {
                if (ProfileManager.CurrentProfile.IsProgressKeyAvailable(this.ProgressKey))
                {
                    this.Remove();
                }
            }

            // AreaColor values not listed leave Color unchanged.
            switch (AreaColor)
            {
                case LightAreaColor.Blue:
                    this.Color = ColorF.Blue;
                    break;
                case LightAreaColor.Red:
                    this.Color = ColorF.Red;
                    break;
                case LightAreaColor.Purple:
                    this.Color = new ColorF(1f, 0f, 1f, 1f);
                    break;
                default:
                    break;
            }
        }

        #endregion

        #region IPolygonEntity

        /// <summary>
        /// Adds vertice on given index.
        /// </summary>
        public void AddVertice(Vector2D pos, int at)
        {
            // Setting edited makes the next EditorUpdate rebuild the transformed vertices.
            this.PolygonShape.AddVertice(pos, at);
            this.edited = true;
        }

        /// <summary>
        /// Removes Vertice from given index.
        /// </summary>
        public void RemoveVertice(int at)
        {
            this.PolygonShape.RemoveVertice(at);
            this.edited = true;
        }

        /// <summary>
        /// Intended usage is editor only.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        public int VerticeCount
        {
            get
            {
                // Counts the local shape's vertices, not the transformed copy.
                return this.PolygonShape.vertices.Count;
            }
        }

        [System.ComponentModel.Browsable(false)]
        public Polygon2D Polygon2D
        {
            get { return this.PolygonShape; }
        }

        [System.ComponentModel.Browsable(false)]
        public AdvanceMath.Vector2D[] TransformedVertices
        {
            // These are in world space only after EditorUpdate has run since the last change.
            get { return this.poly; }
        }


        /// <summary>
        /// A feature for user to say that he edited the polygon vertices which will cause recalculations on the next update loop if this is called for.
        /// </summary>
        public void UpdatePoly()
        {
            this.edited = true;
        }

        [System.ComponentModel.Browsable(false)]
        public bool AffectsMapPoly
        {
            get { return false; }
        }

        [System.ComponentModel.Browsable(false)]
        public bool SubstractedFromMapPolygon
        {
            get { return false; }
        }

        [System.ComponentModel.Browsable(false)]
        public bool IsVisibleInMapIfPlayerNotInSameRoom
        {
            get { return false; }
        }
        [System.ComponentModel.Browsable(false)]
        public TE.PolygonEntityData PolygonEntityExtraData
        {
            get { return null; }
        }
        #endregion
        #region IDebugRenderableEntity members

        public void DebugRender(ColorF color)
        {
            ColorF c = this.AreaColor == LightAreaColor.Red ? new ColorF(1f, 0.8f, 0f, 1f) : ColorF.Blue;
            // Draws the current poly at the entity's Z depth, with the same color choice as Draw.
            TE.Polygon2D.DebugRender(this.poly, this.ZPosition, c, color);
        }
        #endregion

        #region IProgressChangeListener Members

        public void OnProgressChanged(ProgressKeyEvent changeEvent)
        {
            // The area is removed only when the event reports that the key exists and that key
            // matches this area's ProgressKey.
            if (changeEvent.Existed)
            {
                if ((string.Equals(changeEvent.Key, this.ProgressKey) == true))
                {
                    Remove();
                }
            }
        }

        #endregion

        #region IDontFlipXOnEditor Members

        public void OnFlipXScale()
        {
            this.PolygonShape.FlipAroundX();
        }

        [System.ComponentModel.Browsable(false)]
        public bool IsXPosFlipped
        {
            // Always true for this entity.
            get { return true; }
        }

        #endregion
    }
}
