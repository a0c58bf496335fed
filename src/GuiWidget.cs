/*
 * Base for menu controls. Each widget is an always-updated entity whose world position is rebuilt
 * on every Update from RelativePosition plus its parent's position. Its bounding shape is an
 * oriented rectangle of the given size. A widget can keep children, draw those flagged as drawn by
 * it, and pass focus back to its parent when the child loses it. GuiManager decides which widget
 * has focus. The static MagnetUpdaterMenuStyle pass over the scene's update list registers a
 * magnet with MagnetHelper for each eligible widget. It uses snap and attractor points that
 * subclasses can override, projected to HUD coordinates.
 */
using System.Collections.Generic;
using AdvanceMath;

namespace TE
{
    public class GuiWidget : AlwaysUpdatedRendered
    {
        #region Member Variables
        /// <summary>
        /// Holds the constructor position and is never updated here. Children with
        /// UseParentWidgetPosition follow it instead of the parent's live Position.
        /// </summary>
        protected Vector3D widgetPosition;
        protected OBRect2D boundingBox;
        private GuiWidget parent;
        private List<GuiWidget> children = new List<GuiWidget>();

        public Magnet Magnet;

        private bool isRenderedByParent;
        private bool isWidgetEnabled;

        #endregion
        #region Constructor

        public GuiWidget(AdvanceMath.Vector3D position, AdvanceMath.Vector2D dimensions, GuiWidget parent)
        {
            widgetPosition = position;
            this.isUpdatedAlways = true;
            this.isRenderedAlways = true;
            this.RenderMoment = RenderMoment.BeforePostfxForwardRendering;
            this.RelativePosition = position;
            // position is still the default zero here, because only Update sets Position. The
            // first Update moves this box through the Position setter.
            boundingBox = new OBRect2D(this.XPosition, this.YPosition, dimensions.X, dimensions.Y, 0, 0, ZPosition, 0);
            // From now on the inherited transform setters move this rectangle. It is also kept as
            // boundingBox so Size can read its width and height.
            BoundingShape = boundingBox;

            // This sets only the child's side of the link. The parent's children list changes only
            // through AddChild.
            this.parent = parent;
            Magnet = new Magnet();
            CanSnapLeftAndRight = true;
            MagnetStrength = 1f;
        }

        public virtual Vector3D GetMagnetAttractorPositionEnter()
        {
            return position;
        }

        public virtual Vector3D GetMagnetAttractorPositionLeave()
        {
            return position;
        }
        /// <summary>
        /// The default snap point lies 90% of the way across the box. For example, position
        /// (100,200) and size (32,32) give x 128.8 and y 228.8.
        /// </summary>
        public virtual Vector3D GetMagnetSnapPosition()
        {
            return position + Size() * 0.9f;
        }

