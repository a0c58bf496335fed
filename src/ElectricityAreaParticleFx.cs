using System.ComponentModel;
using System.Reflection;
using AdvanceMath;
using OpenTK.Graphics.OpenGL;

namespace TE {
    /// <summary>
    /// An entity particle fx holder, that shows a rapidly regenerating 
    /// electricity effect, that visually connects the given bounding poly points 
    /// to form a polygon. Or this could be simply used as a two point line thing too.
    /// </summary>
    [Obfuscation(Feature = "properties renaming")]
    [EditorIcon("action_editoricon")]
    [Editable("ElectricityAreaParticleFx", Info = "Renders electronic arcs between given points.", EditorImageName = "action_editoricon", Group = "Fx")]
    public class ElectricityAreaParticleFx : Entity, IPolygonEntity, IDontFlipXOnEditor{
        // the points are stored relative to the entity, this stores the absolute position of the points.
        AdvanceMath.Vector2D[] poly;

        /// <summary>
        /// Holds the points that represent the poly this effect is currently running on.
        /// </summary>
        Polygon2D polygonShape;

        public bool edited = true;

        float prevAngle = 0;

        ParticleSystemSettingsFactory.ParticleSystemSettings_ElectricityArc particleSystemSettings;
        
        private static float startWidth = 128, startHeight = 128;

        ParticleSystem particles;

        public ElectricityAreaParticleFx() : base() {
            // some default bounding shape
            BoundingShape = new OBRect2D(XPosition, YPosition, startWidth, startHeight, startWidth * 0.5f, startHeight * 0.5f, ZPosition, ZAngle);

            PolygonShape = new Polygon2D();
            PolygonShape.AddVertice(new Vector2D(-300, -300));
            PolygonShape.AddVertice(new Vector2D(300, -300));
            PolygonShape.AddVertice(new Vector2D(300, 300));
            PolygonShape.AddVertice(new Vector2D(-300, 300));
            poly = PolygonShape.ToArray();

            if (!WorldManager.IsCurrentlyInitializing) {
                var mat = GraphicsManager.GetTexture("particle_electricty");
                


                particleSystemSettings = ParticleSystemSettingsFactory.ElectricityArc(this.TransformedVertices, mat);

                ArcDisplacement = 0.1f;
                ArcDetail = 16;
                ArcThickness = 1;

                particles = SceneManager.CurrentScene.ParticleSystemManager.CreateSystem(particleSystemSettings);
            }
            
            if (Globals.inEditor) {
                EditorCustomBehaviour = new EditorCustomBehaviour();
                EditorCustomBehaviour.CantBeScaled = true;

                isUpdatedAlways = true;
            }
        }
        
        /// <summary>
        /// Sets or Gets the polygon shape which defines at which points the particles are emitted from.
        /// </summary>
        [Browsable(false), Editable("PolygonShape")]
        public Polygon2D PolygonShape {
            get{return polygonShape;}
            set{
                polygonShape = value;

                poly = polygonShape.ToArray();
            }
        }

        [Editable("Displacement")]
        public float ArcDisplacement {
            get {
                if (particleSystemSettings == null) {
                    return 0;
                }

                return particleSystemSettings.Displacement;
            }

            set {
                if (particleSystemSettings != null)
                    particleSystemSettings.Displacement = value;
            } 
        }

        [Editable("Detail")]
        public float ArcDetail {
            get {
                if (particleSystemSettings == null) {
                    return 0;
                }

                return particleSystemSettings.Detail;
            }

            set {
                if(particleSystemSettings != null)
                    particleSystemSettings.Detail = value;
            } 
        }

        [Editable("Thickness")]
        public float ArcThickness {
            get {
                if (particleSystemSettings == null) {
                    return 0;
                }

                return particleSystemSettings.Thickness;
            }

            set {
                if(particleSystemSettings != null)
                    particleSystemSettings.Thickness = value;
            } 
        }

        public override void Update(float deltaTime, float realDeltaTime) {
            if (Globals.inEditor)
                return;
            
            base.Update(deltaTime, realDeltaTime);
        }

        public override void EditorUpdate(float deltaTime, float realDeltaTime) {
            if (edited || Position != PrevPosition || ZAngle != prevAngle) {
                poly = PolygonShape.ToArray();
                PolygonMath.RotateVertices(ref poly, -Matf.ToRadians(ZAngle));
                PolygonMath.TranslateVertices(ref poly, this.Position.ToVector2D());
                edited = false;

                if (particleSystemSettings != null)
                    particleSystemSettings.startEndPoints = poly;
            }

            prevAngle = ZAngle;
        }

        public override void Remove() {
            if (particles != null) {
                SceneManager.CurrentScene.ParticleSystemManager.RemoveSystem(particles);
                particles = null;
            }
            base.Remove();
        }
        
        /// <summary>
        /// Adds a vertice to the collision entity at the specified index.
        /// </summary>
        /// <param name="pos">The position to add the vertice to</param>
        /// <param name="at">The index to add the vertice to</param>
        public void AddVertice(Vector2D pos, int at) {
            PolygonShape.AddVertice(pos, at);
            edited = true;
        }
        
        /// <summary>
        /// Removes a vertice from the specified index.
        /// </summary>
        /// <param name="at">The index to remove the vertice from</param>
        public void RemoveVertice(int at) {
            PolygonShape.RemoveVertice(at);
            edited = true;
        }

        #region IPolygonEntity Members

        /// <summary>
        /// The amount of vertices the poly consists of.
        /// </summary>
        [Browsable(false)]
        public int VerticeCount {
            get { return PolygonShape.vertices.Count; }
        }

        /// <summary>
        /// Gets the polygon2d data structure containing the poly edges.
        /// </summary>
        [Browsable(false)]
        public Polygon2D Polygon2D {
            get { return PolygonShape; }
        }

        /// <summary>
        /// Should give back an null terminated array of the vertices of the polygon.
        /// </summary>
        [Browsable(false)]
        public Vector2D[] TransformedVertices {
            get { return poly; }
        }

        /// <summary>
        ///  Updates the polygon2D. 
        /// </summary>
        public void UpdatePoly() {
            edited = true;
        }

        /// <summary>
        /// Indicates whether the bounds of this polygon should affect the polygon bounds of the MapRoom
        /// this is connected to.
        /// </summary>
        [Browsable(false)]
        public bool AffectsMapPoly {
            get { return false; }
        }

        /// <summary>
        /// Indicates whether this polygon should combined to the polygon bounds with a substraction
        /// or addition operation.
        /// </summary>
        [Browsable(false)]
        public bool SubstractedFromMapPolygon {
            get { return false;  }
        }

        /// <summary>
        /// Indicates whether this polygon is visible on the map at all times in its own room.
        /// </summary>
        [Browsable(false)]
        public bool IsVisibleInMapIfPlayerNotInSameRoom {
            get { return false; }
        }

        /// <summary>
        /// Renders the polygon in editormode.
        /// </summary>
        /// <param name="color"></param>
        public void DebugRender(ColorF color) {
        }

        #endregion

        [Browsable(false)]
        public PolygonEntityData PolygonEntityExtraData {
            get;
            private set;
        }

        public void OnFlipXScale() {
            PolygonShape.FlipAroundX();
        }


        public bool IsXPosFlipped {
            get {
                return true;
            }
        }
    }
}