        public bool CanSnapLeftAndRight { get; set; }
        public float MagnetStrength { get; set; }
        public static void MagnetUpdaterMenuStyle()
        {
            foreach (Entity entity in SceneManager.CurrentScene.GetUpdateList())
            {
                var guiWidget = entity as GuiWidget;
                // Only widgets with X above zero that can take focus, are enabled, and are not
                // titles get a magnet.
                if (guiWidget != null && guiWidget.Position.X > 0 && GuiManager.CanWidgetGetFocus(guiWidget) && guiWidget.IsWidgetEnabled && !(guiWidget is GuiTitle))
                {
                    var pos = guiWidget.Position;
                    var size = guiWidget.Size();
                    // All three points go from world space to HUD projection coordinates before
                    // MagnetHelper receives them.
                    var snapPos = GraphicsManager.Camera.WorldPointToHudProjectionCoordinates(guiWidget.GetMagnetSnapPosition());
                    var attractorEnter = GraphicsManager.Camera.WorldPointToHudProjectionCoordinates(guiWidget.GetMagnetAttractorPositionEnter());
                    var attractorLeave = GraphicsManager.Camera.WorldPointToHudProjectionCoordinates(guiWidget.GetMagnetAttractorPositionLeave());
                    var strength = guiWidget.MagnetStrength;
                    MagnetHelper.Current.AddMagnetTo(guiWidget.Magnet,
                                                     snapPos,
                                                     attractorEnter,
                                                     attractorLeave,
                                                     strength,
                                                     guiWidget,
                                                     guiWidget.CanSnapLeftAndRight);

                }
            }
        }
        #endregion
        #region Draw & Update
        /// <summary>
        /// Draws only the children flagged as drawn by their parent. Other children draw themselves
        /// through their own IsVisible.
        /// </summary>
        public override void Draw()
        {
            for (int i = 0, k = children.Count; i < k; i++)
            {
                GuiWidget element = children[i];
                if (element.isRenderedByParent)
                {
                    element.Draw();
                }
            }
        }
        /// <summary>
        /// Uses whatever Position the parent holds at this moment. Setting Position also moves the
        /// bounding box and marks the outline for rebuild.
        /// </summary>
        public override void Update(float deltaTime, float realDeltaTime)
        {
            if (parent != null)
            {
                if (UseParentWidgetPosition)
                {

                    Position = RelativePosition + parent.widgetPosition;
                }
                else
                {
                    Position = RelativePosition + parent.Position;
                }
            }
            else
            {
                Position = RelativePosition;
            }
        }
        #endregion
        /// <summary>
        /// Reads the box's width and height, so it reflects the size given to the constructor.
        /// </summary>
        public Vector2D Size()
        {
            return new Vector2D(boundingBox.Width, boundingBox.Height);
        }

        public Vector3D RelativePosition {get;set;}
        public GuiWidget Parent { get { return parent; } }
        private List<GuiWidget> Children 
        { get { return this.children; } }
        public object Tag { get; set; }
        /// <summary>
        ///  is the whole GuiWidget enabled
        /// </summary>
        public bool IsWidgetEnabled
        {
            // True only while both this widget's flag and the global GuiManager switch are on.
            get { return isWidgetEnabled && GuiManager.AreWidgetsEnabled; }
            set
            {
                isWidgetEnabled = value;
            }
        }
        public bool UseParentWidgetPosition { get; set; }

        public bool IsMouseInsideParentBoundingBox(MouseState mouseState)
        {
            if (parent != null)
            {
                // The mouse is projected into the world at the parent's depth, so the test matches
                // the plane where the parent lies.
                var pos = GraphicsManager.Camera.MouseToWorldPoint(mouseState.Position, parent.ZPosition).ToVector3D(parent.ZPosition);
                return parent.BoundingShape.CollidesWith(pos);
            }
            else
            {
                
                // A widget with no parent counts as always inside.
                return true;
            }
        }
        protected bool TryGetFocus()
        {
            bool focusSuccess = GuiManager.CanWidgetGetFocus(this);
            if (focusSuccess) GuiManager.SetWidgetAsFocused(this);
            return focusSuccess;
        }
        /// <summary>
        /// Focus goes back to the parent, which is null for a top-level widget.
        /// </summary>
        protected void ReleaseFocusIfNeeded()
        {
            if (GuiManager.IsWidgetFocused(this))
                GuiManager.SetWidgetAsFocused(this.Parent);
        }
        /// <summary>
        /// Links the child both ways. It does not remove the child from a previous parent's list.
        /// </summary>
        public void AddChild(GuiWidget widget, bool childIsRenderedByParent)
        {
            children.Add(widget);
            widget.parent = this;
            widget.isRenderedByParent = childIsRenderedByParent;
            // A child drawn by its parent is hidden from normal drawing, so it is not drawn twice.
            // Its RenderMoment replaces the one set in its constructor.
            widget.IsVisible = !childIsRenderedByParent;
            widget.RenderMoment = RenderMoment.BeforePostfx;
        }
        public void RemoveChild(GuiWidget widget)
        {
            this.children.Remove(widget);
            widget.parent = null;
        }
    }
}
